/*
 * Page holding a tree view whose selected item the wizard reads to enable Next and to choose a
 * directory.
 */
#pragma warning disable 1591

namespace Sydarex.DataImport.Presentation
{
	using System.Windows.Controls;
	using Sydarex.DataImport.Models;
	using Sydarex.DataImport.Views;

	public partial class DirectoryTreePage : Page, IDirectoryTreeView
	{
		public object SelectedItem
		{
			get { return TreeView.SelectedItem; }
		}

		public DirectoryTreePage()
		{
			InitializeComponent();
		}
	}
}
