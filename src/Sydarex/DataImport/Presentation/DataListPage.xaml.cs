/*
 * Code-behind for the data list page. A click on a grid column header sorts the list's default
 * collection view by that column's GridViewSort property, toggles the direction on repeated clicks
 * and moves the arrow header template to the clicked column. sorted_header and sort_direction
 * carry that state between clicks. A double-click on the list runs NextPage, and SelectedItem
 * exposes the current selection.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Sydarex.Common;
using Sydarex.DataImport.Models;
using Sydarex.DataImport.Views;

namespace Sydarex.DataImport.Presentation
{
	public partial class DataListPage : Page, IDataListView
	{
		private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
		{
			var header = e.OriginalSource as GridViewColumnHeader;
			var listview = sender as ListView;
			// Only a ListCollectionView is sorted, because CustomSort is set on it below; with any
			// other view the click does nothing.
			var collview = (listview != null) ? CollectionViewSource.GetDefaultView(listview.ItemsSource) as ListCollectionView : null;

			if (collview != null &&
			    header != null &&
			    header.Role != GridViewColumnHeaderRole.Padding)
			{
				var propName = GridViewSort.GetPropertyName(header.Column);
				if (!string.IsNullOrEmpty(propName))
				{
					// Descending happens only on a repeat click of the same header while it is
					// ascending, and any new header starts ascending. Clicking Name three times
					// gives ascending, then descending, then ascending.
					var dir = header != sorted_header || sort_direction != ListSortDirection.Ascending
						? ListSortDirection.Ascending
						: ListSortDirection.Descending;

					switch (propName)
					{
						// These three string columns sort with a comparer, and the descending
						// comparer negates string.Compare; items must be DataListItemModel.
						case "FilePath":
							// Таким образом можно переопределить сортировку по значениям строковых полей, свойств
							collview.CustomSort = dir == ListSortDirection.Ascending
								? new LambdaComparer<DataListItemModel>((x, y) => string.Compare(x.FilePath, y.FilePath))
								: new LambdaComparer<DataListItemModel>((x, y) => -1*string.Compare(x.FilePath, y.FilePath));
							break;

						case "Name":
							collview.CustomSort = dir == ListSortDirection.Ascending
								? new LambdaComparer<DataListItemModel>((x, y) => string.Compare(x.Name, y.Name))
								: new LambdaComparer<DataListItemModel>((x, y) => -1*string.Compare(x.Name, y.Name));
							break;

						case "Symbol":
							collview.CustomSort = dir == ListSortDirection.Ascending
								? new LambdaComparer<DataListItemModel>((x, y) => string.Compare(x.Symbol, y.Symbol))
								: new LambdaComparer<DataListItemModel>((x, y) => -1*string.Compare(x.Symbol, y.Symbol));
							break;

						default:
							// Cleared first so that the clicked column is the only sort key.
							collview.SortDescriptions.Clear();
							collview.SortDescriptions.Add(new SortDescription(propName, dir));
							break;
					}

					collview.Refresh();

					if (dir == ListSortDirection.Ascending)
						header.Column.HeaderTemplate = TryFindResource("GridViewColumnHeaderSortAsc") as DataTemplate;
					else
						header.Column.HeaderTemplate = TryFindResource("GridViewColumnHeaderSortDesc") as DataTemplate;

					// The previous header loses its arrow only when a different column was
					// clicked.
					if (sorted_header != null && sorted_header != header)
						sorted_header.Column.HeaderTemplate = null;

					sort_direction = dir;
					sorted_header = header;
				}
			}
		}

		private GridViewColumnHeader sorted_header;
		private ListSortDirection sort_direction;

		#region IDataListView members

		public object SelectedItem { get { return ListView.SelectedItem; } }
		#endregion

		public DataListPage()
		{
			InitializeComponent();
			ListView.MouseDoubleClick += (s, e) => NavigationCommands.NextPage.Execute(null, this);
		}
	}
}
