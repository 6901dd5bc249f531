/*
 * Wraps an arbitrary object with a display name, so plain values can be bound the same way as
 * table cells.
 */
using System;

namespace SimpleEntry
{
    public class DataElement : IDataElement
    {
        public DataElement(Object o, string name)
        {
            Value = o;
            Name = name;
        }

        public DataElement(Object o)
        {
            Value = o;
            // The default name is built from the type name, for example "System.Int32 Data". A
            // null o throws here.
            Name = String.Format("{0} Data",o.GetType());
        }

        #region IDataElement Members

        public Object Value {get;set;}

        public string Name {get;set;}

        #endregion

        /// <summary>
        /// Null and DBNull always count as null. With includeStringEmptyTest set, so does any value
        /// whose text is empty.
        /// </summary>
        static public bool IsObjectNull(object o, bool includeStringEmptyTest)
        {
            if (o == null) return true;
            if (o.GetType() == typeof(DBNull))
                return true;
            if (includeStringEmptyTest && o.ToString().Length == 0)
                return true;
            return false;
        }
    }
}
