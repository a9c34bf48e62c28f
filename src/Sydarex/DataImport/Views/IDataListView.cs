/*
 * Extends IView with the list's currently selected item and an Unloaded routed event.
 */
namespace Sydarex.DataImport.Views
{
    using System;
    using System.Windows;

    using Sydarex.Common;

    internal interface IDataListView : IView
	{
        Object SelectedItem { get; }

		event RoutedEventHandler Unloaded;
    }
}
