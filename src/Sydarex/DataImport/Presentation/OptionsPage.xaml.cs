/*
 * View for the options page that only loads its XAML-defined content.
 */
using System.Windows.Controls;
using Sydarex.DataImport.Views;

namespace Sydarex.DataImport.Presentation
{
	public partial class OptionsPage : Page, IOptionsView
	{
		public OptionsPage()
		{
			InitializeComponent();
		}
	}
}
