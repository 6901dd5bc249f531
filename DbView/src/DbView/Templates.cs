/*
 * Holds SQL snippet templates, each with a title, keywords and code, and reads and writes them as
 * a plain text file. LoadFile parses lines headed "Title:", "Keywords:" and "Code:" into Template
 * objects, treating other lines as more code. SaveFile writes each template back through
 * Template.ToString, whose format LoadFile reads. MakeTable turns the collection into a DataTable
 * for display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace DbView
{

	public class Template
	{
		private string title;
		private string keyWords;
		private string code;

		public Template(string title)
		{
			this.Title = title;
			this.Keywords = "";
			this.Code = "";
		}

		public string Title
		{
			get { return title;}
			set { title = value;}
		}

		public string Keywords
		{
			get { return keyWords;}
			set { keyWords = value;}
		}

		public string Code
		{
			get { return code;}
			set { code = value;}
		}

		/// <summary>
		/// Case-insensitive substring test, so an empty seek matches every template.
		/// </summary>
		public bool Matches(string seek)
		{
			// return true if the seek is found in the title, the keywords, or the code.
            if (this.Title.ToUpper().IndexOf(seek.ToUpper()) != -1)
                return true;

            if (this.Keywords.ToUpper().IndexOf(seek.ToUpper()) != -1)
                return true;

			if (this.Code.ToUpper().IndexOf(seek.ToUpper()) != -1)
				return true;

			return false;
		}

		/// <summary>
		/// Calls TrimCode, which changes the stored code as well as the output.
		/// </summary>
		public override string ToString()
		{
			string ret = string.Format("Title:{0}\n",this.Title.Trim());
			ret += string.Format("Keywords:{0}\n",this.Keywords.Trim());

			this.TrimCode();
			ret += string.Format("Code:{0}\n...\n",this.Code);

			return ret;
		}

		/// <summary>
		/// Removes all trailing newlines and adds back exactly one, e.g. "select 1\n\n\n" becomes
		/// "select 1\n" and "" becomes "\n".
		/// </summary>
		private void TrimCode()
		{
			while (code.Length > 0 && code[code.Length -1] == '\n')
			{
				code = code.Substring(0,code.Length -1);
			}
			this.code += "\n";
		}

	}

	public class TemplateCollection : IEnumerable
	{
		List<Template> m_Samples;

		public TemplateCollection()
		{
			m_Samples = new List<Template>();
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			foreach (Template tmpl in m_Samples)
			{
				yield return tmpl;
			}
		}

		/// <summary>
		/// Exact, case-sensitive title match; with duplicate titles the first in list order wins,
		/// and an unknown title gives null.
		/// </summary>
		public Template this[string title]
		{
			get 
			{
				foreach (Template tmpl in this)
				{
					if (tmpl.Title == title)
						return tmpl;
				}
				return null;
			}
		}


		#endregion

		public Template NewTemplate()
		{
			Template ret = new Template("New");
			m_Samples.Add(ret);
			return ret;
		}

        public bool Remove(Template t)
        {
            return m_Samples.Remove(t);
        }

		/// <summary>
		/// Replaces the whole collection; a missing file is created empty and then read like any
		/// other.
		/// </summary>
		public void LoadFile(string fileName)
		{
			m_Samples.Clear();

			if (!File.Exists(fileName))
			{
				string msg = string.Format("{0} does not exist!",fileName);
				Console.WriteLine(msg);
				StreamWriter wtr = File.CreateText(fileName);
				wtr.Close();
			}

			StreamReader rdr = File.OpenText(fileName);
			string line;
			string rest;
			Template current = null;
			// Lines before the first Title line are dropped because current is still null. A code
			// line beginning with "Title:", "Keywords:" or "Code:" is read as a header.
			while ((line = rdr.ReadLine())!= null)
			{
				int mode = LineType(line,out rest);
				switch (mode)
				{
					case 1:		// Title
						current = new Template(rest);
						m_Samples.Add(current);
						break;
					case 2:		// Keywords:
						if (current != null)
							current.Keywords = rest;
						break;
					case 3:		// Code:
						if (current != null)
							current.Code = rest;
						break;
					case 4:		// then another title, ending previous entry
						current = null;
						break;
					case 0:		// some code
						if (current != null)
							current.Code = current.Code + "\n" + rest;
						break;
				}
			}

			rdr.Close();

			// Seeds one default template when the file held none, so the collection is never empty
			// after loading.
			if (m_Samples.Count == 0)
			{
				current = new Template("Show SQL version");
				m_Samples.Add(current);
				current.Keywords = "Version";
				current.Code = "select @@VERSION";
			}
		}

		/// <summary>
		/// Overwrites the file. The WriteLine after the "..." line leaves a blank line that the
		/// next load appends to that template's Code, and TrimCode strips it at the following save.
		/// </summary>
		public void SaveFile(string fileName)
		{
			StreamWriter wtr = File.CreateText(fileName);

			// for given view
            foreach (Template t in m_Samples)
			{
				wtr.WriteLine(t.ToString());
			}
			wtr.Close();
		}

		public DataTable MakeTable()
		{
            DataTable tableContent = DataTableHelpers.MakeDataTable("Templates", "Title|Keywords|Template", "SSS");
			foreach (Template t in this)
			{
                tableContent.Rows.Add(new object[] { t.Title, t.Keywords, t.Code });
			}
			return tableContent;
		}


		private int LineType(string line, out string rest)
		{
			// Title: keywords:  Code:, ...
			rest = line;

			// The "..." separator returns -1, which no case handles, so it is skipped without
			// ending the current template.
			if (rest.Trim() == "...")
				return -1;

			// colon followed by nonwhitespace

			string expr = "^\\s*(Title|Keywords|Code):(.*?)$";

			Regex regex = new Regex(expr,RegexOptions.IgnoreCase);
			Match match = regex.Match(line);
			if (match.Success)
			{
				string keyWord = match.Groups[1].Value;
				rest = match.Groups[2].Value;

				if (keyWord.ToUpper() == "TITLE")
					return 1;

				if (keyWord.ToUpper() == "KEYWORDS")
					return 2;

				if (keyWord.ToUpper() == "CODE")
					return 3;
			}

			return 0;
		}

	}
}
