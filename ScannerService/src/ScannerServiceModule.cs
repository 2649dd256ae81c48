/*
 * Registers the scanner service assembly as a Prism module through MEF. Loading it only writes a
 * trace line, because the service itself is exported separately.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Prism.Events;
using Prism.Mef.Modularity;
using Prism.Modularity;

namespace ScannerService
{
    [ModuleExport(typeof(ScannerServiceModule))]
    public class ScannerServiceModule : IModule, INotifyPropertyChanged
    {
        #region constructor

        [ImportingConstructor]
        public ScannerServiceModule()
        {
        }

        #endregion

        /// <summary>
        /// Prism calls this once when the module loads. Nothing is registered here, and this class
        /// never raises PropertyChanged.
        /// </summary>
        public void Initialize()
        {
            Trace.WriteLine("Scanner Service Loaded.");
        }

        #region NotifyPropertyChanged

        #region impl

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public virtual void OnPropertyChanged(string propertyName) 
        { 
            PropertyChangedEventHandler handler = PropertyChanged;
            
            if (handler != null) 
            { 
                handler(this, new PropertyChangedEventArgs(propertyName));
            } 
        } 
        #endregion
    }
}
