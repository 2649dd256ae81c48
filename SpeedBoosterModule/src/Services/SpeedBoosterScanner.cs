/*
 * The system cleanup scan, the first of the scan chain. On StartScanEvent it finds the temp files and checks the
 * system drive, as SystemOptimizerSettings allow, puts what it found into IScannerService.SpeedBoosterScanResults
 * and publishes ScanCompletedEvent("SpeedBoosterModule") with the payload it was started with, which starts the
 * toolbar scan. It uses no WPF types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using ObriNo.Business.Models;
using ObriNo.Business.Models.Settings;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;

namespace SpeedBoosterModule.Services
{
    [Export]
    public class SpeedBoosterScanner
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IScannerService scannerService;
        private readonly ITempFilesCleanerService tempFilesCleanerService;
        private readonly IDiskDiagnosticsService diskDiagnosticsService;
        private readonly ILogger logger;
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        [ImportingConstructor]
        public SpeedBoosterScanner(IEventAggregator eventAggregator, IScannerService scannerService,
            ITempFilesCleanerService tempFilesCleanerService, IDiskDiagnosticsService diskDiagnosticsService,
            ILoggingService loggingService)
        {
            this.eventAggregator = eventAggregator;
            this.scannerService = scannerService;
            this.tempFilesCleanerService = tempFilesCleanerService;
            this.diskDiagnosticsService = diskDiagnosticsService;
            this.logger = loggingService.CreateLogger<SpeedBoosterScanner>();

            eventAggregator.GetEvent<StartScanEvent>().Subscribe(StartScan);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(obj => cancellationTokenSource = new CancellationTokenSource());
            eventAggregator.GetEvent<CancelAllScansEvent>().Subscribe(obj => cancellationTokenSource.Cancel());
        }

        /// <summary>
        /// The issues among the results: every temp file, and the system drive when its check found errors.
        /// </summary>
        public static int CountIssues(IEnumerable<IScanResult> results)
        {
            return results.Count(r => r is TempFileScanResult || (r as DiskDiagnosticResult)?.DiskStatus == DiskStatus.Error);
        }

        private async void StartScan(bool obj)
        {
            var settings = (SystemOptimizerSettings)scannerService.SystemOptimizerSettings;
            var token = cancellationTokenSource.Token;
            eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails
            {
                Name = nameof(SpeedBoosterModule),
                TimeStamp = DateTime.Now,
                ScanStatus = settings.IsEnabled ? ScanStatus.Running : ScanStatus.Disabled
            });

            if (settings.IsEnabled)
            {
                try
                {
                    if (settings.TempFileScanEnabled)
                    {
                        var found = await tempFilesCleanerService.FindTempFiles(null, token, true);
                        scannerService.TempFilesSearchResult = found;
                        scannerService.SpeedBoosterScanResults.AddRange(found.Files.Select(f => new TempFileScanResult
                        {
                            Path = f.Key,
                            FileName = Path.GetFileName(f.Key),
                            FileSize = f.Value,
                            IsSelected = true
                        }));
                    }

                    PublishProgress(50);
                    if (settings.FileSystemScanEnabled)
                    {
                        var drive = Environment.GetEnvironmentVariable("SYSTEMDRIVE");
                        scannerService.SpeedBoosterScanResults.Add(await diskDiagnosticsService.ScanDisk(drive, false, token));
                    }
                }
                catch (Exception e)
                {
                    logger.Error("System cleanup scan failed.", e);
                }

                scannerService.TotalIssuesFound += CountIssues(scannerService.SpeedBoosterScanResults);
            }

            PublishProgress(100);
            eventAggregator.GetEvent<ScanCompletedEvent>().Publish(new KeyValuePair<string, bool>(nameof(SpeedBoosterModule), obj));
        }

        private void PublishProgress(int percent)
        {
            eventAggregator.GetEvent<ScanProgressChangedEvent>().Publish(new Dictionary<string, int> { { nameof(SpeedBoosterModule), percent } });
        }
    }
}
