/*
 * Runs a job of numbered steps on a background thread and reports progress to a Windows Forms
 * container on its UI thread. The worker and the form share one state object, which holds the step
 * count, the current step, the status, user data and any error. The worker marks the state working
 * and calls a per-step hook for each step. Between steps and once at the end, it posts the state
 * to the container's delegate with BeginInvoke. Calling Cancel or SetError on the shared state
 * stops the loop before the next step.
 */
#region Using directives

using System;
using System.Threading;
using System.Windows.Forms;

#endregion

namespace WinFormThreading {

	public class ThreadProcessState {
		public enum ThreadState {ready, working, done, cancelled, errored};

		private ThreadState threadState;
		/// <summary>
		/// By default the job has a single step.
		/// </summary>
		private int totalSteps = 1;
		private int currentStep;
		private object userData;
		private Exception exception;

		public ThreadProcessState() {
		}

		#region Properties
		public int TotalSteps{
			get {return totalSteps;}
			set {totalSteps = value;}
		}

		public int CurrentStep{
			get {return currentStep;}
			set {currentStep = value;}
		}

		public ThreadState State {
			get {return threadState;}
		}

		public bool IsDone {
			get{return threadState == ThreadState.done;}
		}
		public bool IsCancelled {
			get{return threadState == ThreadState.cancelled;}
		}
		public bool IsErrored {
			get{return threadState == ThreadState.errored;}
		}

		public bool IsAborted {
			get{return threadState == ThreadState.cancelled || threadState == ThreadState.errored;}
		}

		public bool IsWorking {
			get{return threadState == ThreadState.working;}
		}
		public object UserData {
			get {return userData;}
			set {userData = value;}
		}

		public Exception Exception {
			get {return exception;}
			set {exception = value;}
		}


		#endregion
		public void OnStartWork() {
			currentStep = 0;
			threadState = ThreadState.ready;
		}
		public void Cancel() {
			threadState = ThreadState.cancelled;
		}
		public void Start() {
			// A Cancel that came before the work began is kept.
			if (threadState != ThreadState.cancelled)
				threadState = ThreadState.working;
		}
		public void Finish() {
			threadState = ThreadState.done;
		}
		/// <summary>
		/// The exception is always stored, but an earlier cancel keeps its status, so the job is
		/// reported as cancelled rather than errored.
		/// </summary>
		public void SetError(Exception ex) {

			exception = ex;
			if (threadState != ThreadState.cancelled)
				threadState = ThreadState.errored;

		}
	}


	public class WorkerBase	{
		private ContainerControl container;
		private Delegate containerDelegate;
		private ThreadProcessState processState;

		public WorkerBase() {
		}

		public WorkerBase(ContainerControl sender, Delegate senderDelegate, ThreadProcessState state) {
			container = sender;
			containerDelegate = senderDelegate;
			processState = state;
		}

		public ThreadProcessState ProcessState{get{return processState;}}

		/// <summary>
		/// Uses the fields given to the three-argument constructor. The thread is a background
		/// thread, so it does not keep the process alive.
		/// </summary>
		public void KickOffThread() {
			Thread thread = new Thread(new ThreadStart(RunProcess));
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Expects an array holding the form, the delegate and the state. If args[0] is not a Form,
		/// the container is null and no callbacks are sent. Unlike the overload with no parameters,
		/// this one does not call OnStartWork to reset the state.
		/// </summary>
		public void RunProcess(object obj) {
			Thread.CurrentThread.IsBackground = true;
			object[] args = (object[])obj;

			container = args[0] as Form;
			containerDelegate = args[1] as Delegate;
			processState = (ThreadProcessState)args[2];

			LocalRunProcess();
		}

		public void RunProcess() {
			Thread.CurrentThread.IsBackground = true;
			processState.OnStartWork();

			LocalRunProcess();
		}



		protected virtual void LocalRunProcess() {

			processState.Start();

			for (int i = 0; i < processState.TotalSteps && ! processState.IsAborted; i++) {
				processState.CurrentStep = i;
				DoWorkStep(processState);
				// With TotalSteps of 3, callbacks follow steps 0 and 1 in the working state. The
				// last step's report is the final Callback, sent after Finish with the state done.
				if (i < processState.TotalSteps-1 && processState.State == ThreadProcessState.ThreadState.working)
					Callback();
			}
			if (! processState.IsAborted){
				processState.Finish();
			}
			Callback();
		}

		/// <summary>
		/// The default step only sleeps for 200 ms. A subclass overrides it to do the real work and
		/// may call Cancel or SetError on the state.
		/// </summary>
		protected virtual void DoWorkStep(ThreadProcessState processState)
		{
			Thread.Sleep(200);
		}
		protected void Callback()
		{
			// A window closed while the work ran takes no callback.
			try {
				if (container != null && containerDelegate != null)
					container.BeginInvoke(containerDelegate, new object[] {processState});
			} catch (InvalidOperationException) {
			}
		}
	}
}
