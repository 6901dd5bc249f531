/*
 * Generates LINQ to SQL source text for one table from its schema. Each column becomes an
 * auto-property carrying a Column attribute, inside a partial class tagged with the table name.
 * GenerateCode can also add a sample method that prints the first column of five rows, or embed
 * both in a complete console program. Class and property names come from
 * TableGeneratorHelpers.MakePascalCaseName, and property types come from MakeTypeString.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using DbView;

namespace SqlServerDriver
{
	class LinqTableGenerator
	{
		private string sourceTableName;
        private SqlTableSchema schema;

        public LinqTableGenerator(string tableName, SqlTableSchema schema  )
        {
            this.sourceTableName = tableName;
            this.schema = schema;
        }

        /// <summary>
        /// Placeholders are {0} for the generated class, {1} for the sample method and {2} for the
        /// connection string; doubled braces become literal braces after string.Format.
        /// </summary>
        private const string MODULE_TEMPLATE = @"
using System;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;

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
        /// {0} is the class name and {1} is the Pascal-cased property of the first column, which
        /// the sample prints.
        /// </summary>
        private const string SAMPLE_TEMPLATE = @"
        private static void TestClass(String connectionString)
        {{
            DataContext db = new DataContext(connectionString);
            // Top 5 of first field only
            foreach({0} rec in db.GetTable<{0}>().Take(5))
            {{
                Console.WriteLine(rec.{1});
            }}
        }}
";

        /// <summary>
        /// codeScope 0 returns only the class, 1 returns the sample followed by the class, and any
        /// other value returns the complete program. The sample's printed column comes from
        /// schema[0].
        /// </summary>
        public string GenerateCode(string connectionString, int codeScope)
        {
            // Only element 0 of the parsed table name feeds the class name.
            string[] ss = Helper.ParseTableName(sourceTableName);
            string tableName = ss[0];
            string className = TableGeneratorHelpers.MakePascalCaseName(tableName);
            
            FieldInfo fi = schema[0];
            
            string codeString = GenerateClassCode();
            string sample = string.Format(SAMPLE_TEMPLATE, className, TableGeneratorHelpers.MakePascalCaseName(fi.Name));

            // Backslashes are doubled because the connection string lands inside a regular C#
            // string literal, so a named instance such as host\instance becomes host\\instance in
            // the generated source.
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

            string propertyTemplate = @"        [Column( {2} )] public {1} {0} {{get; set;}}
";

            for (int i = 0; i < schema.Count; i++)
            {
                FieldInfo fi = schema[i];
                string fieldPropertyString = MakeColumnParams(fi);

                string pd = string.Format(propertyTemplate, TableGeneratorHelpers.MakePascalCaseName(fi.Name), TableGeneratorHelpers.MakeTypeString(fi), fieldPropertyString);
                propertyStrings.Add(pd);
            }
            
            // The Table attribute keeps the full table name as given, while the class name is
            // built from the parsed first element.
            ofReturn = string.Format(@"
    // using System.Data.Linq;
    // Linq to SQL Class for table {0}
    [Table( Name = ""{0}"" )]
    public partial class {1}
    {{
{2}
    }}
", this.sourceTableName, TableGeneratorHelpers.MakePascalCaseName(tableName), string.Join("", propertyStrings.ToArray()));

            return ofReturn;
        }
  
        /// <summary>
        /// For an auto-numbered key this produces Name="Id", IsPrimaryKey = true, IsDbGenerated =
        /// true. Keeping the raw column name lets the Pascal-cased property still map to the
        /// database column.
        /// </summary>
        private string MakeColumnParams(FieldInfo fi)
        {
            List<string> paramStrings = new List<string>();

            paramStrings.Add("Name=\"" + fi.Name + "\"");

            if (fi.IsPKey)
            {
                paramStrings.Add("IsPrimaryKey = true");
            }
            if (fi.IsAuto)
            {
                paramStrings.Add("IsDbGenerated = true");
            }

            return string.Join(", ", paramStrings.ToArray());
        }
	}
}
