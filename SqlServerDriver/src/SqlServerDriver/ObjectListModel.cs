/*
 * Holds an ordered list of selected names and compares instances by value. Equals compares the two
 * lists item by item in order. GetHashCode hashes the newline-joined text from ToString, so equal
 * lists give equal hashes.
 */
using System;
using System.Collections.Generic;
using DbView;

namespace SqlServerDriver
{
    class ObjectListModel
    {
        /// <summary>
        /// This is the same list object that ItemsSelected returns, so clearing or adding through
        /// either one changes both.
        /// </summary>
        public List<String> itemsSelected = new List<string>();
        public List<string> ItemsSelected
        {
            get { return itemsSelected; }
        }

        internal void CopyFrom(ObjectListModel source)
        {
            // Copies the items into this instance's own list instead of sharing the source list,
            // so later edits to one do not affect the other.
            ItemsSelected.Clear();
            ItemsSelected.AddRange(source.ItemsSelected);
        }

        public override bool Equals(object target)
        {
            ObjectListModel other = target as ObjectListModel;
            if (other == null)
                return false;
            if (!this.ListsAreEqual(this.ItemsSelected, other.ItemsSelected))
            {
                return false;
            }
            return true;
        }

        private bool ListsAreEqual(List<string> l1, List<string> l2)
        {
            // Order and case matter: [a, b] and [b, a] are unequal, and so are A and a.
            if (l1.Count != l2.Count)
                return false;
            int count = 0;
            foreach (string str in l1)
                if (!str.Equals(l2[count++]))
                    return false;
            return true;
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            string res = "";
            foreach (string str in ItemsSelected)
            {
                res += string.Format("{0}\n", str);
            }
            return res;
        }


    }
}
