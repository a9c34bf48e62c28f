/*
 * Scans a directory tree on the background worker for Computrac and CSI data indexes and lists
 * every data file found. Setting DirectoryItem clears the list and starts a scan of its Directory.
 * The scan walks directories depth first, reporting each directory and each data file as progress.
 * OnWorkerProgress turns these reports into list entries and CurrentPath updates. Unloading the
 * view cancels the scan.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

using Sydarex.Common;
using Sydarex.DataImport.Models.Computrac;
using Sydarex.DataImport.Views;
using Sydarex.DataImport.Models.CSI;

namespace Sydarex.DataImport.Models
{
	internal class DataListViewModel : WorkerViewModelBase<IDataListView>
	{
		private readonly ObservableCollection<DataListItemModel> data_files = new ObservableCollection<DataListItemModel>();
		/// <summary>
		/// Set after each run, so a cancelled scan can be restarted by assigning the same directory
		/// again.
		/// </summary>
		private bool cancelled;
		private String current_path;
		private DirectoryTreeItemModel directory_item;

		public String CurrentPath
		{
			get
			{
				return current_path;
			}
			private set
			{
				if (current_path != value)
				{
					current_path = value;
					OnPropertyChanged("CurrentPath");
				}
			}
		}

		public ObservableCollection<DataListItemModel> DataFiles
		{
			get
			{
				return data_files;
			}
		}

		public DirectoryTreeItemModel DirectoryItem
		{
			get
			{
				return directory_item;
			}
			set
			{
				// Re-assigning the current item restarts the scan only if the last run was
				// cancelled.
				if (directory_item != value || cancelled)
				{
					directory_item = value;

					RunWorker(
						directory_item.Directory,
						() =>
						{
							data_files.Clear();
						}
					);
				}
			}
		}

		public DataListViewModel(IDataListView view)
			: base(view)
		{
			view.Unloaded += (s, e) =>
			{
				CancelWorker();
			};
		}

		/// <summary>
		/// Reads up to EntryCount records from the Computrac index in d and reports each
		/// non-directory record; a null record ends early.
		/// </summary>
		private void ReadComputrac(BackgroundWorker w, DoWorkEventArgs e, DirectoryInfo d)
		{
			String path = d.FullName;

			try
			{
				using (Computrac.IndexReader x = new Computrac.IndexReader(path))
				{
					for (Int32 i = 0; i < x.EntryCount; i++)
					{
						if (w.CancellationPending)
						{
							e.Cancel = true;
							break;
						}

						try
						{
							MASTER_DATA_REC r = x.ReadRecord();
							if (r == null)
							{
								break;
							}

							if (!r.IsDirectory)
							{
								w.ReportProgress(0, new Computrac.DataFileModel(r, path));
								Thread.Sleep(1);
							}
						}
						catch (FormatException)
						{
						}
					}
				}
			}
			catch (DirectoryNotFoundException)
			{
			}
			catch (FileNotFoundException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		/// <summary>
		/// Reads CSI master records until null or an EOF record, reporting each non-deleted record
		/// with its position.
		/// </summary>
		private void ReadCSI(BackgroundWorker w, DoWorkEventArgs e, DirectoryInfo d)
		{
			String path = d.FullName;

			try
			{
				using (CSI.IndexReader x = new CSI.IndexReader(path))
				{
					Int32 i = 0;
					while (true)
					{
						if (w.CancellationPending)
						{
							e.Cancel = true;
							break;
						}

						try
						{
							MASTER_REC r = x.ReadRecord();
							if (r == null || r.EOF)
							{
								break;
							}

							// Counts deleted records too, so the third record read gets 3 even if
							// the second was deleted.
							i++;
							if (!r.Deleted)
							{
								w.ReportProgress(0, new CSI.DataFileModel(r, path, i));
								Thread.Sleep(1);
							}
						}
						catch (FormatException)
						{
						}
					}
				}
			}
			catch (DirectoryNotFoundException)
			{
			}
			catch (FileNotFoundException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		/// <summary>
		/// Pre-order walk: reports the directory, reads both index kinds, then recurses into
		/// subdirectories without the System attribute, checking for cancellation before each.
		/// </summary>
		private void TraverseDirectory(BackgroundWorker w, DoWorkEventArgs e, DirectoryInfo d)
		{
			if (w.CancellationPending)
			{
				e.Cancel = true;
				return;
			}

			if (d != null)
			{
				w.ReportProgress(0, d);
				Thread.Sleep(1);

				ReadComputrac(w, e, d);
				ReadCSI(w, e, d);

				try
				{
					// Enumeration is lazy, so errors while listing surface inside the foreach and
					// are caught below.
					var subdirectories = from x in d.EnumerateDirectories() where (x.Attributes & FileAttributes.System) == 0 select x;

					foreach (var subdirectory in subdirectories)
					{
						if (w.CancellationPending)
						{
							e.Cancel = true;
							break;
						}

						TraverseDirectory(w, e, subdirectory);
					}
				}

				catch (IOException)
				{
				}

				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		#region WorkerViewModelBase

		protected override void OnWorkerCompleted(BackgroundWorker w, RunWorkerCompletedEventArgs e)
		{
			cancelled = e.Cancelled;
		}

		protected override void OnWorkerDoWork(BackgroundWorker w, DoWorkEventArgs e)
		{
			// Argument is the DirectoryInfo passed to RunWorker; null ends the scan at once.
			TraverseDirectory(w, e, e.Argument as DirectoryInfo);
		}

		/// <summary>
		/// Progress reports are the only way the traversal updates DataFiles and CurrentPath.
		/// </summary>
		protected override void OnWorkerProgress(BackgroundWorker w, ProgressChangedEventArgs e)
		{
			if (e.UserState is Computrac.DataFileModel)
			{
				data_files.Add(new DataListItemModel(e.UserState as Computrac.DataFileModel));
			}
			else if (e.UserState is CSI.DataFileModel)
			{
				data_files.Add(new DataListItemModel(e.UserState as CSI.DataFileModel));
			}
			else if (e.UserState is DirectoryInfo)
			{
				DirectoryInfo directory = e.UserState as DirectoryInfo;
				if (directory != null)
				{
					CurrentPath = directory.FullName;
				}
			}
		}

		#endregion
	}
}
