using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SeltaTra.Infrastructure.Models.Api;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Talks to the API server: telemetry, updates, affiliate configuration and data updates.
    /// </summary>
    public interface IApiService
    {
        string ApplicationName { get; set; }

        void EnqueueTelementryEvent(EventType eventType, EventSubType eventSubType, string eventData,
            EventDataFlags eventDataFlags = EventDataFlags.None);

        void EnqueueTelementryEvent(DateTime utcTimeOfEvent, uint eventType, uint eventSubType, string eventData,
            EventDataFlags eventDataFlags = EventDataFlags.None);

        string SerializeObject<T>(T serializeMe);

        Task<bool> SendTelemetryEventsNowAsync(CancellationToken token);

        Task<bool> CheckForUpdatesAsync(AppManifest manifest, CancellationToken token);

        Task<Stream> GetSoftwareUpdatePackageAsync(AppManifest manifest, uint licensedFeatures, CancellationToken token);

        Task<AffiliateConfiguration> GetAffiliateConfigurationAsync(string affiliateId);

        Task<Stream> CheckForTrackingCookieDbUpdate(string sourceDbVersion, CancellationToken token);

        Task<Stream> CheckForDefinitionUpdatesAsync(string currentDefinitionBuild, CancellationToken token);
    }
}
