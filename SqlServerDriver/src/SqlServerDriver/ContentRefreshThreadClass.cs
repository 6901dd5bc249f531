/*
 * Runs one SQL script against a connection on a background worker. The constructor packs the
 * connection string and the script into the shared process state, and DoWorkStep unpacks them by
 * position and executes them.
 */
using System.Windows.Forms;

using WinFormThreading;

namespace SqlServerDriver
{
    public class ContentRefreshThreadClass : WorkerBase
    {
        public ContentRefreshThreadClass(ContainerControl sender, 
            string connStr,
            string script) 
            : base(sender, new ProgressStateDelegate(Callback), new ThreadProcessState())
        {
            // Index 0 holds the connection string and index 1 the script, which is the order
            // DoWorkStep reads them in.
            ProcessState.UserData = new string[2] { connStr , script };            
        }

        public static void Callback(ThreadProcessState processState)
        {
        }

        protected override void DoWorkStep(ThreadProcessState processState)
        {
            string[] userData  = (string[])processState.UserData;
            string conn = userData[0];
            string script = userData[1];
            Helper.GenericExecute(conn, script);
        }
    }
}
