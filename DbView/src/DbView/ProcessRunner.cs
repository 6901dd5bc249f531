using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DbView
{
    /// <summary>
    /// ProcessRuner is a simple utility class that makes it easy to run sub-processes Execs or ShellExecs and health check i.e. trap errors and hold the output.
    /// </summary>
    class ProcessRunner
    {
        private string m_ExeName;
        private string m_Output;
        private bool m_Errored;
   
       /// <summary>
        /// Create the ProcessRunner for the executable file name.
        /// </summary>
        /// <param name="exeName">The name of the executable or script that will be run.</param>
        public ProcessRunner(string exeName)
        {
            m_ExeName = exeName;
            m_Output = string.Empty;
            m_Errored = false;
        }
        /// <summary>
        /// The output of the process when it Runs.
        /// </summary>
        public string Output { get { return m_Output; } }
        /// <summary>
        /// True if the last process Run failed.
        /// </summary>
        public bool LastProcessErrored
        {
            get { return m_Errored; }
        }

        /// <summary>
        /// Run the process and wait for it to finish. 
        /// </summary>
        /// <param name="parameters">The command line switches as a string.</param>
        public void Run(string parameters)
        {
            m_Output = string.Empty;
            m_Errored = false;
            
            // An empty program name is not an error: LastProcessErrored stays false and Output
            // says "No program".
            if (m_ExeName != string.Empty)
            {
                System.IO.StreamReader output = null;
                System.IO.StreamReader errors = null;
                Process proc = null;
                try
                {
                    ProcessStartInfo startinfo = new ProcessStartInfo(m_ExeName, parameters);
                    startinfo.ErrorDialog = false;
                    startinfo.UseShellExecute = false;
                    startinfo.RedirectStandardError = true;
                    // Standard input is redirected and closed at once, so a child that reads it
                    // gets end of input instead of waiting on console input from this app.
                    startinfo.RedirectStandardInput = true;
                    startinfo.RedirectStandardOutput = true;
                    startinfo.CreateNoWindow = true;
                    proc = new Process();
                    proc.StartInfo = startinfo;
                    // If Start returns false, Output stays empty and no error is flagged.
                    if (proc.Start())
                    {
                        proc.StandardInput.Close();
                        output = proc.StandardOutput;
                        errors = proc.StandardError;
                        // read both streams while the process runs so a full pipe cannot block it
                        Task<string> errorText = errors.ReadToEndAsync();
                        string outputText = output.ReadToEnd();
                        proc.WaitForExit();
                        // Output is a separator line, then all of stdout, then all of stderr. The
                        // two streams are not interleaved.
                        m_Output = Environment.NewLine + "==============" + Environment.NewLine;
                        m_Output += outputText;
                        m_Output += errorText.Result;
                        m_Output += Environment.NewLine;
                    }
                }
                catch (Exception e)
                {
                    m_Output = e.Message;
                    // Only exceptions set the error flag. A nonzero exit code from the process is
                    // not checked.
                    m_Errored = true;
                }
                finally
                {
                    // The readers and the process are closed even when reading or waiting throws.
                    if (output != null)
                    {
                        output.Close();
                    }
                    if (errors != null)
                    {
                        errors.Close();
                    }
                    if (proc != null)
                    {
                        proc.Dispose();
                    }
                }
            }
            else
            {
                m_Output = "No program";
            }
        }

        /// <summary>
        /// Run the process and ignore it - handled by the shell that started the running app.
        /// </summary>
        /// <param name="parameters">The string of command line switches</param>
        public void ShellExec(string parameters)
        {
            m_Output = string.Empty;
            m_Errored = false;

            if (m_ExeName != string.Empty)
            {
                try
                {
                    ProcessStartInfo startinfo = new ProcessStartInfo(m_ExeName, parameters);
                    startinfo.ErrorDialog = false;
                    // UseShellExecute must be true so the shell can open documents or
                    // associations, and that needs no redirection. The call does not wait, and
                    // Output stays empty on success.
                    startinfo.UseShellExecute = true;
                    startinfo.RedirectStandardError = false;
                    startinfo.RedirectStandardInput = false;
                    startinfo.RedirectStandardOutput = false;
                    startinfo.CreateNoWindow = false;
                    using (Process proc = new Process())
                    {
                        proc.StartInfo = startinfo;
                        proc.Start();
                    }
                }
                catch (Exception e)
                {
                    m_Output = e.Message;
                    m_Errored = true;
                }
            }
            else
            {
                m_Output = "No program";
            }
        }

    }
}
