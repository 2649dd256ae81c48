/*
 * Code-behind for the startup toolbar. It minimizes the host window, restores and activates it
 * whenever ShowWindowEvent is published, and on close asks for confirmation through the
 * "RootDialog" host. The application shuts down only if that dialog returns true.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Optimizer.Infrastructure.Contracts;
using Prism.Events;
using Optimizer.Infrastructure;
using System;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using MaterialDesignThemes.Wpf;
using StartupModule.ViewModels;

namespace StartupModule.Views
{
    /// <summary>
    /// Interaction logic for StartupToolbarView.xaml
    /// </summary>
    [Export(typeof(IStartupToolbarView))]
    public partial class StartupToolbarView : UserControl, IStartupToolbarView
    {

        #region Contructors

        [ImportingConstructor]
        public StartupToolbarView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            eventAggregator.GetEvent<ShowWindowEvent>().Subscribe(this.ShowWindow);
        }
        #endregion

        #region Properties

        public IViewModel ViewModel
        {
            // The getter casts DataContext to StartupToolbarViewModel, so it throws if the
            // DataContext is set to any other IViewModel type.
            get { return (StartupToolbarViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion

        #region Methods
        private void ShowWindow()
        {
            // GetWindow returns null while the control is not hosted in a window; in that case
            // nothing is restored.
            var parentWindow = Window.GetWindow(this);
            if (parentWindow == null)
                return;

            // Setting Normal first brings a minimized window back before Activate gives it focus.
            parentWindow.WindowState = WindowState.Normal;
            parentWindow.Activate();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null)

                window.WindowState = WindowState.Minimized;
        }

        private async void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The close dialog must return a bool, because this cast requires one; only true shuts
            // the application down.
            var result = (bool)await DialogHost.Show(
                ServiceLocator.Current.GetInstance<ICloseDialogViewModel>().View,
                "RootDialog");

            if (result)
            {
                Application.Current.Shutdown();
            }
        }

        #endregion
    }
}
