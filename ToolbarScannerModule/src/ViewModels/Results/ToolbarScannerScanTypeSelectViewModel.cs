/*
 * A minimal view model for the scan type selection view: it only passes its view and the logging
 * and API services to ViewModelBase and adds no behaviour.
 */
namespace ToolbarScannerModule.ViewModels.Results {
	using System.ComponentModel.Composition;
	using Optimizer.Infrastructure;
	using Optimizer.Infrastructure.Contracts;
	using Optimizer.Infrastructure.Contracts.Services;

	public class ToolbarScannerScanTypeSelectViewModel : ViewModelBase, IToolbarScannerScanTypeSelectViewModel {

		public ToolbarScannerScanTypeSelectViewModel(IView view, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService) {
		}
	}
}
