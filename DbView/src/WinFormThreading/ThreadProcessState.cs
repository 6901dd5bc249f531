/*
 * Holds the status, step counter, user data and any exception of a background job. It is shared
 * between the worker thread that advances it and the UI code that reads it in callbacks. The state
 * starts as ready, start moves it to working, and finish, cancel or setError end it. IsAborted
 * covers both cancelled and errored, and it is what stops the worker's step loop.
 */
#region Using directives

using System;

#endregion



namespace WinFormThreading
{
    public class ThreadProcessState
	{
        public enum ThreadState { ready, working, done, cancelled, errored }

        private ThreadState m_state;

        private int m_currentStep;
        /// <summary>
        /// Defaults to one, so a worker runs a single step unless told otherwise.
        /// </summary>
        private int m_totalSteps = 1;

        private object m_userData;
        private Exception m_Exception;

        public ThreadProcessState()
        {

        }

        public int TotalSteps { 
            get { return m_totalSteps; }
            set { m_totalSteps = value; }
        }

        public int CurrentStep
        {
            get { return m_currentStep; }
            set { m_currentStep = value; }
        }

        public ThreadState State
        {
            get { return m_state; }
        }

        public bool IsDone { get { return m_state == ThreadState.done; } }
        public bool IsCancelled { get { return m_state == ThreadState.cancelled; } }
        public bool IsErrored { get { return m_state == ThreadState.errored; } }
        public bool IsAborted { get { return m_state == ThreadState.cancelled || m_state == ThreadState.errored; } }
        public bool IsWorking { get { return m_state == ThreadState.working; } }

        public object UserData
        {
            get { return m_userData; }
            set { m_userData = value; }
        }

        public Exception Exception
        {
            get { return m_Exception; }
            set { m_Exception = value; }
        }

        /// <summary>
        /// Resets the step and returns the state to ready before a run; it does not clear the
        /// exception or user data.
        /// </summary>
        public void onStartWork()
        {
            m_currentStep = 0;
            m_state = ThreadState.ready;
        }
        public void cancel()
        {
            m_state = ThreadState.cancelled;
        }
        public void start()
        {
            m_state = ThreadState.working;
        }
        public void finish()
        {
            m_state = ThreadState.done;
        }
        /// <summary>
        /// Records the exception even after a cancel, but keeps the cancelled state so a cancel is
        /// not reported as an error.
        /// </summary>
        public void setError(Exception ex)
        {
            m_Exception = ex;

            if (m_state != ThreadState.cancelled)
            {
                m_state = ThreadState.errored;
            }
        }

	}
}
