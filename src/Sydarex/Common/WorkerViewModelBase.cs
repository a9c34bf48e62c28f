/*
 * Base view model that runs one BackgroundWorker with progress and cancellation enabled, handing
 * its events to overridable OnWorkerDoWork, OnWorkerProgress and OnWorkerCompleted hooks. IsBusy
 * change notices are raised when work starts and after it completes. RunWorker either starts at
 * once or cancels the current run and queues a restart that runs after completion.
 */
using System;
using System.ComponentModel;

namespace Sydarex.Common
{
	internal class WorkerViewModelBase<T> : ViewModelBase<T>
		where T : IView
	{
		private BackgroundWorker worker;
		private Action action;

		public bool IsBusy
		{
			get
			{
				return worker == null ? false : worker.IsBusy;
			}
		}

		public WorkerViewModelBase(T view)
			: base(view)
		{
			worker = new BackgroundWorker();

			worker.DoWork += (s, e) =>
			{
				this.WriteTraceLine("worker started");
				OnPropertyChanged("IsBusy");
				OnWorkerDoWork(s as BackgroundWorker, e);
			};

			worker.ProgressChanged += (s, e) =>
			{
				OnWorkerProgress(s as BackgroundWorker, e);
			};

			worker.RunWorkerCompleted += (s, e) =>
			{
				OnPropertyChanged("IsBusy");
				OnWorkerCompleted(s as BackgroundWorker, e);
				this.WriteTraceLine(e.Cancelled ? "worker cancelled" : "worker completed");
				// A restart queued by RunWorker runs here, only after the cancelled run has
				// finished.
				if (action != null)
				{
					action();
				}
			};

			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
		}

		protected void CancelWorker()
		{
			if (worker != null)
			{
				worker.CancelAsync();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (worker != null)
				{
					worker.Dispose();
					worker = null;
				}
			}

			base.Dispose(disposing);
		}

		protected virtual void OnWorkerCompleted(BackgroundWorker w, RunWorkerCompletedEventArgs e)
		{
		}

		protected virtual void OnWorkerDoWork(BackgroundWorker w, DoWorkEventArgs e)
		{
		}

		protected virtual void OnWorkerProgress(BackgroundWorker w, ProgressChangedEventArgs e)
		{
		}

		/// <summary>
		/// f runs right before each start; while busy, f and the start are deferred until the
		/// current run is cancelled and completes, and a newer call replaces the queued restart.
		/// </summary>
		protected void RunWorker(Object v, Action f)
		{
			if (worker != null)
			{
				if (worker.IsBusy)
				{
					action = () =>
					{
						f();
						// Cleared so later completions don't restart the worker again.
						action = null;
						worker.RunWorkerAsync(v);
					};

					CancelWorker();
				}
				else
				{
					f();
					worker.RunWorkerAsync(v);
				}
			}
		}
	}
}
