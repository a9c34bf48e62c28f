/*
 * Startup builds the main window, hands it to a new MainViewModel as its view, then calls the view
 * model's Show; exit adds nothing.
 */
using System.Windows;

using Sydarex.Models;
using Sydarex.Presentation;

namespace Sydarex
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			MainWindow w = new MainWindow();
			MainViewModel vm = new MainViewModel(w);
			vm.Show();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
		}
	}
}
