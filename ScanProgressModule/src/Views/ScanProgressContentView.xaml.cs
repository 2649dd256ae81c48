/*
 * Content view for the scan progress screen, exported to MEF as IScanProgressContentView; its
 * ViewModel property is simply its DataContext.
 */
using System.ComponentModel.Composition;
using Optimizer.Infrastructure.Contracts;
using ScanProgressModule.ViewModels;

namespace ScanProgressModule.Views
{
    /// <summary>
    /// Interaction logic for ScanProgressContentView.xaml
    /// </summary>
    [Export(typeof(IScanProgressContentView))]
    public partial class ScanProgressContentView : IScanProgressContentView
    {
        [ImportingConstructor]
        public ScanProgressContentView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            // Reading casts, so the DataContext must hold a ScanProgressContentViewModel or null.
            get { return (ScanProgressContentViewModel)DataContext; }
            set { DataContext = value; }
        }

        // Navigation names the view by its ToString text, which must be the type name alone.
        public override string ToString() => GetType().FullName;
    }
}
