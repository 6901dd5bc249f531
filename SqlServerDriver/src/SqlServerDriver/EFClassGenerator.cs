/*
 * Generates C# source for an Entity Framework POCO class that maps one table, from the table name
 * and its column schema. GenerateCode fills a TemplateMap with named text fragments whose %%KEY%%
 * placeholders name other keys in the same map, among them the generated property and
 * fluent-mapping text. The scope argument picks the root key passed to TemplateMap.Resolve.
 * ConfigStyle decides where the mapping lives: attributes, fluent calls in OnModelCreating, or a
 * separate EntityTypeConfiguration class registered from OnModelCreating.
 */
using System;

using System.Resources;

using System.Linq;
using System.Collections.Generic;
using DbView;

namespace SqlServerDriver
{
	class EFClassGenerator
	{
		// CodeDOM didn't seem to support annotations nor attributes for EF Classes,
		// so lets do the code generation the old-school way...
		private const String MODULE_TEMPLATE = @"
using System;
using System.Linq;
using System.Data.Entity;%%USINGANNOTATIONS%%%%USINGFLUENT%%

namespace CodeGenTest
{
	class Program
	{
		///////////////////////////////////////////////////////////////
		// Test code 
		static void Main(string[] args)
		{
			TestClass(""%%CONNSTR%%"");
		}
%%SAMPLECODE%%
	}
	///////////////////////////////////////////////////////////////
	// Database Context
%%CONTEXT%%
	///////////////////////////////////////////////////////////////
	// Generated class
%%CLASSDEF%%
}
";
		/// <summary>
		/// Sample method that reads up to five rows through the generated context and prints the
		/// first field of each.
		/// </summary>
		private const String SAMPLE_TEMPLATE = @"
		private static void TestClass(String connectionString)
		{
			%%CLASS%%DbContext db = new %%CLASS%%DbContext(connectionString);
			var result = (from o%%CLASS%% in db.%%CLASS%%s
						select o%%CLASS%%).Take(5);
			foreach (%%CLASS%% o%%CLASS%% in result)
			{
				Console.WriteLine(""{0}"", o%%CLASS%%.%%FIELD1%%);
			}
		}
";
		private const String DBSET_TEMPLATE = @"		public DbSet<%%CLASS%%> %%CLASS%%s {get; set; }";

		/// <summary>
		/// %%CONTEXTFLUENT%% receives either the central fluent code or the line that registers the
		/// configuration class. %%CONFIGCLASS%% stays empty unless that class is generated.
		/// </summary>
		private const String CONTEXT_TEMPLATE = @"
	public class %%CLASS%%DbContext : DbContext 
	{
		/// <summary>
		/// Constructor with connection
		/// </summary>
		public %%CLASS%%DbContext(String connStr) : base(connStr)
		{
		}
%%DBSET%%
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// add fluent configuration here.
%%CONTEXTFLUENT%%
		}
	}
%%CONFIGCLASS%%
";
		private const String ENTITY_CONFIGURATION_TEMPLATE = @"
	public class %%CLASS%%Configuration: EntityTypeConfiguration<%%CLASS%%>
	{
		public %%CLASS%%Configuration()
		{
%%CONFIGFLUENT%%
		}
	}
";

        private const String CLASS_DEF = @"%%TABLEANNOTATION%%	public class %%CLASS%%
	{
%%PROPERTIES%%
	}
";
		private const String SAMPLE_FRAME = @"%%SAMPLECODE%%
%%CLASSFRAME%%
";
		private const String CLASS_FRAME = @"		// Add to DbContext class Collection property of POCO class
%%DBSET%%

%%CONTEXTFLUENT%%
%%CONFIGCLASS%%
%%CLASSDEF%%
";
		private const String USE_ENTITY_CONFIGURATION_TEMPLATE = @"			modelBuilder.Configurations.Add(new %%CLASS%%Configuration());";
		private string className;
		private string sourceTableName;
		private SqlTableSchema schema;

		public EFClassGenerator(string className, string tableName, SqlTableSchema schema)
		{
			this.className = className;
			this.sourceTableName = tableName;
			this.schema = schema;
		}

		/// <summary>
		/// Annotations puts the mapping in attributes. FluentCentral puts it in modelBuilder.Entity
		/// calls. FluentIndividual puts it in a per-class configuration whose calls target this.
		/// </summary>
		internal enum ConfigStyle
		{
			Annotations,
			FluentCentral,
			FluentIndividual
		};

		/// <summary>
		/// Scope 0 gives the class frame only, 1 adds the sample method, and 2 gives the whole
		/// console program; any other value acts as 0. The schema needs at least one field, because
		/// the first field names the printed property.
		/// </summary>
		public string GenerateCode(string connectionString, int scope, ConfigStyle cfgOption)
		{
			String [] parsedSourceTableName = Helper.ParseTableName(sourceTableName);
			String sourceTableOnly = parsedSourceTableName[0];
			String pascalClassName = (this.className.Length > 0) ? this.className 
				: TableGeneratorHelpers.MakePascalCaseName(sourceTableOnly, true);

            FieldInfo firstField = this.schema[0];

			TemplateMap templateMap = new TemplateMap();
			templateMap.Add("TABLE", sourceTableOnly);
			templateMap.Add("CLASS", pascalClassName);

			templateMap.Add("CLASSDEF", CLASS_DEF);
			templateMap.Add("CLASSFRAME", CLASS_FRAME);
			templateMap.Add("DBSET", DBSET_TEMPLATE);
			templateMap.Add("PROPERTIES", GenerateProperties(pascalClassName, cfgOption));
			// The ENTITY value prefixes every fluent line, so the same fluent text fits
			// OnModelCreating (modelBuilder.Entity<%%CLASS%%>()) or a configuration constructor
			// (this).
			templateMap.Add("ENTITY", (cfgOption == ConfigStyle.FluentCentral)
				? "modelBuilder.Entity<%%CLASS%%>()" 
				: (cfgOption == ConfigStyle.FluentIndividual) ? "this" : "");
			templateMap.Add("TABLEANNOTATION", TableAnnotation(pascalClassName, cfgOption));

			templateMap.Add("SAMPLECODE", SAMPLE_TEMPLATE);
			templateMap.Add("SAMPLEFRAME", SAMPLE_FRAME);
			templateMap.Add("FIELD1", TableGeneratorHelpers.MakePascalCaseName(firstField.Name));

			// Backslashes are doubled because the text lands inside an ordinary C# string literal
			// in the module, so host\inst becomes host\\inst.
			templateMap.Add("CONNSTR", connectionString.Replace(@"\",@"\\"));

			templateMap.Add("CONTEXTFLUENT", (cfgOption == ConfigStyle.FluentCentral) 
					? GenerateFluentCode(pascalClassName, cfgOption)
					: (cfgOption == ConfigStyle.FluentIndividual) ? USE_ENTITY_CONFIGURATION_TEMPLATE : "");
			templateMap.Add("CONFIGFLUENT", (cfgOption == ConfigStyle.FluentIndividual) 
					? GenerateFluentCode(pascalClassName, cfgOption) : "");
			templateMap.Add("CONFIGCLASS", (cfgOption == ConfigStyle.FluentIndividual) 
					? ENTITY_CONFIGURATION_TEMPLATE : "");
			templateMap.Add("CONTEXT", CONTEXT_TEMPLATE);
			templateMap.Add("MODULE", MODULE_TEMPLATE);

			templateMap.Add("USINGANNOTATIONS", (cfgOption == ConfigStyle.Annotations) 
				? 
@"
using System.ComponentModel.DataAnnotations;" 
				: "");

			templateMap.Add("USINGFLUENT", (cfgOption == ConfigStyle.Annotations) 
				? "" 
				:
@"
using System.Data.Entity.ModelConfiguration;");
			
			switch (scope)
			{
				case 0:
					return TemplateMap.Resolve("CLASSFRAME", templateMap, false);
				case 1:
					return TemplateMap.Resolve("SAMPLEFRAME", templateMap, false);
				case 2:
					return TemplateMap.Resolve("MODULE", templateMap, false);
				default:
					return TemplateMap.Resolve("CLASSFRAME", templateMap, false);
			}
		}

		/// <summary>
		/// Produces a tab-indented [Table] line, with a trailing line break, only for Annotations.
		/// The first parsed element is the table and a second one the schema, so table Orders in
		/// schema sales gives [Table("Orders", Schema="sales")].
		/// </summary>
		private string TableAnnotation(String className, ConfigStyle cfgOption)
		{				

			// class annotations
			String [] parsedSourceTableName = Helper.ParseTableName(sourceTableName);
			String sourceTableOnly = parsedSourceTableName[0];
			String parsedAnnotations = "";

			if (cfgOption != ConfigStyle.Annotations)
			{
				return parsedAnnotations;
			}

            if (parsedSourceTableName.GetLength(0) > 1)
            {
                parsedAnnotations = String.Format(@"[Table(""{0}"", Schema=""{1}"")]",
                            parsedSourceTableName[0], parsedSourceTableName[1]);
            }
            else
            {
                parsedAnnotations = String.Format(@"[Table(""{0}"")]", parsedSourceTableName[0]);
            }

            parsedAnnotations = "\t" + parsedAnnotations + "\r\n";

			return parsedAnnotations;
		}

		// Returns the properties for the Entity Framework POCO class.
		public string GenerateProperties(String className, ConfigStyle cfgOption)
		{
			List<String> classProperties = new List<String>();
			
			/////////////
			// Fields
			String fieldPropertyTemplate = "{2}\t\tpublic {1} {0} {{get; set;}}\r\n";

			// keyOrder counts the key fields already seen, so composite key columns get Order=0, 1
			// and so on in schema order. It rises only after a line is built, so the first key
			// gets 0.
			int keyOrder = 0;
			for (int j=0; j < this.schema.Count; j++)
            {
                FieldInfo fi = this.schema[j];

				String fieldProperty = (cfgOption == ConfigStyle.Annotations) 
							? MakeColumnParams(fi, keyOrder)
							: "";

				if (fieldProperty.Length > 0)
				{
					fieldProperty = "\t\t" + fieldProperty + "\r\n";
				}

				String rawLine = String.Format(fieldPropertyTemplate,
					TableGeneratorHelpers.MakePascalCaseName(fi.Name),
					TableGeneratorHelpers.MakeTypeString(fi),
					fieldProperty);

				classProperties.Add(rawLine);

				if (fi.IsPKey)
				{
					keyOrder += 1;
				}
			}
					
			return String.Join("", classProperties.ToArray()); 
		}
		/// <summary>
		/// Returns "" for Annotations. Otherwise it emits a ToTable call, with the schema
		/// defaulting to dbo when the name has no schema part, and a HasColumnName call only where
		/// the Pascal-case name differs from the column. It ends with one HasKey over all key
		/// fields.
		/// </summary>
		public string GenerateFluentCode(String className, ConfigStyle cfgOption)
		{
			if (cfgOption == ConfigStyle.Annotations)
			{
				return "";
			}

			String [] parsedSourceTableName = Helper.ParseTableName(sourceTableName);
			String sourceTableOnly = parsedSourceTableName[0];
			String schemaName = (parsedSourceTableName.GetLength(0) == 2) 
				? parsedSourceTableName[1] : "dbo";
						
			/////////////
			// Fluent Code
			String fluentCode = String.Format(@"			// Add to DbContext.OnModelCreating() Configuration for {0}
", className);

			fluentCode += String.Format(@"			%%ENTITY%%.ToTable(""{0}"",""{1}"");
", sourceTableOnly, schemaName);

			List<String> fluentProperties = new List<String>();
			List<String> keyProperties = new List<String>();
			
			String fieldFluentTemplate = @"			%%ENTITY%%.Property(p => p.{0}).HasColumnName(""{1}"");";
			String keyFluentTemplate = @"			%%ENTITY%%.HasKey( k => new {{k.{0}}} );";
			
			for (int j=0; j < this.schema.Count; j++)
			{
                FieldInfo fi = this.schema[j];

				String pascalName = TableGeneratorHelpers.MakePascalCaseName(fi.Name);

				if (pascalName != fi.Name)
				{
					String rawLine = String.Format(fieldFluentTemplate,
						pascalName, fi.Name);
					fluentProperties.Add(rawLine);
				}

				if (fi.IsPKey)
				{
					keyProperties.Add(pascalName);
				}
			}

			if (keyProperties.Count > 0)
			{
				// Keys Id and Code produce k => new {k.Id, k.Code}.
				fluentProperties.Add(String.Format(keyFluentTemplate,
				                                   String.Join(", k.", keyProperties.ToArray())));
			}
			
			fluentCode += String.Join("\r\n", fluentProperties.ToArray());
			
			return fluentCode;
		}
		/// <summary>
		/// Collects Key, plus a Column holding the raw name (when it differs from the Pascal-case
		/// one) and the key order. It also adds MaxLength for fields whose Type is "C" and Required
		/// for non-nullable fields. A nullable non-key field that needs none of these gets "", so
		/// no attribute line is written.
		/// </summary>
		private string MakeColumnParams(FieldInfo fi, int keyOrder)
		{
			// column annotations

			List<String> parms = new List<String>();
			if (fi.IsPKey)
			{
				parms.Add("Key");
			}

			List<String> columnParms = new List<String>();

			if (fi.Name != TableGeneratorHelpers.MakePascalCaseName(fi.Name))
			{
				columnParms.Add("\"" + fi.Name + "\"");
			}
			if (fi.IsPKey)
			{
				columnParms.Add("Order=" + keyOrder.ToString());				
			}

			if (columnParms.Count > 0)
			{
				parms.Add("Column(" + String.Join(", ", columnParms.ToArray()) + ")");
			}

            if (fi.Type == "C")		
			{
                parms.Add("MaxLength(" + fi.Length.ToString() + ")");
			}
            if (!fi.AllowsNulls)
			{
				parms.Add("Required");				
			}
			
			if (parms.Count == 0)
			{
				return "";
			}

			return "[" + String.Join(", ", parms.ToArray()) + "]";
		}
	}
}
