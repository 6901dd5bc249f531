/*
 * Compares one kind of schema object between two named SQL Server connections and returns a table
 * of the differences. Configure must run first to set the two connection names and the object
 * type, since both PreExecuteCheck and Execute read that state. PreExecuteCheck validates the
 * configuration and, for every type except Tables, checks VIEW DEFINITION permission on both
 * databases. Execute runs the type's catalog query against both databases and merges source text
 * split over several rows. It then syncs Db1's rows (treated as current) against Db2's (treated as
 * previous) and returns the marked change table.
 */
using System;
using DbView;
using System.Data;
using System.Collections.Generic;

namespace SqlServerDriver
{
    class QuickDiffEngine
    {
        /// <summary>
        /// Holds the list of named connections in which both PreExecuteCheck and Execute look up
        /// Db1 and Db2 by exact name.
        /// </summary>
        DbViewDriver.IConnectionConfig connectionConfig;

        /// <summary>
        /// Must equal a SyncObjectFactory entry name exactly, because the factory indexer uses
        /// case-sensitive string equality.
        /// </summary>
        string objectType = null;

        internal QuickDiffEngine(DbViewDriver.IConnectionConfig connectionConfig)
        {
            this.connectionConfig = connectionConfig;
        }

        /// <summary>
        /// Builds a new factory on each call, so the names come back in the factory's registration
        /// order.
        /// </summary>
        public static string[] ObjectsTypes
        {
            get { return new SyncObjectFactory().SyncNames; }
        }

        /// <summary>
        /// Nothing is validated here; PreExecuteCheck is where missing databases or an unknown type
        /// are reported.
        /// </summary>
        internal void Configure(string db1, string db2, string objectType)
        {
            Db1 = db1;
            Db2 = db2;
            this.objectType = objectType;
        }

        string Db1 { get; set; }
        string Db2 { get; set; }

        /// <summary>
        /// Returns true with the message left as "OK" when all checks pass; otherwise it returns
        /// false with the reason in the out parameter.
        /// </summary>
        internal bool PreExecuteCheck(out string preExecuteCheckMessage)
        {
            preExecuteCheckMessage = "OK";
            
            //check that source and target datasources are supplied
            if (Db1 == null || Db2 == null)
            {
                preExecuteCheckMessage = "Engine is not properly configured with a source and target database";
                return false;
            }

            //check that rquired permissions exist on the db connections
            string objectName = "";            
            SyncObject syncObj;
            try
            {
                // The indexer returns null for an unknown name, so reading syncObj.Name throws,
                // and the catch below reports it as a bad object type.
                syncObj = new SyncObjectFactory()[objectType];
                // Only "Tables" starts with TABLE, so a Tables diff returns here without
                // connection lookup or permission checks, while Foreign Keys still gets them.
                if (syncObj.Name.ToUpper().IndexOf("TABLE") == 0)
                    return true;

                objectName = syncObj.Name;
            }
            catch (Exception)
            {
                preExecuteCheckMessage = "Engine is not properly configured with a proper database object type.";
                return false;
            }
            
            string d1ConnString = "";
            string d2ConnString = "";           
            List<ConnectionInfo> connections = connectionConfig.GetConnections();
            // If two connections share a name, the last one wins; if Db1 equals Db2, both strings
            // come from the same entry.
            foreach (ConnectionInfo connectionInfo in connections)
            {
                if (connectionInfo.Name == Db1)
                    d1ConnString = SqlServerDataSource.MakeConnectionString(connectionInfo);
                if (connectionInfo.Name == Db2)
                    d2ConnString = SqlServerDataSource.MakeConnectionString(connectionInfo);
            }

            // An empty string means no connection with that name was found.
            if (d1ConnString.Length == 0 || d2ConnString.Length == 0)
            {
                preExecuteCheckMessage = "Source or target database configuration could not be resolved";
                return false;
            }

            // Returns 1 or 0 depending on whether the connection's own login holds VIEW DEFINITION
            // on its database.
            string viewDefPermQry = @"if exists(select 1 from fn_my_permissions(NULL, 'DATABASE') where permission_name='VIEW DEFINITION') select 1 else select 0";
            string viewDefinitionPermission = Helper.GenericScalarQuery(d1ConnString, viewDefPermQry, "");
            string message = String.Format("Source database connection does not have VIEW DEFINITION permission and therefore cannot access {0} source code", objectName);
            // Only an exact "0" fails the check; any other returned string passes.
            if (viewDefinitionPermission == "0")
            {
                preExecuteCheckMessage = message;
                return false;
            }

            viewDefinitionPermission = Helper.GenericScalarQuery(d2ConnString, viewDefPermQry, "");
            // Turns "Source database connection..." into "Target database connection..." for the
            // second check.
            message = message.Replace("Source", "Target");
            if (viewDefinitionPermission == "0")
            {
                preExecuteCheckMessage = message;
                return false;
            }
                        
            return true;
        }

        /// <summary>
        /// Does not call PreExecuteCheck itself and assumes Configure has set valid names and type.
        /// </summary>
        internal DataTable Execute(string tableTitle)
        {
            string d1ConnString = "";
            string d2ConnString = "";           
            List<ConnectionInfo> connections = connectionConfig.GetConnections();
            foreach (ConnectionInfo connectionInfo in connections)
            {
                if (connectionInfo.Name == Db1)
                    d1ConnString = SqlServerDataSource.MakeConnectionString(connectionInfo);
                if (connectionInfo.Name == Db2)
                    d2ConnString = SqlServerDataSource.MakeConnectionString(connectionInfo);
            }

            SyncObject syncObj = new SyncObjectFactory()[objectType];
            
            DataSet d1Dset;
            Helper.GenericMakeDset(d1ConnString, syncObj.Query, "DB1", out d1Dset);

            DataSet d2Dset;
            Helper.GenericMakeDset(d2ConnString, syncObj.Query, "DB2", out d2Dset);

            // Each query produces a single result set, so only the first table of each dataset is
            // used.
            DataTable d1Dtbl = d1Dset.Tables[0];

            DataTable d2Dtbl = d2Dset.Tables[0];
            
            //subroutines may be return more than a single row per subroutine 
            //(circumstances include the return of ascii char 10 in the code body, recursive functions
            //and functions utilizing dynamic sql statements)
            //we have to normalise the resulting datatable so that it's one subroutine per row
            if (d1Dtbl.Columns["text"] != null)
            {
                // Only the source-code queries have a text column; d2 is tested through d1's
                // columns because both ran the same query.
                d1Dtbl = NormaliseSource(d1Dtbl);
                d2Dtbl = NormaliseSource(d2Dtbl);
            }

            //setup and synch current and previous dt's
            DataTableSync currentDt = new DataTableSync(d1Dtbl, syncObj.MatchColumns);
            DataTableSync previousDt =  new DataTableSync(d2Dtbl, syncObj.MatchColumns);

            // Only Foreign Keys sets ObjectIdColumn to -1, so it alone skips exclusive-row
            // mapping.
            if (syncObj.ObjectIdColumn != -1)
                previousDt.MapExclusiveRows(currentDt);

            //loop through the datatable and synch the difference
            Synchronizer.Synch(currentDt, previousDt, previousDt.Del, previousDt.Add, previousDt.Update);

            //save current datatable abnd remove deleted rows in the process
            previousDt.AddNew(currentDt);
            previousDt.DeleteOld();

            //Mark new/modified/deleted rows in the dataview
            previousDt.MarkRows();

            //describe title of dataview
            DataTable dtOutput = previousDt.Changes;
            // Attaches the caller's title to the output table as its grid description.
            DataTableExtraInfoManager manager = new DataTableExtraInfoManager(dtOutput);
            manager.GridDescription = tableTitle;

            return dtOutput;
        }

        /// <summary>
        /// Modifies dt in place and returns the same instance. For example, rows for procedure p
        /// with colid 1 "AB", 2 "CD", 3 "EF" end as one colid 1 row with text "ABCDEF". Pieces are
        /// appended in the order Select returns them, so the query's Name, colid ordering matters.
        /// </summary>
        private DataTable NormaliseSource(DataTable dt)
        {
            DataRow[] rows = dt.Select("colid > 1");
            string find;
            DataRow[] orginalRows;
            foreach (DataRow row in rows)
            {
                // Single quotes in the name are doubled so they stay literal inside the filter
                // expression.
                find = String.Format("Name = '{0}' and colid = 1", row["Name"].ToString().Replace("'", "''"));
                orginalRows = dt.Select(find);
                orginalRows[0]["text"] = orginalRows[0]["text"].ToString() + row["text"].ToString();
                // Removing rows is allowed inside this loop because it walks the array from
                // Select, not dt.Rows.
                dt.Rows.Remove(row);
            }
            return dt;
        }
    }
}
