/*
 * Naming and typing helpers for the table code generators. They turn database identifiers into
 * valid Pascal-case C# identifiers and map SQL Server type names to CLR type names, marking
 * nullable value types with ?.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DbView;
using System.Text.RegularExpressions;

namespace SqlServerDriver
{  
    class TableGeneratorHelpers
    {        
        internal static string MakePascalCaseName(string databaseName)
        {
            return MakePascalCaseName(databaseName, false);
        }

        /// <summary>
        /// An all-caps name is lowered first. The name is then split on space, hyphen and
        /// underscore, and each part's first letter is upper-cased, so ORDER_LINE becomes
        /// order_line and then OrderLine, and customer-name becomes CustomerName. Inner casing of
        /// mixed-case parts is kept. depluralise removes one trailing lowercase s.
        /// </summary>
        internal static string MakePascalCaseName(string databaseName, bool depluralise)
        {
            if (databaseName == databaseName.ToUpper())
            {
                databaseName = databaseName.ToLower();
            }

            string[] ss = databaseName.Split(new char[] { ' ', '-', '_' });

            StringBuilder sb = new StringBuilder();

            foreach (string s in ss)
            {
                char[] ca = s.ToCharArray();

                if (ca.Length > 0)
                {
                    ca[0] = new string(ca[0], 1).ToUpper().ToCharArray()[0];
                }

                sb.Append(new string(ca));
            }

            if (depluralise)
            {
                int lastPos = sb.Length - 1;
                if (sb[lastPos] == 's')
                {
                    sb.Remove(lastPos, 1);
                }
            }

            // The joined result still passes through CleanName so leftover symbols and leading
            // digits are handled.
            return CleanName(sb.ToString());

        }


        /// <summary>
        /// Matching ignores case. Any name not listed, such as varchar or datetime2, maps to
        /// string.
        /// </summary>
        internal static Type ClrTypeFromSqlType(string sqlType)
		{
			Type ofReturn = null;
			
			switch(sqlType.ToUpper())
			{
				case("INT"):
					ofReturn = typeof(int);
					break;
				case("TINYINT"):
					ofReturn = typeof(byte);
					break;
                case ("SMALLINT"):
					ofReturn = typeof(Int16);
					break;
				case("BIGINT"):				
					ofReturn = typeof(Int64);
					break;
				case("BIT"):
					ofReturn = typeof(Boolean);
					break;
				case("FLOAT"):
					ofReturn = typeof(double);
					break;
				case("REAL"):
					ofReturn = typeof(float);
					break;
				case("DECIMAL"):
				case("NUMERIC"):
                case("MONEY"):
                case("SMALLMONEY"):
					ofReturn = typeof(decimal);
					break;
				case("DATETIME"):
                case("DATE"):
					ofReturn = typeof(DateTime);
					break;
                case "UNIQUEIDENTIFIER":
                    ofReturn = typeof(Guid);
                    break;
                default:
					ofReturn = typeof(string);
					break;
			}
			
			return ofReturn;
		}

        internal static string MakeTypeString(FieldInfo fi)
        {
            // The namespace is stripped, so System.Int32 becomes Int32, and a nullable int column
            // yields Int32?. String columns never get ? because string is a reference type.
            string typeString = ClrTypeFromSqlType(fi.SqlType).ToString().Replace("System.", "") ;

            if (fi.AllowsNulls && ClrTypeFromSqlType(fi.SqlType) != typeof(String))
            {
                typeString += "?";
            }

            return typeString;
        }

        
        #region Name cleaning
                
        internal static string CleanName(string name)
        {
            // Any character outside the letter, digit, letter-number, combining-mark, format and
            // connector-punctuation categories becomes an underscore, so Order#No becomes
            // Order_No.
            Regex rx = new Regex(@"[^\p{Ll}\p{Lu}\p{Lt}\p{Lo}\p{Nd}\p{Nl}\p{Mn}\p{Mc}\p{Cf}\p{Pc}\p{Lm}]");
            string s = rx.Replace(name, "_");

            // A name not starting with a letter gets a leading underscore, so 2ndLine becomes
            // _2ndLine. A name already starting with an underscore gains a second one.
            if (!char.IsLetter(s, 0))
            {
                s = "_" + s;
            }

            return s;
        }
 
        #endregion


    }
}
