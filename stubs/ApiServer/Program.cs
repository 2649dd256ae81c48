// Stand-in for the program's API server: answers the requests ApiService builds (Telemetry/Post, Update,
// Definition, TrackingCookie, Installer, TechConnect, Subscription), each computed from the request and the files of
// a data folder. Start: mono ApiServer.exe --prefix http://127.0.0.1:PORT/api/ --data <folder> [--parent PID]
// (with --parent it ends once that process has ended, e.g. the test run that started it).
// Data folder: telemetry.jsonl (written: one received event per line), update/ (newest program files, Modules/ below
// it), definitions/*.def, trackingcookie.db, affiliates.json { id: {PurchaseUrl,...} },
// subscriptions.json [ {EncryptedId} ] (known customers; every one answers unpaid).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    internal static class Program
    {
        private static readonly object TelemetryLock = new object();
        private static string dataFolder;
        private static string prefixPath;

        private static int Main(string[] args)
        {
            string prefix = null;
            int parent = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--prefix")
                {
                    prefix = args[i + 1].EndsWith("/") ? args[i + 1] : args[i + 1] + "/";
                }
                else if (args[i] == "--data")
                {
                    dataFolder = Path.GetFullPath(args[i + 1]);
                }
                else if (args[i] == "--parent")
                {
                    parent = int.Parse(args[i + 1]);
                }
            }
            if (prefix == null || dataFolder == null)
            {
                Console.Error.WriteLine("usage: ApiServer.exe --prefix http://127.0.0.1:PORT/api/ --data <folder> [--parent PID]");
                return 2;
            }

            prefixPath = new Uri(prefix).AbsolutePath;
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            if (parent != 0)
            {
                new Thread(() => EndWithParent(parent)) { IsBackground = true }.Start();
            }
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void EndWithParent(int pid)
        {
            while (true)
            {
                try
                {
                    using (var process = Process.GetProcessById(pid))
                    {
                        if (process.HasExited)
                        {
                            break;
                        }
                    }
                }
                catch (ArgumentException)
                {
                    break;
                }
                Thread.Sleep(500);
            }
            Environment.Exit(0);
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            var route = path.StartsWith(prefixPath, StringComparison.OrdinalIgnoreCase) ? path.Substring(prefixPath.Length) : path;
            Reply reply;
            try
            {
                reply = Answer(request.HttpMethod, route.Trim('/').ToLowerInvariant(), request);
            }
            catch (JsonException ex)
            {
                reply = Text(400, "Bad JSON: " + ex.Message);
            }
            catch (Exception ex)
            {
                reply = Text(500, ex.Message);
            }
            Console.WriteLine($"{request.HttpMethod} {request.RawUrl} -> {reply.Status}");
            try
            {
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Reply not sent: " + ex.Message);
            }
        }

        private static Reply Answer(string method, string route, HttpListenerRequest request)
        {
            switch (method + " " + route)
            {
                case "POST telemetry/post": return Telemetry(ReadBody(request));
                case "POST update": return Update(ReadBody(request));
                case "GET definition": return Definition(Query(request, "sourceVersion"));
                case "GET trackingcookie": return TrackingCookie(Query(request, "sourceVersion"));
                case "GET installer": return Installer(Query(request, "affilateId"));
                case "POST techconnect": return TechConnect(ReadBody(request));
                case "GET subscription": return Subscription(Query(request, "encryptedId"));
            }
            return Text(404, "No such endpoint: " + method + " " + route);
        }

        // Telemetry/Post: body is the JSON array of TelemetryEventData; each event is appended as one line.
        private static Reply Telemetry(string body)
        {
            var events = ParseJson(body) as JArray;
            if (events == null)
            {
                return Text(400, "Expected a JSON array of events.");
            }
            lock (TelemetryLock)
            {
                File.AppendAllText(Path.Combine(dataFolder, "telemetry.jsonl"),
                    string.Concat(events.Select(e => e.ToString(Formatting.None) + "\n")), new UTF8Encoding(false));
            }
            return Json(200, new JObject { ["Received"] = events.Count });
        }

        // Update: body is the client's AppManifest; answers a zip of the files of update/ whose hash differs or
        // which the client lacks (manifest.json + "<key>" / "Modules/<key>" entries, as the updater reads it),
        // or 404 when there are none.
        private static Reply Update(string body)
        {
            var manifest = ParseJson(body) as JObject;
            if (manifest == null)
            {
                return Text(400, "Expected an AppManifest object.");
            }
            var updateFolder = Path.Combine(dataFolder, "update");
            var modulesFolder = Path.Combine(updateFolder, "Modules");
            var coreFiles = Directory.Exists(updateFolder)
                ? Directory.EnumerateFiles(updateFolder).ToDictionary(f => Path.GetFileName(f).ToLowerInvariant())
                : new Dictionary<string, string>();
            var moduleFiles = Directory.Exists(modulesFolder)
                ? Directory.EnumerateFiles(modulesFolder, "*", SearchOption.AllDirectories)
                    .ToDictionary(f => f.Substring(modulesFolder.Length + 1).ToLowerInvariant().Replace('\\', '/'))
                : new Dictionary<string, string>();

            var changedCore = Changed(coreFiles, manifest["CoreFiles"] as JObject);
            var changedModules = Changed(moduleFiles, manifest["ModuleFiles"] as JObject);
            if (changedCore.Count == 0 && changedModules.Count == 0)
            {
                return Text(404, "No update available.");
            }

            var package = new JObject
            {
                ["LicensedFeatures"] = manifest["LicensedFeatures"],
                ["LicenseProfile"] = manifest["LicenseProfile"],
                ["CoreFiles"] = changedCore,
                ["ModuleFiles"] = changedModules
            };
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                zip.AddEntry("manifest.json", Encoding.UTF8.GetBytes(package.ToString()));
                foreach (var file in changedCore.Properties())
                {
                    zip.AddEntry(file.Name, File.ReadAllBytes(coreFiles[file.Name]));
                }
                foreach (var file in changedModules.Properties())
                {
                    zip.AddEntry("Modules/" + file.Name, File.ReadAllBytes(moduleFiles[file.Name]));
                }
                zip.Save(stream);
                return new Reply(200, stream.ToArray(), "application/zip");
            }
        }

        private static JObject Changed(Dictionary<string, string> serverFiles, JObject clientFiles)
        {
            var changed = new JObject();
            foreach (var file in serverFiles.OrderBy(f => f.Key, StringComparer.Ordinal))
            {
                var hash = Sha256Hex(file.Value);
                var clientHash = (string)clientFiles?[file.Key]?["Sha256Hash"];
                if (!string.Equals(hash, clientHash, StringComparison.OrdinalIgnoreCase))
                {
                    changed[file.Key] = new JObject { ["Sha256Hash"] = hash, ["Version"] = FileVersion(file.Value) };
                }
            }
            return changed;
        }

        // Definition?sourceVersion=: the newest definitions/*.def (version = Int64 after the "DEF1" magic) when it
        // is newer than the client's, else 404.
        private static Reply Definition(string sourceVersion)
        {
            long clientVersion;
            if (!long.TryParse(sourceVersion, out clientVersion))
            {
                return Text(400, "sourceVersion is not a number.");
            }
            var folder = Path.Combine(dataFolder, "definitions");
            var newest = (Directory.Exists(folder) ? Directory.EnumerateFiles(folder, "*.def") : Enumerable.Empty<string>())
                .Select(f => new { File = f, Version = DefinitionVersion(f) })
                .Where(d => d.Version.HasValue)
                .OrderByDescending(d => d.Version.Value)
                .FirstOrDefault();
            if (newest == null || newest.Version.Value <= clientVersion)
            {
                return Text(404, "No newer definitions.");
            }
            return new Reply(200, File.ReadAllBytes(newest.File), "application/octet-stream");
        }

        private static long? DefinitionVersion(string file)
        {
            var header = new byte[12];
            using (var stream = File.OpenRead(file))
            {
                if (stream.Read(header, 0, header.Length) != header.Length ||
                    Encoding.ASCII.GetString(header, 0, 4) != "DEF1")
                {
                    return null;
                }
            }
            return BitConverter.ToInt64(header, 4);
        }

        // TrackingCookie?sourceVersion=: trackingcookie.db (JSON with a "Version") when newer than the client's version.
        private static Reply TrackingCookie(string sourceVersion)
        {
            long clientVersion;
            if (!long.TryParse(sourceVersion, out clientVersion))
            {
                return Text(400, "sourceVersion is not a number.");
            }
            var file = Path.Combine(dataFolder, "trackingcookie.db");
            if (!File.Exists(file))
            {
                return Text(404, "No tracking cookie database.");
            }
            var data = File.ReadAllBytes(file);
            var version = (long)JObject.Parse(Encoding.UTF8.GetString(data))["Version"];
            if (version <= clientVersion)
            {
                return Text(404, "No newer tracking cookie database.");
            }
            return new Reply(200, data, "application/json");
        }

        // Installer?affilateId=: the configuration stored for that id in affiliates.json.
        private static Reply Installer(string affiliateId)
        {
            if (string.IsNullOrEmpty(affiliateId))
            {
                return Text(400, "affilateId is empty.");
            }
            var configuration = LoadJson("affiliates.json")?[affiliateId] as JObject;
            return configuration == null ? Text(404, "Unknown affiliate.") : Json(200, configuration);
        }

        // TechConnect: the posted session request with a fresh session id and creation time added.
        private static Reply TechConnect(string body)
        {
            var session = ParseJson(body) as JObject;
            if (session == null)
            {
                return Text(400, "Expected a session object.");
            }
            session["Id"] = Guid.NewGuid().ToString();
            session["CreatedUtc"] = DateTime.UtcNow;
            return Json(200, session);
        }

        // Subscription?encryptedId=: a billing stand-in answers unpaid: 400 empty id, 404 not in subscriptions.json,
        // 402 for a listed customer.
        private static Reply Subscription(string encryptedId)
        {
            if (string.IsNullOrEmpty(encryptedId))
            {
                return Text(400, "encryptedId is empty.");
            }
            var entry = (LoadJson("subscriptions.json") as JArray)?.OfType<JObject>()
                .FirstOrDefault(s => (string)s["EncryptedId"] == encryptedId);
            return entry == null ? Text(404, "Customer not found.") : Text(402, "Subscription not paid.");
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        // Reads a query value from the raw URL as the client wrote it ('+' stays '+', %XX is decoded).
        private static string Query(HttpListenerRequest request, string name)
        {
            var raw = request.RawUrl;
            var start = raw.IndexOf('?');
            if (start < 0)
            {
                return null;
            }
            foreach (var pair in raw.Substring(start + 1).Split('&'))
            {
                var eq = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            return null;
        }

        private static JToken ParseJson(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        private static JToken LoadJson(string name)
        {
            var file = Path.Combine(dataFolder, name);
            return File.Exists(file) ? ParseJson(File.ReadAllText(file, Encoding.UTF8)) : null;
        }

        private static string Sha256Hex(string file)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(file))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        private static string FileVersion(string file)
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(file).FileVersion;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Reply Text(int status, string text)
        {
            return new Reply(status, Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8");
        }

        private static Reply Json(int status, JToken json)
        {
            return new Reply(status, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json; charset=utf-8");
        }

        private sealed class Reply
        {
            public Reply(int status, byte[] body, string contentType)
            {
                Status = status;
                Body = body;
                ContentType = contentType;
            }

            public int Status { get; }
            public byte[] Body { get; }
            public string ContentType { get; }
        }
    }
}
