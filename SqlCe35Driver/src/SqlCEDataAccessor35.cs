/*
 * Provides the Compact 3.5 data access for the shared SqlCEDataAccessor through
 * System.Data.SqlServerCe. It covers batch and parameterized queries, command-builder updates,
 * operations on the database file, bulk row copies through updatable result sets and a streaming
 * reader. Every method except the streaming reader opens and closes its own connection. CopyTable
 * and PopulateTable switch IDENTITY_INSERT on when an auto-increment field is named, then pass the
 * table to Helper.ResetAutoIdentity. ReadInit, ReadNext and ReadClose share a held connection and
 * reader and must be called in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

using SqlCeDriver;

namespace SqlCe35Driver
{
	/// <summary>
	/// SqlCeEngine.Upgrade requires .20 or .35, which is not available for .30. Hence, we need to move that
	/// interface up into the version level.
	/// </summary>
	class SqlCEDataAccessor35 : SqlCEDataAccessor
	{
		#region Better.

		/// <summary>
		/// Runs each command on one open connection. Statements taken as queries fill the DataSet
		/// under tableName, and the set's first table is returned. Other statements go through
		/// ExecuteNonQuery. If the list holds no query, an empty DataTable is returned.
		/// </summary>
		public override DataTable Query(string strConnectionString, string[] commandList, string tableName)
		{
			DataSet rsd = new DataSet();
			DataTable tbl = new DataTable();

			string sqlForError = "";
			using (SqlCeConnection cn = new SqlCeConnection(strConnectionString))
			{
				try
				{
					cn.Open();
					for (int i = 0; i < commandList.GetLength(0); i++)
					{
						sqlForError = commandList[i];
						// Entries of two characters or fewer after trimming are skipped, so blank
						// lines in a split script do nothing.
						if (sqlForError.Trim().Length > 2) // ignore whitespace or empty sql
						{
							if (IsQuery(sqlForError))
							{ // QUERY
								SqlCeDataAdapter da = new SqlCeDataAdapter(sqlForError, cn);
								da.Fill(rsd, tableName);
								if (rsd.Tables.Count > 0)
									tbl = rsd.Tables[0];
							}
							else
							{ // UPDATE
								SqlCeCommand sqlCmd = new SqlCeCommand(sqlForError, cn);
								sqlCmd.ExecuteNonQuery();
							}
						}
					}
				}
				catch (SqlCeException ex)
				{
					// The SqlCeException is rewrapped with its message, the connection string and
					// the statement that was running.
					string errorMsg = string.Format("Sql Error: {0}\nconnection: {1}\nSql: {2}\n",
						ex.Message, strConnectionString, sqlForError);

					throw new Exception(errorMsg);
				}
				finally
				{
					cn.Close();
				}
			}
			return tbl;
		}

		/// <summary>
		/// Runs one query with its values bound to @p0, @p1 ... in order; the error names the
		/// statement but not the connection, which may hold the password.
		/// </summary>
		public override DataTable Query(string strConnectionString, string sql, string tableName, object[] values)
		{
			DataSet rsd = new DataSet();
			using (SqlCeConnection cn = new SqlCeConnection(strConnectionString))
			{
				try
				{
					SqlCeCommand cmd = new SqlCeCommand(sql, cn);
					// Parameters are bound by position, so values[0] binds @p0 and values[1] binds
					// @p1; the SQL must use these names.
					for (int i = 0; i < values.GetLength(0); i++)
						cmd.Parameters.AddWithValue("@p" + i, values[i]);
					SqlCeDataAdapter da = new SqlCeDataAdapter();
					da.SelectCommand = cmd;
					cn.Open();
					da.Fill(rsd, tableName);
				}
				catch (SqlCeException ex)
				{
					throw new Exception(string.Format("Sql Error: {0}\nSql: {1}\n", ex.Message, sql));
				}
				finally
				{
					cn.Close();
				}
			}
			return rsd.Tables[0];
		}

		private bool IsQuery(string sql)
		{
			// Any statement containing "SELECT " anywhere, in any letter case, counts as a query:
			// both "select * from t" and "Insert Into t Select ..." return true.
			return sql.ToUpper().IndexOf("SELECT ") != -1;
		}

		/// <summary>
		/// Returns 1 and leaves statusMessage as "ok" on success. On failure it returns -3 for a
		/// concurrency conflict, -2 for an invalid operation or -1 for a database error, with the
		/// exception message in statusMessage. Any other exception propagates.
		/// </summary>
		public override int Update(string strConnectionString, string referenceSql, DataTable updatedTable, out string statusMessage)
		{
			int result = 0;
			statusMessage = "ok";
			try
			{
				SqlCeDataAdapter da = new SqlCeDataAdapter();
				using (SqlCeConnection cn = new SqlCeConnection(strConnectionString))
				{
					SqlCeCommand cmd = new SqlCeCommand(referenceSql, cn);
					da.SelectCommand = cmd;
					// The command builder derives INSERT, UPDATE and DELETE commands from
					// referenceSql, so that query must select from one table including its primary
					// key.
					SqlCeCommandBuilder cb = new SqlCeCommandBuilder(da);
					cn.Open();
					da.Update(updatedTable);
					cn.Close();
					result = 1;
				}
			}
			catch (DBConcurrencyException ex)
			{
				statusMessage = ex.Message;
				result = -3;
			}
			catch (InvalidOperationException ex)
			{
				statusMessage = ex.Message;
				result = -2;
			}
			catch (System.Data.SqlServerCe.SqlCeException ex)
			{
				statusMessage = ex.Message;
				result = -1;
			}
			return result;
		}

		public override void CreateDatabaseFile(string strConnectionString)
		{
			using (SqlCeEngine engine = new SqlCeEngine(strConnectionString))
			{
				engine.CreateDatabase();
			}
		}

		public override void ResetPassword(string oldConnStr, string newConnStr)
		{
			using (SqlCeEngine engine = new SqlCeEngine(oldConnStr))
			{
				// Compacts in place, then compacts again with newConnStr so the file takes on that
				// connection string's settings, such as its password.
				engine.Compact(null);
				engine.Compact(newConnStr);
			}
		}

		public override void UpgradeDatabase(string connStr)
		{
			using (SqlCeEngine engine = new SqlCeEngine(connStr))
			{
				engine.Upgrade();
			}
		}

		public override void AccessDatabaseEngineType()
		{
			//  Access the native database to shoehorn the loading issue
			using (SqlCeConnection conn = new SqlCeConnection())
			{
			}
		}

		/// <summary>
		/// Copies each source row into tgtTable with columns matched by ordinal, so both tables
		/// need the same column order. The row count taken first is only the progress total.
		/// </summary>
		public override void CopyTable(string sourceConnection, string sourceTable, string tgtConnection, string tgtTable, string autoIncField, bool copyContent, ShowProgressDelegate progress)
		{
			SqlCeConnection cn = new SqlCeConnection();
			SqlCeConnection cnOut = new SqlCeConnection();
			SqlCeDataReader dr = null;
			SqlCeResultSet output = null;
			try
			{
				cn = new SqlCeConnection(sourceConnection);
				cn.Open();

				SqlCeCommand cmdCount = new SqlCeCommand("SELECT count(*) FROM " + sourceTable, cn);
				SqlCeDataReader oDr = cmdCount.ExecuteReader();
				oDr.Read();
				int rc = (int)oDr[0];
				oDr.Close();


				SqlCeCommand cmdReader = new SqlCeCommand("SELECT * FROM " + sourceTable, cn);
				dr = cmdReader.ExecuteReader();

				if (sourceConnection == tgtConnection)
					cnOut = cn;
				else
				{
					cnOut = new SqlCeConnection(tgtConnection);
					cnOut.Open();
				}
				SqlCeCommand cmdWriter = new SqlCeCommand();
				cmdWriter.Connection = cnOut;
				cmdWriter.CommandText = tgtTable;
				// TableDirect opens tgtTable itself as a result set, so rows are inserted without
				// INSERT statements.
				cmdWriter.CommandType = CommandType.TableDirect;
				SqlCeCommand cmdOnOff = new SqlCeCommand(string.Format("set IDENTITY_INSERT [{0}] ON; ", tgtTable), cnOut);
				// Stays -1 when no auto-increment field is named; any other value marks that
				// IDENTITY_INSERT must be switched off and the identity reset after the copy.
				int maxAutoInc = -1;
				if (autoIncField.Length > 0)
				{
					cmdOnOff.ExecuteNonQuery();
					maxAutoInc = 1;
				}
				output = cmdWriter.ExecuteResultSet(
						ResultSetOptions.Scrollable
					  | ResultSetOptions.Sensitive
					  | ResultSetOptions.Updatable);
				int i = 0;
				while (dr.Read())
				{
					SqlCeUpdatableRecord rec = output.CreateRecord();
					for (int j = 0; j < dr.FieldCount; j++)
					{
						rec[j] = dr[j];
					}
					output.Insert(rec);
					if (maxAutoInc > -1)
					{
						int autoIncValue = (int)rec[autoIncField];
						if (autoIncValue > maxAutoInc)
							maxAutoInc = autoIncValue;
					}
					// Reports at rows 0, 1000, 2000 and so on: with rc = 2500 the calls are (2500,
					// 0), (2500, 1000), (2500, 2000), then (2500, 2500) after the loop.
					if (i % 1000 == 0)
						progress(rc, i);
					i++;
				}
				output.Close();
				dr.Close();
				cmdReader.Dispose();

				if (maxAutoInc > -1)
				{
					cmdWriter.Dispose();
					cmdOnOff.CommandText = string.Format("set IDENTITY_INSERT [{0}] OFF; ", tgtTable);
					cmdOnOff.ExecuteNonQuery();
					cmdOnOff.Dispose();
					// We need to reset the identity now to MAX(coalesce(autoIncField, 0)) for this
					// table.
					Helper helper = new Helper(this);
					helper.ResetAutoIdentity(tgtConnection, tgtTable);
				}

				progress(rc, rc);
			}
			finally
			{
				if (output != null)
					output.Close();
				if (dr != null)
					dr.Close();
				cn.Close();
				cnOut.Close();
			}
		}

		/// <summary>
		/// Inserts each row of data by column ordinal, so data's column order must follow the
		/// table's. The identity reset below runs only if every insert succeeded.
		/// </summary>
		public override void PopulateTable(string connectionString, string tableName,
								DataTable data, string autoIncField, bool isStaging)
		{
			SqlCeCommand cmd = new SqlCeCommand();
			cmd.Connection = new SqlCeConnection(connectionString);
			cmd.Connection.Open();
			if (autoIncField.Length > 0)
			{
				cmd.CommandText = "set IDENTITY_INSERT " + tableName + " ON";
				cmd.ExecuteNonQuery();
			}
			cmd.CommandText = tableName;
			cmd.CommandType = CommandType.TableDirect;

			SqlCeResultSet output = null;
			try
			{
				output = cmd.ExecuteResultSet(
								ResultSetOptions.Scrollable
							  | ResultSetOptions.Sensitive
							  | ResultSetOptions.Updatable);

				foreach (DataRow rec in data.Rows)
				{
					SqlCeUpdatableRecord output_rec = output.CreateRecord();
					for (int j = 0; j < data.Columns.Count; j++)
					{
						output_rec[j] = rec[j];
					}
					output.Insert(output_rec);
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (output != null)
					output.Close();
				cmd.Connection.Close();
				cmd.Dispose();
			}

			// We need to reset the identity now to MAX(coalesce(autoIncField, 0)) for this
			// table.
			if (autoIncField.Length > 0)
			{
				Helper helper = new Helper(this);
				helper.ResetAutoIdentity(connectionString, tableName);
			}
		}

		/// <summary>
		/// Copies updateFields from staging into target for rows whose keys match and that pass the
		/// inequality filter. Both queries select the keys first and then the update fields,
		/// ordered by key, so the nth staging row belongs to the same key as the nth target row.
		/// </summary>
		public override void UpdateTable(string connectionString, string targetName, string stagingName,
												string[] pkeys, string[] updateFields)
		{
			// {0} is the driving table and {1} the joined table; {2} lists the keys, {3} the
			// update fields, {4} is the join and {5} the filter. Example with key Id and field
			// Name: select target.Id, target.Name from target join staging on target.Id =
			// staging.Id, ordered by target.Id.
			string sqlFmt = @"
select {2}, {3} 
  from {0}
  join {1} on {4}
 where {5}
order by {2}
";

			SqlCeCommand cmd;
			cmd = new SqlCeCommand();
			cmd.Connection = new SqlCeConnection(connectionString);
			cmd.Connection.Open();

			SqlCeResultSet recTarget = null;
			SqlCeResultSet recStaging = null;
			try
			{
				// the updatable record
				cmd.CommandText = string.Format(sqlFmt,
											Helper.SafeTableName(targetName),
											Helper.SafeTableName(stagingName),
											MakePKListSqlPart(pkeys, targetName),
											MakeUpdateListSqlPart(updateFields, targetName),
											MakeJoinClauseSqlPart(pkeys, targetName, stagingName),
											MakeInequalityTestSqlPart(updateFields, targetName, stagingName)
									);
				cmd.CommandType = CommandType.Text;
				recTarget = cmd.ExecuteResultSet(ResultSetOptions.Scrollable
															  | ResultSetOptions.Updatable);

				// the read only record (make it as forward only as possible to increase performance).
				cmd.CommandText = string.Format(sqlFmt,
											Helper.SafeTableName(stagingName),
											Helper.SafeTableName(targetName),
											MakePKListSqlPart(pkeys, stagingName),
											MakeUpdateListSqlPart(updateFields, stagingName),
											MakeJoinClauseSqlPart(pkeys, stagingName, targetName),
											MakeInequalityTestSqlPart(updateFields, stagingName, targetName)
									);
				cmd.CommandType = CommandType.Text;
				recStaging = cmd.ExecuteResultSet(ResultSetOptions.None);


				int numPkeys = pkeys.GetLength(0);
				while (recTarget.Read())
				{
					// Staging advances in step with target; the pairing holds only while both
					// queries return the same rows in the same key order.
					recStaging.Read();
					this.TransferData(recTarget, recStaging, updateFields, numPkeys);
					recTarget.Update();
				}
			}
			finally
			{
				// The result sets and the connection are closed even when a query or update throws.
				if (recStaging != null)
					recStaging.Close();
				if (recTarget != null)
					recTarget.Close();
				cmd.Connection.Close();
				cmd.Dispose();
			}
		}


		/// <summary>
		/// Target ordinals 0 to pkeyCount - 1 hold the keys, so update field k is written at
		/// ordinal pkeyCount + k; with two keys, field 0 goes to ordinal 2. Staging values are read
		/// by name.
		/// </summary>
		private void TransferData(SqlCeResultSet rstTarget, SqlCeResultSet rstStaging, string[] updateFields,
																							int pkeyCount)
		{
			for (int upField = 0; upField < updateFields.GetLength(0); upField++)
			{
				rstTarget.SetValue(upField + pkeyCount, rstStaging[updateFields[upField]]);
			}
		}

		private string MakeInequalityTestSqlPart(string[] updateFields, string targetName, string stagingName)
		{
			List<string> ndeTests = new List<string>();
			foreach (string fieldName in updateFields)
			{
				// For each field, emits "(t.f != s.f or COALESCE(t.f, s.f) is not NULL)". The
				// parts are joined with "or", so a row qualifies when any one field's test holds.
				ndeTests.Add(string.Format("({0}.{2} != {1}.{2} or COALESCE({0}.{2}, {1}.{2}) is not NULL)",
								Helper.SafeTableName(targetName),
								Helper.SafeTableName(stagingName),
								Helper.SafeSqlField(fieldName)));
			}

			return string.Join(" or ", ndeTests.ToArray());
		}

		private string MakeJoinClauseSqlPart(string[] pkeys, string targetName, string stagingName)
		{
			List<string> eqTests = new List<string>();
			foreach (string pkField in pkeys)
			{
				// Every key must match: two keys give target.Id = staging.Id and target.Line =
				// staging.Line.
				eqTests.Add(string.Format("{0}.{2} = {1}.{2}",
							Helper.SafeTableName(targetName),
							Helper.SafeTableName(stagingName),
							Helper.SafeSqlField(pkField)));
			}

			return string.Join(" and ", eqTests.ToArray());
		}

		private string MakeUpdateListSqlPart(string[] updateFields, string targetName)
		{
			List<string> fieldNames = new List<string>();
			foreach (string fieldName in updateFields)
			{
				fieldNames.Add(string.Format("{0}.{1}",
							Helper.SafeTableName(targetName),
							Helper.SafeSqlField(fieldName)));
			}

			return string.Join(", ", fieldNames.ToArray());
		}

		private string MakePKListSqlPart(string[] pkeys, string targetName)
		{
			List<string> fieldNames = new List<string>();
			foreach (string pkField in pkeys)
			{
				fieldNames.Add(string.Format("{0}.{1}",
									Helper.SafeTableName(targetName),
									Helper.SafeSqlField(pkField)));
			}

			return string.Join(", ", fieldNames.ToArray());
		}

		#endregion

		#region BETTER!

		/// <summary>
		/// Held between ReadInit and ReadClose, so each accessor can run only one streaming read at
		/// a time.
		/// </summary>
		private SqlCeConnection HeldConnection { get; set; }
		private SqlCeDataReader DataReader { get; set; }

		/// <summary>
		/// Just enough to inform the command object is read-only, do not need
		/// not support updates, since the exported database is not establishing
		/// any primary/foreign links, so inserts will be very quick to adminster.
		/// </summary>
		public override void ReadInit(string connectionString, string sql)
		{
			HeldConnection = new SqlCeConnection(connectionString);
			SqlCeCommand cmd = new SqlCeCommand(sql, HeldConnection);
			HeldConnection.Open();
			DataReader = cmd.ExecuteReader();
		}

		/// <summary>
		/// Allocates a new array sized to the field count on each call, so callers may keep what
		/// they receive. Once rows run out it returns false and the array holds only nulls.
		/// </summary>
		public override bool ReadNext(out object[] data)
		{
			data = new object[DataReader.FieldCount];
			bool result = DataReader.Read();
			if (result)
				DataReader.GetValues(data);

			return result;
		}

		public override void ReadClose()
		{
			DataReader.Close();
			HeldConnection.Close();
		}

		#endregion
	}
}
