/*
 * Generates PetaPoco source text for one table from its schema. Each column becomes an
 * auto-property with a PetaPoco.Column attribute, inside a partial class carrying TableName and
 * PrimaryKey attributes. GenerateCode can add a sample method that queries the top five rows and
 * prints the first column, or wrap both in a console program. Names come from
 * TableGeneratorHelpers.MakePascalCaseName and types from MakeTypeString.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

using DbView;

namespace SqlServerDriver
{
	class PetaPocoTableGenerator
	{
		private string sourceTableName;
        private SqlTableSchema schema;

        public PetaPocoTableGenerator(string tableName, SqlTableSchema schema )
        {
            this.sourceTableName = tableName;
            this.schema = schema;
        }

        /// <summary>
        /// {0} receives the generated class, {1} the sample method and {2} the connection string;
        /// doubled braces survive string.Format as single braces.
        /// </summary>
        private const string MODULE_TEMPLATE = @"
using System;

namespace CodeGenTest
{{
    class Program
    {{
        ///////////////////////////////////////////////////////////////
        // Test code 
        static void Main(string[] args)
        {{
            String connectionString = ""{2}"";
            TestClass(connectionString);
        }}
        {1}
    }}
    ///////////////////////////////////////////////////////////////
    // Generated class
    {0}
    ///////////////////////////////////////////////////////////////
}}
";

        /// <summary>
        /// {0} is the class name, {1} the first column's property and {2} the parsed table name,
        /// which is placed directly into the sample's select statement.
        /// </summary>
        private const string SAMPLE_TEMPLATE = @"
        private static void TestClass(String connectionString)
        {{
			String providerName= ""System.Data.SqlClient"";
            PetaPoco.Database db =  new PetaPoco.Database(connectionString, providerName);
            // Top 5 of first field only
			String sql = ""select top 5 * from {2}"";
            foreach({0} rec in db.Query<{0}>(sql))
            {{
                Console.WriteLine(rec.{1});
            }}
        }}
";

        /// <summary>
        /// codeScope 0 returns only the class, 1 returns the sample then the class, and anything
        /// else returns the full program. schema[0] supplies the printed column.
        /// </summary>
        public string GenerateCode(string connectionString, int codeScope)
        {
            string[] ss = Helper.ParseTableName(sourceTableName);
            string tableName = ss[0];
            string className = TableGeneratorHelpers.MakePascalCaseName(tableName);
            
            FieldInfo fi = schema[0];

            string codeString = GenerateClassCode();
            string sample = string.Format(SAMPLE_TEMPLATE, className, TableGeneratorHelpers.MakePascalCaseName(fi.Name), tableName );

            // Doubling backslashes keeps the connection string valid inside the generated regular
            // string literal.
            string ofReturn = string.Format(MODULE_TEMPLATE, codeString, sample, connectionString.Replace(@"\", @"\\"));

            switch (codeScope)
            {
                case 0:
                    return codeString;                    
                case 1:
                    return sample + "\r\n" + codeString;
                default:
                    return ofReturn;
            }
        }

        public string GenerateClassCode()
        {
            string ofReturn = "";

            List<string> propertyStrings = new List<string>();

            string[] ss = Helper.ParseTableName(sourceTableName);
            string tableName = ss[0];

            string propertyTemplate = @"        [PetaPoco.Column(""{2}"")] public {1} {0} {{get; set;}}
";

            // Key column names are joined with commas, so a key on OrderId and LineNo gives
            // "OrderId,LineNo". It stays empty when no column is a key, which yields
            // PrimaryKey("").
            string primaryKeyString = "";
            for (int i = 0; i < schema.Count; i++)
            {
                FieldInfo fi = schema[i];
                string fieldPropertyString = MakeColumnParams(fi);

                string pd = string.Format(propertyTemplate, TableGeneratorHelpers.MakePascalCaseName(fi.Name), TableGeneratorHelpers.MakeTypeString(fi), fieldPropertyString);
                propertyStrings.Add(pd);
                if (fi.IsPKey)
                {
                    if (primaryKeyString.Length > 0)
                    {
                        primaryKeyString += ",";
                    }
                    primaryKeyString += fi.Name;
                }
            }
            
            // TableName receives the full table name as given, while the class name uses the
            // parsed first element.
            ofReturn = string.Format(@"
    // PetaPoco to SQL Class for table {0}
	[PetaPoco.TableName(""{0}"")]
	[PetaPoco.PrimaryKey(""{3}"")]
    public partial class {1}
    {{
{2}
    }}
", this.sourceTableName, TableGeneratorHelpers.MakePascalCaseName(tableName), string.Join("", propertyStrings.ToArray()),
 primaryKeyString);

            return ofReturn;
        }
  
        /// <summary>
        /// With a single entry, the join returns the raw column name, which the property template
        /// then wraps in quotes.
        /// </summary>
        private string MakeColumnParams(FieldInfo fi)
        {
            List<string> paramStrings = new List<string>();

            paramStrings.Add(fi.Name);

            return string.Join(", ", paramStrings.ToArray());
        }
	}
}
