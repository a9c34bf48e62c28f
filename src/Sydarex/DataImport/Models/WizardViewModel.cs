/*
 * Drives a three-page import wizard: directory tree, then data file list, then options. It moves
 * between pages by swapping Content to the matching page view. Routed commands bound on the window
 * check which page is showing, and its selection, to enable Next, Previous and Finish. Moving past
 * the tree hands the selected directory to the data list model before its page is shown. The two
 * child view models are disposed when the window unloads or the dispatcher shuts down.
 */
namespace Sydarex.DataImport.Models
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Threading;
	using Sydarex.Common;
	using Sydarex.DataImport.Presentation;
	using Sydarex.DataImport.Views;

	internal class WizardViewModel : ViewModelBase<IWizardView>
	{
		private ICommand finish_command;
		private ICommand next_page_command;
		private ICommand previous_page_command;
		private object content;

		public object Content
		{
			get { return content; }
			set
			{
				// Change notification is raised only when a different object is assigned.
				if (content != value)
				{
					content = value;
					OnPropertyChanged("Content");
				}
			}
		}
		public ICommand FinishCommand
		{
			get { return finish_command; }
			set
			{
				if (finish_command != value)
				{
					finish_command = value;
					OnPropertyChanged("FinishCommand");
				}
			}
		}
		public ICommand NextPageCommand
		{
			get { return next_page_command; }
			set
			{
				if (next_page_command != value)
				{
					next_page_command = value;
					OnPropertyChanged("NextPageCommand");
				}
			}
		}
		public OptionsViewModel Options { get; private set; }
		public ICommand PreviousPageCommand
		{
			get { return previous_page_command; }
			set
			{
				if (previous_page_command != value)
				{
					previous_page_command = value;
					OnPropertyChanged("PreviousPageCommand");
				}
			}
		}
		public IEnumerable<DataListItemModel> SelectedDataFiles
		{
			// Filters the list's current items on each enumeration, so the result follows later
			// selection changes.
			get { return data_list_model.DataFiles.Where(x => x.IsSelected); }
		}

		private readonly DirectoryTreeViewModel directory_tree_model;
		private readonly DataListViewModel data_list_model;

		public WizardViewModel(IWizardView view) : base(view)
		{
			directory_tree_model = new DirectoryTreeViewModel(new DirectoryTreePage());
			data_list_model = new DataListViewModel(new DataListPage());
			Options = new OptionsViewModel(new OptionsPage());
			// The wizard starts on the directory tree page.
			Content = directory_tree_model.View;

			finish_command = new RoutedUICommand();
			next_page_command = new RoutedUICommand();
			previous_page_command = new RoutedUICommand();
			// Each CanExecute handler marks the event handled, so the window's bindings decide the
			// command state.
			view.CommandBindings.Add(new CommandBinding(finish_command, FinishCommandExecuted, FinishCommandCanExecute));
			view.CommandBindings.Add(new CommandBinding(next_page_command, NextPageCommandExecuted, NextPageCommandCanExecute));
			view.CommandBindings.Add(new CommandBinding(previous_page_command, PreviousPageCommandExecuted, PreviousPageCommandCanExecute));
			// DataListPage raises NavigationCommands.NextPage on a double-click.
			view.CommandBindings.Add(new CommandBinding(NavigationCommands.NextPage, NextPageCommandExecuted, NextPageCommandCanExecute));

			// Disposal runs on dispatcher shutdown or on unload. The unload path also removes the
			// shutdown handler so the dispatcher stops holding this instance.
			EventHandler shutdown = (s, e) => { Dispose(); };
			Dispatcher.CurrentDispatcher.ShutdownStarted += shutdown;
			View.Unloaded += (s, e) => { Dispatcher.CurrentDispatcher.ShutdownStarted -= shutdown; Dispose(); };
		}

		private void Dispose()
		{
			if (directory_tree_model != null)
				((IDisposable)directory_tree_model).Dispose();
			if (data_list_model != null)
				((IDisposable)data_list_model).Dispose();
		}

		private void FinishCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Finish is allowed from the data list once an item is selected, or at any time on the
			// options page.
			e.CanExecute =
				(Content == data_list_model.View && data_list_model.View.SelectedItem != null) ||
				(Content == Options.View);
			e.Handled = true;
		}

		private void FinishCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Options are saved before the window closes with a true dialog result.
			Options.Save();
			View.DialogResult = true;
			View.Close();
		}

		private void NextPageCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute =
				(Content == directory_tree_model.View && directory_tree_model.View.SelectedItem != null) ||
				(Content == data_list_model.View && data_list_model.View.SelectedItem != null);
			e.Handled = true;
		}

		private void NextPageCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Next from the tree only proceeds when the selection is a DirectoryTreeItemModel; any
			// other selection leaves the page unchanged.
			if (Content == directory_tree_model.View)
			{
				DirectoryTreeItemModel node = directory_tree_model.View.SelectedItem as DirectoryTreeItemModel;

				if (node != null)
				{
					data_list_model.DirectoryItem = node;
					Content = data_list_model.View;
				}
			}
			else if (Content == data_list_model.View)
			{
				Content = Options.View;
			}
		}

		private void PreviousPageCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Previous is available on every page except the first.
			e.CanExecute = (Content != directory_tree_model.View);
			e.Handled = true;
		}

		private void PreviousPageCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (Content == data_list_model.View)
			{
				Content = directory_tree_model.View;
			}
			else if (Content == Options.View)
			{
				Content = data_list_model.View;
			}
		}

		/// <summary>
		/// Shows the window modally and returns its dialog result.
		/// </summary>
		public Nullable<bool> ShowDialog(object owner)
		{
			return View.ShowDialog(owner);
		}
	}
}
