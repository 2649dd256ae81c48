/*
 * Wraps one process-wide HttpClient for JSON calls to the API server and holds telemetry events in
 * an in-memory concurrent queue until they are uploaded. Events enter through the
 * EnqueueTelementryEvent overloads, which stamp them with the static machine and session ids.
 * SendTelemetryEventsNowAsync drains the queue, posts the batch through DoUploadEvents and puts
 * the batch back if the post fails. Dispose writes events still queued to a per-user file as BSON,
 * protected with DPAPI for the current user and then deflated; the constructor reverses those
 * steps to reload them and then deletes the file. The client, its base address, default headers,
 * machine id and session id are static, so all instances share them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using SeltaTra.Infrastructure.Models.Api;

namespace ApiService
{
    /// <summary>
    /// This class is responsible for interacting with the API server.
    /// </summary>
    [Export(typeof(IApiService))]
    public class ApiService
        : IApiService, IDisposable
    {
        /// <summary>
        /// Created once in the static constructor and shared by all instances, so a base address or
        /// default header set through any instance affects every request.
        /// </summary>
        private static HttpClient HttpClient { get; set; }
        /// <summary>
        /// Set by each instance constructor from the environment service; the two field-based
        /// enqueue overloads copy it into every event they build.
        /// </summary>
        private static string MachineId { get; set; }
        /// <summary>
        /// Random per-process value, assigned once by the static constructor, that tags the events
        /// built in this run.
        /// </summary>
        private static long SessionId { get; set; }

        private readonly ILogger logger;
        private readonly IOperatingEnvironmentService environmentService;
        /// <summary>
        /// GetLogPath expands the environment variable and replaces the {vendor} and {application}
        /// placeholders before use.
        /// </summary>
        private const string LogPath = @"%localappdata%\{vendor}\{application}\cache\eventlog.bin";

        /// <summary>
        /// Holds events until they are uploaded or saved; being concurrent, it lets callers enqueue
        /// while SendTelemetryEventsNowAsync drains it on a pool thread.
        /// </summary>
        private readonly
            ConcurrentQueue<TelemetryEventData> eventQueue =
            new ConcurrentQueue<TelemetryEventData>();

        /// <summary>
        /// Base address for API calls.
        /// </summary>
        public string ApiBaseAddress
        {
            // Other methods append endpoint names to this string by plain concatenation, so the
            // stored address must end in a slash, e.g. a base ending in "api/" plus "TechConnect"
            // gives a path ending in "api/TechConnect".
            get { return HttpClient.BaseAddress.ToString(); }
            // An address that cannot be parsed is logged and leaves the previous one in place.
            set { UpdateBaseAddress(value); }
        }

        /// <summary>
        /// Gets or sets the name of the application being used.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets the version of the application
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Count of events waiting to be sent to the server.
        /// </summary>
        public int PendingEvents { get; set; }

        /// <summary>
        /// Importing constructor.
        /// </summary>
        [ImportingConstructor]
        public ApiService(ILoggingService loggingService,
            IOperatingEnvironmentService operatingEnvironmentService, ISettingsService settingsService)
        {
            this.logger = loggingService.CreateLogger<ApiService>();
            this.environmentService = operatingEnvironmentService;
            // Replaces the default address from the static constructor, for every instance, since
            // the client is static.
            this.ApiBaseAddress = settingsService.GetSettingsForType<ApiSettings>().ApiBaseAddress;

            // Runs before old telemetry is loaded so MachineId is set for events built afterwards;
            // reloaded events keep the ids they were saved with.
            this.LoadMachineId();
            // Restores events saved by an earlier Dispose and then deletes the file, so the same
            // events are not loaded twice.
            this.LoadUnsentTelemetry();
        }

        /// <summary>
        /// Static constructor.
        /// </summary>
        static ApiService()
        {
            // The static constructor runs once per process before the type is first used, so every
            // instance shares one session id.
            CreateSessionId();

            // Default address, replaced as soon as an instance constructor applies the configured
            // ApiBaseAddress.
            HttpClient = new HttpClient
            {
                BaseAddress = new Uri(@"https://api.service.example/api/")
            };
            // Every request from the shared client asks for JSON responses.
            HttpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
        }

        private static void CreateSessionId()
        {
            // Next(0, int.MaxValue) excludes the upper bound, so the id is between 0 and
            // int.MaxValue - 1 and never negative.
            SessionId = new Random().Next(0, int.MaxValue);
        }

        private void LoadMachineId()
        {
            // Overwrites the shared static value each time an instance is constructed.
            MachineId = this.environmentService.GetMachineId();
        }

        /// <summary>
        /// Allows setting authentication headers for API requests.
        /// </summary>
        public bool SetCredentials(IDictionary<string, string> authData)
        {
            // A null or empty dictionary throws instead of returning false; true is the only value
            // this method returns.
            if (authData == null || authData.Count == 0)
            {
                throw new ArgumentException("Authorization data is null or invalid.", nameof(authData));
            }
            foreach (var headerPair in authData)
            {
                // A header that is already present is removed and re-added, so the new value
                // replaces the old one instead of being appended to it, e.g. setting
                // "Authorization" twice leaves only the second value.
                if (!HttpClient.DefaultRequestHeaders.Contains(headerPair.Key))
                {
                    HttpClient.DefaultRequestHeaders.Add(headerPair.Key, headerPair.Value);
                }
                else
                {
                    HttpClient.DefaultRequestHeaders.Remove(headerPair.Key);
                    HttpClient.DefaultRequestHeaders.Add(headerPair.Key, headerPair.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// Enqueues an event to asynchronously upload later.
        /// </summary>
        public void EnqueueTelementryEvent(EventType eventType, EventSubType eventSubType,
            string eventData, EventDataFlags eventDataFlags)
        {
            // Timestamp is the current UTC time packed by DateTime.ToBinary, which keeps the Kind
            // flag; the enum values are cast to uint for the event record.
            EnqueueTelementryEvent(
                new TelemetryEventData
                {
                    Timestamp = DateTime.UtcNow.ToBinary(),
                    EventData = eventData,
                    EventType = (uint)eventType,
                    EventSubType = (uint)eventSubType,
                    EventDataFlags = eventDataFlags,
                    MachineId = MachineId,
                    SessionId = SessionId
                });
        }

        /// <summary>
        /// Enqueues an event to asynchronously upload later.
        /// </summary>
        public void EnqueueTelementryEvent(DateTime utcTimeOfEvent, uint eventType, uint eventSubType,
            string eventData, EventDataFlags eventDataFlags)
        {
            // ToBinary stores the value together with its Kind, so a time passed in as local stays
            // marked local in the event; type and subtype are passed through as raw numbers.
            EnqueueTelementryEvent(
                new TelemetryEventData
                {
                    Timestamp = utcTimeOfEvent.ToBinary(),
                    EventData = eventData,
                    EventType = eventType,
                    EventSubType = eventSubType,
                    EventDataFlags = eventDataFlags,
                    MachineId = MachineId,
                    SessionId = SessionId
                });
        }

        /// <summary>
        /// Enqueues an event to asynchronously upload later.
        /// </summary>
        public void EnqueueTelementryEvent(TelemetryEventData tevent)
        {
            // Only this overload and the array overload add to the queue directly; the two
            // field-based overloads build an event and come through here.
            if (tevent == null)
            {
                throw new ArgumentNullException(nameof(tevent));
            }

            eventQueue.Enqueue(tevent);
        }

        /// <summary>
        /// Enqueues an event to asynchronously upload later.
        /// </summary>
        public void EnqueueTelementryEvents(TelemetryEventData[] events)
        {
            if (events == null)
            {
                throw new ArgumentNullException(nameof(events));
            }
            try
            {
                // Elements are enqueued as given, without the null check the single-event overload
                // applies to its argument.
                foreach (TelemetryEventData tevent in events)
                {
                    eventQueue.Enqueue(tevent);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("failed to enqueue event.", ex);
            }
        }

        public string SerializeObject<T>(T serializeMe)
        {
            // Uses Json.NET with its default settings.
            return JsonConvert.SerializeObject(serializeMe);
        }

        /// <summary>
        /// Sends the list of stored events to the server and, if successful, empties the list.
        /// </summary>
        public Task<bool> SendTelemetryEventsNowAsync(CancellationToken token)
        {
            // Runs on a pool thread and blocks it during the upload; if the token is already
            // cancelled before the work starts, the task is cancelled instead of returning false.
            return Task.Run(() =>
            {
                try
                {
                    // Takes every event queued at this moment; events enqueued during the upload
                    // stay in the queue for the next call.
                    var events = new List<TelemetryEventData>();
                    TelemetryEventData eventData;
                    while (this.eventQueue.TryDequeue(out eventData))
                    {
                        events.Add(eventData);
                    }

                    // On failure the batch is appended back behind any events added meanwhile, so
                    // no event is lost but their order can change.
                    if (!this.DoUploadEvents(events, token))
                    {
                        foreach (TelemetryEventData telemetryEventData in events)
                        {
                            this.eventQueue.Enqueue(telemetryEventData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("failed to send data", ex);
                }
                // True only if the queue is empty afterwards: an empty queue gives true without a
                // request, while a successful upload still gives false if new events arrived
                // during it.
                return (this.eventQueue.Count == 0);
            }, token);
        }

        /// <summary>
        /// Asynchronously sends the Tech Connect session configuration model to the server.
        /// <returns>A <see cref="TechConnectSession"/> instance.</returns>
        /// </summary>
        public Task<TechConnectSession> CreateTechConnectSessionAsync(TechConnectCreateSession newSession, CancellationToken token)
        {
            // Every failure, whether a status code, network error or parse error, is logged and
            // yields null, so the caller cannot tell them apart.
            return Task.Run(async () =>
            {
                TechConnectSession tcSession = null;
                try
                {
                    // Built as an absolute URI from the base address string rather than as a path
                    // relative to the client's BaseAddress.
                    Uri uri = new Uri(this.ApiBaseAddress + "TechConnect");
                    HttpRequestMessage requestMsg = new HttpRequestMessage(HttpMethod.Post, uri)
                    {
                        Content = new StringContent(JsonConvert.SerializeObject(newSession), Encoding.UTF8,
                            "application/json")
                    };

                    // ResponseHeadersRead completes once the headers arrive; the body is then read
                    // by ReadAsStringAsync below.
                    var response = await HttpClient.SendAsync(requestMsg,
                        HttpCompletionOption.ResponseHeadersRead, token);

                    // A non-success status disposes the response and returns null.
                    if (!response.IsSuccessStatusCode)
                    {
                        this.logger.Error($"Server returned error code during tech connect create session: {response.StatusCode}");
                        response.Dispose();
                        return null;
                    }

                    var data = await response.Content.ReadAsStringAsync();
                    // A deserialization error is caught below and leaves tcSession null.
                    tcSession = JsonConvert.DeserializeObject<TechConnectSession>(data);
                }
                catch (Exception ex)
                {
                    this.logger.Error("failed to create tech connect session.", ex);
                }
                return tcSession;                
            }, token);
            
        }

        /// <summary>
        /// Gets the customer subscription for the encrypted customerId asynchronously.
        /// <returns>A <see cref="bool"/> value of true if fetch is successful, false otherwise.</returns>
        /// </summary> 
        public Task<bool> GetCustomerSubscriptionAsync(string encryptedCustomerId, CancellationToken token)
        {
            // Returns true only for a success status; every other status, including
            // PaymentRequired, which is logged as information, returns false.
            return Task.Run(() =>
            {
                try
                {
                    // A relative path resolved against the shared base address, with the id placed
                    // in the query string as given.
                    var resultTask = HttpClient.GetAsync($"Subscription?encryptedId={encryptedCustomerId}", token);
                    // A blocking wait; cancellation throws OperationCanceledException, which the
                    // catch below logs and turns into false.
                    resultTask.Wait(token);

                    var response = resultTask.Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        // The status only chooses the log message and level; after the switch
                        // every case reaches the final return false.
                        switch (response.StatusCode)
                        {
                            case System.Net.HttpStatusCode.NotFound:
                                this.logger.Error($"Failed to get customer subscription. Customer not found. Server returned: {response.StatusCode}");
                                break;

                            case System.Net.HttpStatusCode.BadRequest:
                                this.logger.Error($"Failed to get customer subscription. CustomerId is empty. Server returned: {response.StatusCode}");
                                break;

                            case System.Net.HttpStatusCode.PaymentRequired:
                                this.logger.Info($"Successfully got customer subscription. Customer subscription expired. Server returned: {response.StatusCode}");
                                break;

                            case System.Net.HttpStatusCode.InternalServerError:
                                this.logger.Error($"Failed to get customer subscription. Server returned: {response.StatusCode}");
                                break;

                            default:
                                this.logger.Error(
                                $"An unknown error occurred when attempting to get customer subscription. Server returned: {response.StatusCode}");
                                break;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("Failed to get customer subscription", ex);
                }
                return false;
            }, token);
        }
        /// <summary>
        /// Checks for updates to the current application.
        /// </summary>
        public Task<bool> CheckForUpdatesAsync(AppManifest manifest, CancellationToken token)
        {
            // Posts the manifest and reports only whether the server answered with a success
            // status; the response body is never read.
            return Task.Run(async () =>
            {
                try
                {
                    Uri uri = new Uri(this.ApiBaseAddress + "Update");
                    HttpRequestMessage requestMsg = new HttpRequestMessage(HttpMethod.Post, uri)
                    {
                        Content = new StringContent(JsonConvert.SerializeObject(manifest), Encoding.UTF8,
                           "application/json")
                    };

                    var response = await HttpClient.SendAsync(requestMsg,
                        HttpCompletionOption.ResponseHeadersRead, token);
                    response.Dispose();

                    if (!response.IsSuccessStatusCode)
                    {
                        logger.Error($"Server returned error code during update check: {response.StatusCode}");
                        return false;
                    }
                    return true;                    
                }
                catch (Exception ex)
                {
                    logger.Error("failed check for updates async.", ex);
                }
                return false;
            }, token);
        }

        /// <summary>
        /// Checks for Affiliate Configuration
        /// </summary>
        public async Task<AffiliateConfiguration> GetAffiliateConfigurationAsync(string affiliateId)
        {
            // Unlike the other calls, this one runs on the caller's context without Task.Run and
            // takes no cancellation token.
            try
            {
                // The query key is sent exactly as spelled here, so it must match the name the
                // server reads.
                var response = await HttpClient.GetAsync($"Installer?affilateId={affiliateId}");
                if (!response.IsSuccessStatusCode)
                {
                    logger.Error($"Failed to get affiliate configuration using affiliateId {affiliateId}.");
                    return null;
                }

                string payload = await response.Content.ReadAsStringAsync();
                // Parse errors are logged apart from request errors, but both end in the final
                // return null.
                try
                {
                    return JsonConvert.DeserializeObject<AffiliateConfiguration>(payload);
                }
                catch (Exception ex)
                {
                    logger.Error($"Failed to parse configuration.", ex);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the exception object.
                logger.Error($"Error getting Affiliate Congifuration: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Downloads the zipped update package from server.
        /// </summary>
        public Task<Stream> GetSoftwareUpdatePackageAsync(AppManifest manifest, uint licensedFeatures,
            CancellationToken token)
        {
            // Returns the response body stream, which the caller reads and disposes, or null on
            // any failure.
            return Task<Stream>.Factory.StartNew(() =>
            {
                try
                {
                    var content = new StringContent(JsonConvert.SerializeObject(manifest), Encoding.UTF8, "application/json");
                    // Posts the same manifest to the same Update endpoint that
                    // CheckForUpdatesAsync uses, but keeps the body as the result.
                    var responseTask = HttpClient.PostAsync("Update", content, token);
                    responseTask.Wait(token);

                    var response = responseTask.Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        this.logger.Error("Failed to get update from server.");
                        return null;
                    }
                    // PostAsync's default completion option waits for the whole body, so the
                    // stream returned here is already buffered.
                    var dataTask = response.Content.ReadAsStreamAsync();
                    dataTask.Wait(token);
                    return dataTask.Result;
                }
                catch (Exception ex)
                {
                    logger.Error("failed check for updates async.", ex);
                }
                return null;

            }, token);
        }


        /// <summary>
        /// Checks to see if an updated the tracking cookie database is available.
        /// </summary>
        public Task<Stream> CheckForTrackingCookieDbUpdate(string sourceDbVersion, CancellationToken token)
        {
            // Same pattern as the package download: blocking waits on a pool thread, and null for
            // a non-success status or any exception.
            return Task<Stream>.Factory.StartNew(() =>
            {
                try
                {
                    var resultTask = HttpClient.GetAsync($"TrackingCookie?sourceVersion={sourceDbVersion}", token);
                    resultTask.Wait(token);

                    var response = resultTask.Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        this.logger.Error($"Failed to check for updates to DB - status {response.StatusCode}");
                        return null;
                    }

                    var readTask = response.Content.ReadAsStreamAsync();
                    readTask.Wait(token);

                    // Rewinds the buffered stream so the caller reads from the start; if Seek
                    // throws, the catch returns null.
                    readTask.Result.Seek(0, SeekOrigin.Begin);
                    return readTask.Result;
                }
                catch (Exception ex)
                {
                    this.logger.Error("Failed to check for updated tracking cookie DB.", ex);
                    return null;
                }

            }, token);
        }

        /// <summary>
        /// Checks to see if there are updates available for tasks/definitions. The applicaiton
        /// then verifies if a new database is ready to be downloaded.
        /// </summary>
        public Task<Stream> CheckForDefinitionUpdatesAsync(string currentDefinitionBuild,
            CancellationToken token)
        {
            // NotFound means no newer definitions and is logged as information, other statuses as
            // errors; both return null.
            return Task<Stream>.Factory.StartNew(() =>
            {
                try
                {
                    var resultTask = HttpClient.GetAsync($"Definition?sourceVersion={currentDefinitionBuild}",
                        token);
                    resultTask.Wait(token);

                    var response = resultTask.Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            this.logger.Info("No update availible.");
                        }
                        else
                        {
                            this.logger.Error("Unable to get updates from server at this time.");
                        }
                        return null;
                    }
                    var readTask = response.Content.ReadAsStreamAsync();
                    readTask.Wait(token);

                    return readTask.Result;
                }
                catch (Exception ex)
                {
                    this.logger.Error("failed check for definition updates async.", ex);
                }
                return null;

            }, token);
        }

        /// <summary>
        /// An invalid or null address makes the Uri constructor throw, and HttpClient also throws
        /// if BaseAddress is changed after it has sent a request; either error is logged and the
        /// old address stays.
        /// </summary>
        private void UpdateBaseAddress(string addr)
        {
            try
            {
                HttpClient.BaseAddress = new Uri(addr);
            }
            catch (Exception ex)
            {
                this.logger.Error("Failed to construct url using base addr.", ex);
            }
        }

        /// <summary>
        /// Reverses SaveUnsentTelemetry: inflate the file, unprotect it with the current user's
        /// DPAPI key, then read a BSON array of events into the queue.
        /// </summary>
        private void LoadUnsentTelemetry()
        {
            try
            {
                // FileShare.None keeps other handles out while the file is read; a missing file is
                // the normal first-run case and is only logged at debug level.
                using (
                    var unencryptedFileStream = File.Open(this.GetLogPath(), FileMode.Open, FileAccess.Read,
                        FileShare.None))
                using (var decompressionStream = new DeflateStream(unencryptedFileStream, CompressionMode.Decompress, true))
                {
                    // The whole inflated content is buffered because ProtectedData.Unprotect needs
                    // the complete byte array.
                    using (var decompressedStream = new MemoryStream())
                    {
                        decompressionStream.CopyTo(decompressedStream);
                        // Unprotecting and parsing finish before the loop starts, so a file from
                        // another user or a damaged file throws before any event from it is
                        // enqueued.
                        foreach (TelemetryEventData tevent in FromBinaryJsonCollection<TelemetryEventData>(
                            ProtectedData.Unprotect(decompressedStream.ToArray(), null, DataProtectionScope.CurrentUser)))
                        {
                            this.eventQueue.Enqueue(tevent);
                        }
                    }

                }
            }
            catch (FileNotFoundException ex)
            {
                this.logger.Debug("Previous log file not found - {0}", ex.Message);
            }
            catch (Exception ex)
            {
                this.logger.Error("Unknown error while attempting to load previous events.", ex);
            }
            // The file is deleted even when loading failed, so an unreadable file is dropped
            // rather than failing again at every start.
            try
            {
                if (File.Exists(this.GetLogPath()))
                {
                    File.Delete(this.GetLogPath());
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("Unknown error while deleting the previous log file.", ex);
            }

        }

        /// <summary>
        /// Serializes the whole queue as one BSON array, protects it for the current user and then
        /// deflates it to the log path; this order must mirror LoadUnsentTelemetry.
        /// </summary>
        private void SaveUnsentTelemetry()
        {
            using (FileStream unencryptedFs = File.OpenWrite(this.GetLogPath()))
            {
                // The queue is written as a BSON array, which the loader can read back only
                // because it sets ReadRootValueAsArray.
                var data = ProtectedData.Protect(ToBinaryJson(this.eventQueue), null, DataProtectionScope.CurrentUser);

                // leaveOpen is true, so disposing the deflate stream writes its final block and
                // the outer using then closes the file.
                using (var compressionStream = new DeflateStream(unencryptedFs, CompressionMode.Compress, true))
                {
                    compressionStream.Write(data, 0, data.Length);
                    compressionStream.Flush();
                }
            }
        }

        /// <summary>
        /// Example: with company name A and product name B, the result is the user's local
        /// application data folder followed by A\B\cache\eventlog.bin.
        /// </summary>
        private string GetLogPath()
        {
            var path = Environment.ExpandEnvironmentVariables(LogPath);
            path = path.Replace("{vendor}", AssemblyHelpers.GetAssemblyCompanyName());
            path = path.Replace("{application}", AssemblyHelpers.GetAssemblyProductName());

            // Creating the directory here lets both saving and loading open the file; if it fails,
            // the error is logged and the path is still returned, so the later file call fails on
            // its own.
            try
            {
                string dir = Path.GetDirectoryName(path);

                if (dir != null && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to get the log path (possible directory creation issue exists.)", ex);
            }


            return path;
        }

        /// <summary>
        /// A null or empty batch returns true without sending a request, so an empty queue counts
        /// as sent.
        /// </summary>
        private bool DoUploadEvents(List<TelemetryEventData> events, CancellationToken token)
        {
            if (events == null || events.Count == 0)
            {
                return true;
            }
            try
            {
                // The whole batch is posted as one JSON array; any failure returns false so the
                // caller puts the batch back.
                var content = new StringContent(JsonConvert.SerializeObject(events), Encoding.UTF8, "application/json");
                var respTask = HttpClient.PostAsync("Telemetry/Post", content, token);
                respTask.Wait(token);
                var rdstask = respTask.Result.Content.ReadAsStringAsync();
                rdstask.Wait();
                if (respTask.Result.IsSuccessStatusCode)
                {
                    return true;
                }
                // ReasonPhrase is the status text sent with the server's response.
                this.logger.Error("Failed to send -- error: {0}", respTask.Result.ReasonPhrase);
                return false;
            }
            catch (AggregateException aex)
            {

                // Wait wraps a failed send in AggregateException, so the inner exception is logged
                // separately to show its actual cause.
                this.logger.Error("AggregateException", aex);
                if (aex.InnerException != null)
                {
                    this.logger.Error("InnerException", aex.InnerException);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("Unknown error while posting telem.", ex);
            }
            return false;
        }

        private static byte[] ToBinaryJson(object json)
        {
            // ToArray runs after the writer's using block ends, once writing is complete;
            // MemoryStream.ToArray still works on a closed stream.
            using (var ms = new MemoryStream())
            {
                using (var writer = new BsonWriter(ms))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(writer, json);
                }
                return ms.ToArray();
            }
        }

        private static IList<T> FromBinaryJsonCollection<T>(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            using (var reader = new BsonReader(ms))
            {
                // Makes the reader treat the root BSON document as an array, matching how
                // ToBinaryJson writes a collection.
                reader.ReadRootValueAsArray = true;
                var serializer = new JsonSerializer();
                return serializer.Deserialize<IList<T>>(reader);
            }
        }

        /// <summary>
        /// Same as FromBinaryJsonCollection but without ReadRootValueAsArray, so the root is read
        /// as a document.
        /// </summary>
        private static IList<T> FromBinaryJson<T>(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            using (var reader = new BsonReader(ms))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<IList<T>>(reader);
            }
        }

        /// <summary>
        /// Saves queued events so LoadUnsentTelemetry can resend them at the next start; an I/O or
        /// protection error here is not caught and reaches the caller.
        /// </summary>
        public void Dispose()
        {           
            this.SaveUnsentTelemetry();
        }
    }
}
