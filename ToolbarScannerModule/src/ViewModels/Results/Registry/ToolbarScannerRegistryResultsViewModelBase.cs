/*
 * Supplies AllChecked and CheckAllCommand for registry result screens, each raising
 * PropertyChanged through ViewModelBase only when its value changes. Its CheckAll has no results
 * to act on and only writes a fixed line to the console.
 */
using Prism.Commands;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;

namespace ToolbarScannerModule.ViewModels.Results.Registry
{
    public class ToolbarScannerRegistryResultsViewModelBase : ViewModelBase, IToolbarScannerRegistryResultsViewModelBase
    {
        private bool allChecked;
        private DelegateCommand checkAllCommand;

        public bool AllChecked
        {
            get => this.allChecked;

            set
            {
                if (this.allChecked == value) return;
                this.allChecked = value;
                this.OnPropertyChanged("AllChecked");
            }
        }

        public DelegateCommand CheckAllCommand
        {
            get => this.checkAllCommand;

            set
            {
                if (Equals(this.checkAllCommand, value)) return;
                this.checkAllCommand = value;
                this.OnPropertyChanged("CheckAllCommand");
            }
        }

        /// <summary>
        /// Takes any IView, unlike the file-system base, which needs a file-system results view.
        /// </summary>
        public ToolbarScannerRegistryResultsViewModelBase(
            IView view, 
            ILoggingService loggingService, 
            IApiService apiService) 
            : base(view, loggingService, apiService)
        {
            // The field defaults to false, so this assignment raises one PropertyChanged while the
            // object is still being built.
            AllChecked = true;
            CheckAllCommand = new DelegateCommand(CheckAll);
        }

        #region Methods + Relay Commands

        private void CheckAll()
        {
            System.Console.WriteLine("Check All");
        }

        #endregion
    }
}
