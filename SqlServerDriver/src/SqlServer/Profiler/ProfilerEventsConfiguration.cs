/*
 * Describes one trace event with its category. It is built either from server catalogue values or
 * from one event XML element, and ToXml writes it back out for saved configurations.
 * GetConnectedColumnIds reads the static ProfilerConfiguration.Bindings, so
 * ProfilerConfiguration.Initialise must have run first.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SqlServer.Profiler
{
    public class ProfilerEventsConfiguration
    {
        public ProfilerEventsConfiguration(int id, string title, int categoryId, string categoryName)
        {
            Id = id;
            Title = title;
            CategoryId = categoryId;
            CategoryName = categoryName;
        }

        public ProfilerEventsConfiguration(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // All four attributes are required. A missing one makes .Value throw
            // NullReferenceException, and a non-numeric id throws FormatException.
            string idVal = doc.DocumentElement.Attributes["Id"].Value;
            Id = Convert.ToInt32(idVal);
            Title = doc.DocumentElement.Attributes["Title"].Value;
            idVal = doc.DocumentElement.Attributes["CategoryId"].Value;
            CategoryId = Convert.ToInt32(idVal);
            CategoryName = doc.DocumentElement.Attributes["CategoryName"].Value;
        }

        public string ToXml()
        {
            string template = @"<event Id=""{0}"" Title=""{1}"" CategoryId=""{2}"" CategoryName=""{3}"" />";
            return string.Format(template, Id, Title, CategoryId, CategoryName);
        }

        #region Interface
        public int Id { get; set; }
        public string Title { get; set; }

        public int CategoryId { get; set; }
        public string CategoryName { get; set; }

        /// <summary>
        /// Return the set of columns connected to this event
        /// </summary>
        /// <returns></returns>
        public int[] GetConnectedColumnIds()
        {
            // Scans every binding row, so ids come back in binding-table order. A null Bindings
            // throws at GetLength.
            int[,] bindings = ProfilerConfiguration.Bindings;
            int count = bindings.GetLength(0);
            List<int> ids = new List<int>();
            for (int c = 0; c < count; ++c)
            {
                if (bindings[c, 0] == Id)
                {
                    ids.Add(bindings[c, 1]);
                }
            }
            return ids.ToArray();
        }

        #endregion

        public override string ToString()
        {
            // Example: category TSQL with title SQL:BatchStarting gives "TSQL:SQL:BatchStarting".
            return string.Format("{0}:{1}", CategoryName, Title);
        }
    }
}
