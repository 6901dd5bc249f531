/*
 * Defines a set of short string keys as compile-time constants, so other code can name each key
 * instead of repeating its literal text.
 */
namespace SqlServerDriver
{
    class CmdParam
    {
        /// <summary>
        /// Const values are copied into the code that reads them at compile time, so a changed
        /// value needs its users rebuilt.
        /// </summary>
        public const string Publication = "PUB";
        public const string JobId = "JOBID";
        public const string TableId = "TID";
        public const string FkName = "FKNAME";
        public const string FkTable = "FKTABLE";
        public const string PkTable = "PKTABLE";
        public const string FkField = "FKFIELD";
        public const string PkField = "PKFIELD";
        public const string ConversationHandle = "CONV_HDL";
        public const string ContractName = "CONTRACT";
        public const string ServiceName = "SERVICE";
        public const string QueueName = "QUEUE";
        public const string ActivationFlag = "ACT";
        public const string StatusFlag = "STAT";
        public const string ProcedureName = "PROCNAME";
    }
}
