/*
 * Represents one profiler filter as a column id, an operator and a right-hand value, and converts
 * it to and from a compact text form such as "2==THis". The two static arrays hold each operator's
 * two-character code and display name at the index equal to its Op value, so parsing and
 * formatting work by array index. TryParse finds the earliest operator code, reads the number
 * before it as the column and keeps the rest as the value, while ToString writes the same form
 * back. ParseStringFilter separately splits a multi-value text on one connector and reports
 * whether the parts are joined with OR.
 */
using System;

namespace SqlServer.Profiler
{
    public class ProfileFilter
    {
        /// <summary>
        /// Every code is exactly two characters, which TryParse relies on when it cuts the operator
        /// out with Substring(index, 2).
        /// </summary>
        private static string[] operatorCodes = new string[] { "==", "!=", "%%", "!%", ">>", "<<", ">=", "<=" };
        private static string[] operatorNames = new string[] { "=", "<>", "Like", "Not Like", ">", "<", ">=", "<=" };

        // NOTE: These enums must match the indexes in the array above.
        public enum Op { eq, noteq, like, notlike, gt, lt, gteq, lteq };  // 0 1 2 3 4 5 6 7

        public Op Operator { get; set; }
        public string OperatorCode { get { return GetOpCode(Operator, true); } }
        public string OperatorName { get { return GetOpCode(Operator, false); } }

        public int ColumnId { get; set; }
        public string Rhs { get; set; }

        public ProfileFilter() { }

        public ProfileFilter(int columnId, Op operatorIn, string rhs)
        {
            ColumnId = columnId;
            Operator = operatorIn;
            Rhs = rhs;
        }

        public override string ToString()
        {
            // Produces the form TryParse reads: column 2, eq and "THis" give "2==THis".
            return string.Format("{0}{1}{2}", ColumnId, OperatorCode, Rhs);
        }

        public static bool TryParse(string filterString, out ProfileFilter filter)
        {
            // Assigned before any check, so callers get a non-null, partly filled object even when
            // false is returned.
            filter = new ProfileFilter();

            if (string.IsNullOrEmpty(filterString)) return false;

            int iOperatorIndex = FindOperator(filterString);

            if (iOperatorIndex == -1) return false;

            // Text before the operator must parse as an Int32, so input such as "==x" leaves an
            // empty column text and fails.
            string sColId = filterString.Substring(0, iOperatorIndex);

            int colId = -1;
            /// Find column id
            if (!Int32.TryParse(sColId, out colId)) return false;

            filter.ColumnId = colId;

            /// Find operator
            string sOperator = filterString.Substring(iOperatorIndex, 2);

            Op operatorOut;

            // A code found by FindOperator comes from the same array, so this lookup succeeds for
            // it.
            if (!TryParse(sOperator, out operatorOut)) return false;

            filter.Operator = operatorOut;


            /// Set RHS to everything after operator

            filter.Rhs = filterString.Substring(iOperatorIndex + 2);

            return true;
        }

        /// <summary>
        /// The earliest hit of any code wins, so "1!===x" is found as "!=" at index 1 even though
        /// "==" comes first in the array and also appears in the value.
        /// </summary>
        private static int FindOperator(string filterString)
        {
            int found = -1;
            foreach (string operatorCode in operatorCodes)
            {
                int iOperatorIndex = filterString.IndexOf(operatorCode);

                if (iOperatorIndex != -1 && (found == -1 || iOperatorIndex < found)) found = iOperatorIndex;
            }

            return found;
        }

        /// <summary>
        /// Compares ordinally and case-sensitively, codes first, then names, so both "%%" and
        /// "Like" give Op.like but "like" gives false.
        /// </summary>
        public static bool TryParse(string operatorString, out Op operatorOut)
        {
            operatorOut = Op.eq;

            for (int iOpIndex = 0; iOpIndex < operatorCodes.GetLength(0); iOpIndex++)
            {
                string operatorCode = operatorCodes[iOpIndex];

                if (operatorString == operatorCode)
                {
                    operatorOut = (Op)iOpIndex;

                    return true;
                }
            }

            for (int iOpIndex = 0; iOpIndex < operatorNames.GetLength(0); iOpIndex++)
            {
                string operatorName = operatorNames[iOpIndex];

                if (operatorString == operatorName)
                {
                    operatorOut = (Op)iOpIndex;

                    return true;
                }
            }

            return false;
        }

        public static string GetOpCode(Op operatorParam, bool shortCode)
        {
            // An Op value outside 0 to 7, reachable only by casting, would throw
            // IndexOutOfRangeException on the array lookup.
            int operatorIndex = Convert.ToInt32(operatorParam);

            if (shortCode) return operatorCodes[operatorIndex];

            return operatorNames[operatorIndex];
        }

        /// <summary>
        /// filterIn must not be null. Empty or all-space input falls to the space connector and
        /// yields one empty string.
        /// </summary>
        public static string[] ParseStringFilter(string filterIn, ProfileFilter.Op operatorParam, out bool connectWithOr)
        {
            string filter = filterIn.Trim();

            char filterConnector;
            
            // Priority is '|', then '&', then ',', then space, and only the chosen one splits, so
            // "A|B,C" gives "A" and "B,C".
            if (filter.IndexOf('|') != -1) filterConnector = '|';
            else if (filter.IndexOf('&') != -1) filterConnector = '&';
            else if (filter.IndexOf(',') != -1) filterConnector = ',';
            else filterConnector = ' ';

            // Stays true for gt, lt, gteq and lteq, which the switch does not handle.
            connectWithOr = true;

            switch (operatorParam)
            {
                case ProfileFilter.Op.eq:
                    /// = OR CONDITION
                    connectWithOr = true;
                    break;

                case ProfileFilter.Op.noteq:
                case ProfileFilter.Op.notlike:
                    connectWithOr = false;
                    break;

                case ProfileFilter.Op.like:
                    // Like joins with AND only when the parts were separated by '&'; any other
                    // connector keeps OR.
                    if (filterConnector == '&') connectWithOr = false;
                    else connectWithOr = true;
                    break;
            }

            string replaceWith = filterConnector.ToString();
            string replaceString;

            replaceString = replaceWith + " ";

            // Repeats until no space touches the connector, so "A   |   B" becomes "A|B". With the
            // space connector both patterns are two spaces, so runs of spaces collapse to one.
            while (filter.IndexOf(replaceString) > -1)
                filter = filter.Replace(replaceString, replaceWith);

            replaceString = " " + replaceWith;

            while (filter.IndexOf(replaceString) > -1)
                filter = filter.Replace(replaceString, replaceWith);

            return filter.Split(filterConnector);
        }
    }
}
