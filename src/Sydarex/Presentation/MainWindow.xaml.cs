/*
 * Implements IMainView and IView for the WPF main window through explicit interface members. Each
 * member forwards to the Window's own Close, Show, CommandBindings or DataContext. Code holding
 * only the interfaces can therefore drive the window without referencing Window. The constructor
 * loads the XAML-defined content through InitializeComponent.
 */
namespace Sydarex.Presentation
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Sydarex.Common;
    using Sydarex.Views;

    public partial class MainWindow : Window, IMainView, IView
    {
        #region IMainView Members

        void IMainView.Close()
        {
            Close();
        }

        void IMainView.Show()
        {
            Show();
        }

        #endregion

        #region IView Members

        /// <summary>
        /// Returns the window's own collection, so bindings added through the interface take effect
        /// on this window.
        /// </summary>
        CommandBindingCollection IView.CommandBindings
        {
            get
            {
                return CommandBindings;
            }
        }

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion

        private void OnColumnHeaderClick(Object sender, RoutedEventArgs e)
        {
        }

        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
