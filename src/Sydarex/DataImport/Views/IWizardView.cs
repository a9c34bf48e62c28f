/*
 * Extends IView with modal dialog operations: showing over an owner, closing, a nullable dialog
 * result and an Unloaded event.
 */
namespace Sydarex.DataImport.Views
{
	using System;
	using System.Windows;

	using Sydarex.Common;

	internal interface IWizardView : IView
	{
		Nullable<Boolean> DialogResult { get; set; }

		event RoutedEventHandler Unloaded;

		void Close();

		Nullable<Boolean> ShowDialog(Object owner);
	}
}
