/*
 * Describes one diffable object kind: its name, query and key column positions.
 */
namespace SqlServerDriver
{
    class SyncObject
    {
        internal string Name { get; set; }
        internal int[] MatchColumns { get; set; }
        internal int ObjectIdColumn { get; set; }
        internal string Query{ get; set; }
    }
}
