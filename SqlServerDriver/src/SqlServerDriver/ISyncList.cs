/*
 * Cursor-style contract for stepping through a list and comparing it with another one.
 */
namespace SqlServerDriver
{
    internal interface ISyncList
    {
        void MoveFirst();
        void MoveNext();
        bool AtEnd();
        void Read();
        int Compare(ISyncList other);
    }
}
