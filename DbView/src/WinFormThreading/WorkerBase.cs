/*
 * Runs a stepped job on a background thread and reports to a WinForms control by queueing a
 * delegate on the control's UI thread, passing the shared ThreadProcessState. LocalRunProcess
 * loops TotalSteps times, calling the overridable DoWorkStep at each step. It stops early once the
 * state is cancelled or errored, then marks the state done unless it was aborted. The control,
 * delegate and state must be set, through the three-argument constructor or the object overload of
 * RunProcess, before the loop runs.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace WinFormThreading
{
   
    public class WorkerBase
    {
        ContainerControl m_sender;
        Delegate m_senderDelegate;
        ThreadProcessState m_processState;

        public WorkerBase()
        {
        }

        public WorkerBase(ContainerControl sender, Delegate senderDelegate, ThreadProcessState state)
        {
            m_sender = sender;
            m_senderDelegate = senderDelegate;
            m_processState = state;
        }

        /// <summary>
        /// Uses the parameterless RunProcess, so the state is first reset with onStartWork. The
        /// thread is a background thread and will not keep the process alive when the application
        /// exits.
        /// </summary>
        public void KickOffThread()
        {
            // Start worker thread
            ThreadStart job = new ThreadStart(RunProcess);
            Thread thread = new Thread(job);
            thread.IsBackground = true;
            thread.Start();
        }
        public void RunProcess(object obj)
        {
            // https://stackoverflow.com/questions/17760142/why-foreground-thread-turns-into-a-background-thread-on-me
            System.Threading.Thread.CurrentThread.IsBackground = true;
            // just for clarity: these arguments do not belong to the class
            object[] parameters = ((object[])obj);
            // Expects an object array holding a Form, a Delegate and a ThreadProcessState, in that
            // order. Unlike the parameterless overload, it does not call onStartWork.
            m_sender = (Form)parameters[0];
            m_senderDelegate = (Delegate)parameters[1];
            m_processState = ((ThreadProcessState)parameters[2]);
            LocalRunProcess();
        }

        public void RunProcess()
        {
            // https://stackoverflow.com/questions/17760142/why-foreground-thread-turns-into-a-background-thread-on-me
            System.Threading.Thread.CurrentThread.IsBackground = true;
            m_processState.onStartWork();
            LocalRunProcess();
        }

        virtual protected void LocalRunProcess()
        {
            m_processState.start();

            // With TotalSteps of 3, steps 0, 1 and 2 run. Progress callbacks follow steps 0 and 1
            // only, and the final callback after the loop makes three in all.
            for (int step = 0; step < m_processState.TotalSteps && !m_processState.IsAborted; step++)
            {
                m_processState.CurrentStep = step;

                DoWorkStep( m_processState );

                // There is no progress callback after the last step, or once a step has changed
                // the state, because the final callback below reports it.
                if ((step < m_processState.TotalSteps - 1) && (m_processState.State == ThreadProcessState.ThreadState.working))
                {
                    Callback();
                }
            }

            // Keeps a cancelled or errored state rather than overwriting it with done. The lock
            // stops a cancel from the UI thread landing between the check and finish.
            lock (m_processState)
            {
                if (!m_processState.IsAborted)
                {
                    m_processState.finish();
                }
            }

            // kick off the finsh event
            Callback();
        }

        virtual protected void DoWorkStep(ThreadProcessState processState)
        {
            // The default step only waits 200 ms. Overrides do the real work and may call cancel
            // or setError on processState to end the loop.
            System.Threading.Thread.Sleep(200);
        }

        protected void Callback()
        {
            // BeginInvoke returns without waiting, so the UI handler may read the state after the
            // worker has moved on.
            m_sender.BeginInvoke(m_senderDelegate, new object[] { m_processState });
        }
    }
}
