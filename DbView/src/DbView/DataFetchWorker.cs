using System;
using System.Windows.Forms;
using System.Data;

using WinFormThreading;	// from workerbase..

namespace DbView
{
    /// <summary>
    /// Runs BuildTable off the UI thread. Model, Context and Command must be set before the worker
    /// starts.
    /// </summary>
    public class DataFetchWorker : WorkerBase
    {
        public DataFetchWorker(ContainerControl sender, Delegate senderDelegate, ThreadProcessState state)
            : base(sender, senderDelegate, state) { this.threadState = state; }

        Model model;    // we need this, to build the  table

        public Model Model
        {
            get { return model; }
            set { this.model = value; }
        }

        ViewContext viewContext;
        public ViewContext Context
        {
            get { return this.viewContext; }
            set { this.viewContext = value; }
        }

		DataTable datatable;
		public DataTable Results
		{
			get { return datatable; }
			set { this.datatable = value; }
		}

        Command command;
        public Command Command
        {
            get { return this.command; }
            set { this.command = value; }
        }

		/// <summary>
		/// Errors are recorded on processState rather than thrown, so Results keeps its previous
		/// value when a build fails.
		/// </summary>
		protected override void DoWorkStep(ThreadProcessState processState)
		{
            // Stored so that Cancel can reach the running state; the constructor stores the same
            // state, so a cancel that comes before this step still reaches it.
            this.threadState = processState;

			try
			{
                datatable = model.DataSource.BuildTable(command, viewContext);
			}
			catch (DbViewApplicationException e)
			{
				processState.setError(e);
			}
            catch (System.Exception e)
            {
                processState.setError(e);
            }
		}

        ThreadProcessState threadState;
        /// <summary>
        /// The lock keeps the worker from marking the state done between this check and cancel.
        /// </summary>
        public void Cancel()
        {
            lock (threadState)
            {
                if (threadState.IsWorking)
                {
                    threadState.cancel();
                }
            }
        }
    }
}
