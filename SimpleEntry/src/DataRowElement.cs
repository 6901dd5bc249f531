/*
 * Binds one cell of a DataRow, reading and writing the row directly. Its name comes from the
 * column's extended property under NAME_KEY when present, otherwise from the column name.
 */
using System;
using System.Data;

namespace SimpleEntry
{
    public class DataRowElement : IDataElement
    {
        public const string NAME_KEY = "NAME";

        public string Name { get { return m_Name; } set { m_Name = value; } }

        public object Value { get { return m_Dr[m_Column]; } set { m_Dr[m_Column] = value; } }

        DataRow m_Dr;
        int m_Column;
        string m_Name;
        Type m_DataType;

        public DataRowElement(DataRow dr, int columnNo)
        {
            m_Dr = dr;
            m_Column = columnNo;
            // The name is fixed here, so SetName must be called on the column before the element
            // is created for it to take effect.
            ExtractMetaData(dr, columnNo);
        }

        private void ExtractMetaData(DataRow dr, int columnNo)
        {
            DataTable dt = dr.Table;

            DataColumn dc = dt.Columns[columnNo];
            m_DataType = dc.DataType;
            if (dc.ExtendedProperties.ContainsKey(NAME_KEY)) 
                m_Name = dc.ExtendedProperties[NAME_KEY].ToString();
            else
                m_Name = dc.ColumnName;
        }

        /// <summary>
        /// ExtendedProperties.Add throws if the key already exists, so a column can be named only
        /// once this way.
        /// </summary>
        static public void SetName(DataColumn dc, string name) { dc.ExtendedProperties.Add(NAME_KEY, name); }
    }
}
