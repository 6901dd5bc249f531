using System;
using System.Text.RegularExpressions;

namespace DbView
{
    /// <summary>
    /// Simple wrapper for .Net Regex.
    /// </summary>
    public class SimpleRegex : Regex
    {
        /// <summary>
        /// The most recent match result, which the indexer reads. It is null until match has been
        /// called once.
        /// </summary>
        private Match m_current;
        /// <summary>
        /// Using the regex pattern, construct a Regex to handle matches.
        /// </summary>
        /// <param name="source"></param>
        public SimpleRegex(string source)
            : base(source)
        { }

        /// <summary>
        /// Apply the pattern to the target string
        /// </summary>
        /// <param name="target"></param>
        /// <returns>returns true if the target string matches the pattern.</returns>
        public bool match(string target)
        {
            // Each call replaces the stored match, so group values always come from the last
            // target passed in.
            m_current = this.Match(target);
            return m_current.Success;
        }

        /// <summary>
        /// Get an indexed group from the current pattern match applied to target
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string this[int index]
        {
            // Index 0 is the whole match. A group number the pattern does not define yields an
            // empty string rather than throwing.
            get { return m_current.Groups[index].Value; }
        }

        /// <summary>
        /// For external target return a multi-dimesional array of index values of all matches
        /// Access array[matchindex, 0] for start index and array[matchindex,1] for length
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public int[,] GetMatches(string target)
        {
                MatchCollection mc = this.Matches(target);
                // With no matches this is a 0 by 2 array, never null. Example: pattern "a" on
                // "banana" gives rows (1,1), (3,1), (5,1).
                int[,] matches = new int[mc.Count, 2];
                for (int i = 0; i < mc.Count; i++)
                {
                    matches[i, 0] = mc[i].Index;
                    matches[i, 1] = mc[i].Length;
                }
                return matches;
        }
    }
}
