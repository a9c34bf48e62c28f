/*
 * Window hosting the wizard, which can be dragged by any left-button press and shown modally over
 * an owner window.
 */
namespace Sydarex.DataImport.Presentation
{
	using System;
	using System.Windows;
	using Sydarex.DataImport.Views;

	public partial class WizardWindow : Window, IWizardView
	{
		public WizardWindow()
		{
			InitializeComponent();
			MouseLeftButtonDown += (s, e) => { DragMove(); };
		}

		public Nullable<bool> ShowDialog(object owner)
		{
			// An owner that is not a Window leaves Owner null.
			Owner = owner as Window;
			return base.ShowDialog();
		}
	}
}
