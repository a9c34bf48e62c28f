/*
 * Extends IView with the directory tree's currently selected item, typed as Object.
 */
namespace Sydarex.DataImport.Views
{
	using System;

    using Sydarex.Common;

    internal interface IDirectoryTreeView : IView
	{
		Object SelectedItem { get; }
	}
}
