/*
 * Checks ProfileFilter's parsing by hand: one column/operator/value string through TryParse and
 * five multi-value strings through ParseStringFilter. DoTests is a plain static method that runs
 * the checks in order, throws an Exception naming the first failed check and returns normally when
 * all pass.
 */
using System;

namespace SqlServer.Profiler
{
    public class ProfileFilterTests
    {
        /// <summary>
        /// 0: OR / AND
        /// 1: NOT
        /// LIKE,NOT LIKE,=,&gt;,&lt;,&lt;&gt;,&gt;=,&lt;=
        /// </summary>
        public static void DoTests()
        {
            ProfileFilter filter;

            /// Is Equals
            if (!ProfileFilter.TryParse("2==THis", out filter))
            {
                throw new Exception("Test 1 fail");
            }

            // In "2==THis" the code "==" is found at index 1, so "2" becomes the column and
            // everything after the two code characters becomes Rhs.
            if (filter.ColumnId != 2)
            {
                throw new Exception("Test 2 fail");
            }

            if (filter.Operator != ProfileFilter.Op.eq)
            {
                throw new Exception("Test 3 fail");
            }

            if (filter.Rhs != "THis")
            {
                throw new Exception("Test 4 fail");
            }

            // Both properties come from GetOpCode with Op.eq, index 0, giving "==" from the code
            // array and "=" from the name array.
            if (filter.OperatorCode != "==")
            {
                throw new Exception("Test 5 fail");
            }

            if (filter.OperatorName != "=")
            {
                throw new Exception("Test 6 fail");
            }

            /// Is Or Like
            bool connectWithOr;

            // "A&B" has no '|', so '&' is the connector, and with like that sets connectWithOr to
            // false.
            string[] filterParts = ProfileFilter.ParseStringFilter("A&B", ProfileFilter.Op.like, out connectWithOr);

            if (filterParts.GetLength(0) != 2)
            {
                throw new Exception("Test 7 fail");
            }

            if (filterParts[0] != "A" || filterParts[1] != "B")
            {
                throw new Exception("Test 8 fail");
            }

            if (connectWithOr)
            {
                throw new Exception("Test 9 fail");
            }

            /// Is No - Like And
            filterParts = ProfileFilter.ParseStringFilter("A B", ProfileFilter.Op.notlike, out connectWithOr);

            // With no '|', '&' or ',', the space is the connector, and notlike sets connectWithOr
            // to false whatever the connector.
            if (filterParts.GetLength(0) != 2)
            {
                throw new Exception("Test 10 fail");
            }

            if (filterParts[0] != "A" || filterParts[1] != "B")
            {
                throw new Exception("Test 11 fail");
            }

            if (connectWithOr)
            {
                throw new Exception("Test 12 fail");
            }

            /// Is Like Or
            filterParts = ProfileFilter.ParseStringFilter("A,B", ProfileFilter.Op.like, out connectWithOr);

            // The ',' connector with like keeps connectWithOr true, since only '&' turns like into
            // AND.
            if (filterParts.GetLength(0) != 2)
            {
                throw new Exception("Test 13 fail");
            }

            if (filterParts[0] != "A" || filterParts[1] != "B")
            {
                throw new Exception("Test 14 fail");
            }

            if (!connectWithOr)
            {
                throw new Exception("Test 15 fail");
            }

            /// Is = Or testing whitespace
            filterParts = ProfileFilter.ParseStringFilter("  A   |   B  ", ProfileFilter.Op.eq, out connectWithOr);

            // Trim gives "A   |   B", then the replace loops strip the spaces beside '|' down to
            // "A|B", which splits into two clean parts.
            if (filterParts.GetLength(0) != 2)
            {
                throw new Exception("Test 16 fail");
            }

            if (filterParts[0] != "A" || filterParts[1] != "B")
            {
                throw new Exception("Test 17 fail");
            }

            if (!connectWithOr)
            {
                throw new Exception("Test 18 fail");
            }

            /// Is = ANDED

            filterParts = ProfileFilter.ParseStringFilter("  A      B  ", ProfileFilter.Op.noteq, out connectWithOr);

            // For the space connector both replace patterns are two spaces, so "A      B"
            // collapses to "A B" before splitting, and noteq sets connectWithOr to false.
            if (filterParts.GetLength(0) != 2)
            {
                throw new Exception("Test 16 fail");
            }

            if (filterParts[0] != "A" || filterParts[1] != "B")
            {
                throw new Exception("Test 17 fail");
            }

            if (connectWithOr)
            {
                throw new Exception("Test 18 fail");
            }
        }
    }
}
