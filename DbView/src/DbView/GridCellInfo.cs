/*
 * Captures a grid cell's column name, the column's value type and the cell value as text when
 * constructed; the fields have no setters, so the snapshot does not follow later edits or
 * rebinding of the grid.
 */
using System;
using System.Windows.Forms;

namespace DbView
{
    internal class GridCellInfo
    {
        private string m_Data;
        private string m_ColumnName;
        private Type m_DataType;

        public GridCellInfo(DataGridViewCell cell)
        {
            DataGridView dgv = cell.DataGridView;
            m_ColumnName = dgv.Columns[cell.ColumnIndex].Name;
            m_DataType = dgv.Columns[cell.ColumnIndex].ValueType;
            // The value is stored as text; DBNull and null give an empty string.
            m_Data = Convert.ToString(cell.Value);
        }

        public string Data { get { return m_Data; } }

        public string ColumnName { get { return m_ColumnName; } }

        public Type DataType { get { return m_DataType; } }

    }
}
