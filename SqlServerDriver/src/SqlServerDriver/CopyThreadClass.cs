/*
 * Copies the non-computed columns of a source table into a target table with SqlBulkCopy and
 * reports progress to a UI control. LocalRunProcess counts the source rows first. It then streams
 * a reader over the source into the bulk copy in batches of 1000. Each SqlRowsCopied event
 * marshals (total rows, rows copied so far) to the caller's delegate through BeginInvoke.
 * CancelCopy only sets a flag; the next progress event sees it and aborts the copy, and the
 * resulting OperationAbortedException is swallowed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SqlServerDriver
{
    public class CopyThreadClass
    {
        ContainerControl sender;
        public CopyThreadClass(ContainerControl sender, Delegate senderDelegate, 
            string connSource, string connTarget, 
            string sourceTable, string targetTable)
        {
            this.sender = sender;
            this.senderDelegate = senderDelegate;
            this.sourceConnectionString = connSource;
            this.targetConnectionString = connTarget;
            this.sourceTable = sourceTable;
            this.targetTable = targetTable;
        }
        Delegate senderDelegate;
        string sourceConnectionString;
        string targetConnectionString;
        string sourceTable;
        string targetTable;
        /// <summary>
        /// Row total from CountTableRows, read before the copy starts and passed as the first
        /// argument of every progress callback.
        /// </summary>
        int rowCount;
        /// <summary>
        /// Set by CancelCopy and checked only in CopyProgress, so a cancel takes effect at the next
        /// 1000-row notification rather than immediately.
        /// </summary>
        bool isCancelled;

        public void RunProcess()
        {
            LocalRunProcess();           
        }

        public void CancelCopy(object sender, EventArgs e)
        {
            this.isCancelled = true;
        }

        private void LocalRunProcess()
        {                    
            
            rowCount = (int)SqlServerScripter.CountTableRows(sourceConnectionString, sourceTable);

            SqlConnection sourceConn = new SqlConnection(this.sourceConnectionString);

            SqlTableSchema schema = Helper.MakeSchemaFor(sourceTable, sourceConnectionString);
            string selectFieldList = MakeCopyFieldList(schema);

            SqlCommand sourceCmd = new SqlCommand(string.Format("SELECT {1} FROM {0}", sourceTable, selectFieldList), sourceConn);
            sourceConn.Open();
            SqlDataReader sourceReader = sourceCmd.ExecuteReader();

            // KeepIdentity writes the source identity values into the target instead of letting
            // the target generate new ones.
            SqlBulkCopy sbc = new SqlBulkCopy(this.targetConnectionString, SqlBulkCopyOptions.KeepIdentity);

            // do this 'after the fact' because it's only required in special circumstances
            CheckAddColumnMappings(sbc, schema);

            try
            {
                sbc.DestinationTableName = targetTable;
                sbc.BatchSize = 1000;
                sbc.NotifyAfter = 1000; // each batch as it goes

                // handler to implement callback interface
                sbc.SqlRowsCopied += new SqlRowsCopiedEventHandler(CopyProgress);

                // go...
                sbc.WriteToServer(sourceReader);

                // Notifications fire only at multiples of 1000, so a final partial batch would
                // never be reported. For example, 2500 rows raise events at 1000 and 2000, and
                // this line then sends (2500, 2500). When the total is an exact multiple, the last
                // event has already reported it. An aborted copy throws before reaching this line.
                if ((rowCount % sbc.NotifyAfter) != 0)
                {
                    sender.BeginInvoke(senderDelegate, rowCount, rowCount);
                }
                // finished
            }
            catch (OperationAbortedException)
            {
            }
            finally
            {
                // Closing in finally releases the bulk copy, the reader and the connection whether
                // the copy completes or is aborted.
                sbc.Close();

                sourceReader.Close();

                sourceConn.Close();
            }

        }

        /// <summary>
        /// Builds a comma-separated list of bracketed column names, skipping computed columns. For
        /// example, Id, Name and a computed Total give "[Id], [Name]".
        /// </summary>
        private string MakeCopyFieldList(SqlTableSchema schema)
        {
            string selection = "";  
            
            // we need to deal with calculated fields which can't be copied

            for (int i = 0; i < schema.Count; i++)
            {
                if (!schema[i].IsCalc)
                {
                    if (selection.Length > 0)
                    {
                        selection += ", ";
                    }
                    selection += "[" + schema[i].Name + "]";
                }
            }

            return selection;
        }

        /// <summary>
        /// Adds name-to-name mappings only when the schema has a computed column. Without mappings,
        /// SqlBulkCopy pairs columns by ordinal, and leaving computed columns out of the SELECT
        /// shifts those ordinals against the target table.
        /// </summary>
        private void CheckAddColumnMappings(SqlBulkCopy sbc, SqlTableSchema schema)
        {
            bool hasCalc = false;

            for (int i = 0; i < schema.Count; i++)
            {
                if (schema[i].IsCalc)
                {
                    hasCalc = true; 
                }
            }

            // if we have a calc field we've explicitly selected only non-calc fields and therefore need to map columns
            
            if (!hasCalc) {
                // not a calc table (ie no calc fields)  
                return; 
            }

            for (int i = 0; i < schema.Count; i++)
            {
                if (!schema[i].IsCalc)
                {
                    sbc.ColumnMappings.Add(schema[i].Name, schema[i].Name);
                }
            }
        }

        /// <summary>
        /// Runs on the copying thread at each notification. Setting Abort stops WriteToServer,
        /// which then throws the OperationAbortedException caught in LocalRunProcess.
        /// </summary>
        void CopyProgress(object sender, SqlRowsCopiedEventArgs e)
        {
            if (this.isCancelled)
            {
                e.Abort = true;
                return;
            }

            int count = Convert.ToInt32(e.RowsCopied);

            // BeginInvoke queues the delegate on the control's UI thread without waiting for it.
            this.sender.BeginInvoke(this.senderDelegate, rowCount, count);

            e.Abort = false;
        }
    }
}
