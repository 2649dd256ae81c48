using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using ObriNo.Business.Models;
using ObriNo.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The toolbar scanner (ToolbarScannerService) through IToolbarScannerService and IQuarantineService composed by MEF, with
    /// definitions files the tests write. Under Mono three Windows APIs are missing: RegistryKey.Handle (a
    /// registry match throws before its result is built), File.GetAccessControl (QuarantineFile stops before
    /// storing anything) and reg.exe (a small stand-in on PATH exports a key here).
    /// </summary>
    public class ToolbarScannerTests
    {
        internal const string FileMarker = "TOOLBAR-SCANNER-TEST-FILE-MARKER";
        private const string ExtensionMarker = "TOOLBAR-SCANNER-TEST-EXTENSION-MARKER";

        internal const string Rules = @"
rule Test_File
{
    meta:
        ThreatName = ""Test.File""
        Severity = ""Severe""
        RemoveAllFilesInDirectory = false
        RepairAction = ""DefaultDeleteAction""
    strings:
        $a = """ + FileMarker + @"""
    condition:
        $a
}

rule Test_Extension
{
    meta:
        ThreatName = ""Test.Extension""
        Severity = ""Moderate""
        RemoveAllFilesInDirectory = true
    strings:
        $a = """ + ExtensionMarker + @"""
    condition:
        $a
}";

        private static CompositionContainer Compose()
        {
            return Parts.Compose("ToolbarScannerService", "FileSystemService", "LoggingService", "SettingsService",
                "ProcessService", "OperatingSystemInformationService", "ApiService", "BrowserService", "RegistryService");
        }

        private static IToolbarScannerService Scanner(string rules = Rules)
        {
            var scanner = Compose().GetExportedValue<IToolbarScannerService>();
            var definitions = Path.Combine(Parts.TempFolder(), "antimalware.def");
            DefinitionFile.Write(definitions, rules);
            scanner.SetDefinitionFile(definitions);
            return scanner;
        }

        [Fact]
        public void ScanFilesystem_FindsTheFileMatchingARuleAndNotTheOther()
        {
            var root = Parts.TempFolder();
            var matching = Path.Combine(root, "sub", "bad.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(matching));
            File.WriteAllText(matching, "header " + FileMarker + " trailer");
            File.WriteAllText(Path.Combine(root, "good.txt"), "nothing to see");

            var results = Scanner().ScanFilesystem(null, null, root, true, CancellationToken.None);

            var result = Assert.IsType<ScanResult>(Assert.Single(results));
            Assert.Equal(matching, result.Path);
            Assert.Equal("Test.File", result.ThreatName);
            Assert.Equal("Severe", result.SeverityString);
            Assert.Equal(ScanType.FileSystem, result.Type);
        }

        [Fact]
        public async Task ScanForToolbars_FindsTheChromeExtensionMatchingARule_AndRepairRemovesIt()
        {
            var profile = "Toolbar Scanner Tests " + Guid.NewGuid().ToString("N");
            var extensions = Path.Combine(BrowserServiceTests.ChromeUserData, profile, "Extensions");
            var bad = AddChromeExtension(extensions, "badextension", "var marker = '" + ExtensionMarker + "';");
            var good = AddChromeExtension(extensions, "goodextension", "var nothing = 0;");
            BrowserServiceTests.AddToLocalState(profile);
            var scanner = Scanner();

            var results = (await scanner.ScanForToolbarsAsync(item => true, BrowserType.Chrome, CancellationToken.None))
                .OfType<ScanResult>().Where(r => r.Path.StartsWith(extensions)).ToList();

            var result = Assert.Single(results);
            Assert.Equal(bad, result.Path);
            Assert.Equal("Test.Extension", result.ThreatName);
            Assert.Equal(ScanType.Toolbar, result.Type);
            Assert.True(result.RecursiveRepair);

            Assert.True(scanner.Repair(result, CancellationToken.None));
            Assert.False(Directory.Exists(bad));
            Assert.True(Directory.Exists(good));
        }

        private static string AddChromeExtension(string extensions, string id, string script)
        {
            var folder = Path.Combine(extensions, id);
            var version = Path.Combine(folder, "1.0.0_0");
            Directory.CreateDirectory(version);
            File.WriteAllText(Path.Combine(version, "manifest.json"),
                "{\"name\": \"" + id + "\", \"description\": \"test\", \"version\": \"1.0.0\"}");
            File.WriteAllText(Path.Combine(version, "content.js"), script);
            return folder;
        }

        [Fact]
        public async Task ScanForToolbars_FindsInternetExplorerAddOnsInAFolderOrAFile_AndRepairsBoth()
        {
            var folderAddOn = Path.Combine(Parts.TempFolder(), "FolderAddOn");
            var matchingFile = Path.Combine(folderAddOn, "bin", "addon.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(matchingFile));
            File.WriteAllText(matchingFile, ExtensionMarker);
            File.WriteAllText(Path.Combine(folderAddOn, "readme.txt"), "nothing to see");
            var fileAddOn = Path.Combine(Parts.TempFolder(), "helper.dll");
            File.WriteAllText(fileAddOn, FileMarker);
            BrowserServiceTests.AddHelperObject(folderAddOn);
            BrowserServiceTests.AddHelperObject(fileAddOn);
            var scanner = Scanner();

            var results = (await scanner.ScanForToolbarsAsync(item => true, BrowserType.InternetExplorer, CancellationToken.None)).ToList();

            var folderResult = Assert.Single(results.OfType<ScanResult>(), r => r.Path == folderAddOn);
            Assert.Equal("Test.Extension", folderResult.ThreatName);
            Assert.Equal(UpdateAndTelemetryTests.Sha256(File.ReadAllBytes(matchingFile)), folderResult.FileHash);
            // A whole-file match is given back as the add-on item itself.
            var fileResult = Assert.Single(results.OfType<InternetExplorerBrowserAddon>(), a => a.Location == fileAddOn);

            Assert.True(scanner.Repair(folderResult, CancellationToken.None));
            Assert.False(Directory.Exists(folderAddOn));
            Assert.True(scanner.Repair(fileResult, CancellationToken.None));
        }

        [Fact]
        public void ScanRegistryKey_WalksKeysAndValuesDownToMaxDepth()
        {
            // Under Mono a key matching a rule yields no result: building it reads RegistryKey.Handle, which Mono
            // does not implement. The walk that leads there runs, and is checked here.
            var path = @"Software\ToolbarScannerTests\" + Guid.NewGuid().ToString("N");
            using (var root = Registry.CurrentUser.CreateSubKey(path))
            using (var child = root.CreateSubKey("Child"))
            using (var grandChild = child.CreateSubKey("GrandChild"))
            using (grandChild.CreateSubKey("TooDeep"))
            {
                child.SetValue("ChildValue", "data");
                grandChild.SetValue("GrandChildValue", 1);
                var visited = new List<string>();

                var results = Scanner().ScanRegistryKey((key, value, data, kind) =>
                {
                    visited.Add(value == null ? key : key + ";" + value + "=" + data);
                    return true;
                }, null, 2, root, RegistryView.Default, CancellationToken.None);

                Assert.Empty(results);
                Assert.Equal(new[]
                {
                    root.Name, child.Name, child.Name + ";ChildValue=data", grandChild.Name,
                    grandChild.Name + ";GrandChildValue=1"
                }, visited);
            }
        }

        [Fact]
        public void Repair_OfARegistryResult_QuarantinesTheMatchedKeyInItsOwnHive()
        {
            // reg.exe (Windows only) is replaced on PATH by a script that writes the export file.
            var tools = Parts.TempFolder();
            var regExe = Path.Combine(tools, "reg.exe");
            File.WriteAllText(regExe,
                "#!/bin/sh\n# Test stand-in for Windows reg.exe export: a .reg file naming the key, without values.\n" +
                "[ \"$1\" = export ] || exit 1\nprintf 'Windows Registry Editor Version 5.00\\r\\n\\r\\n[%s]\\r\\n' \"$2\" > \"$3\"\n");
            Process.Start("chmod", "+x \"" + regExe + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", tools + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            var parent = @"Software\ToolbarScannerTests\" + Guid.NewGuid().ToString("N");
            string found;
            using (var key = Registry.CurrentUser.CreateSubKey(parent + @"\FooToolbar"))
            {
                key.CreateSubKey("Settings").Close();
                found = key.Name;
            }
            Registry.CurrentUser.CreateSubKey(parent + @"\Keep").Close();
            // The same path in another hive must stay as it is.
            Registry.LocalMachine.CreateSubKey(parent + @"\FooToolbar").Close();
            var container = Compose();
            var scanner = container.GetExportedValue<IToolbarScannerService>();
            var result = new ScanResult
            {
                Path = found, Type = ScanType.Registry, RecursiveRepair = true, RegistryView = RegistryView.Default,
                ThreatName = "Test.Registry", IsSelected = true
            };

            Assert.True(scanner.Repair(result, CancellationToken.None));

            Assert.Null(Registry.CurrentUser.OpenSubKey(parent + @"\FooToolbar"));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(parent + @"\Keep"));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(parent + @"\FooToolbar"));
            var exported = found.Substring(found.IndexOf('\\') + 1).Replace(@"\", "_") + "_Default.reg";
            Assert.Contains(container.GetExportedValue<IQuarantineService>().GetAllItems(),
                item => Path.GetFileName(((ScanResult)item).Path) == exported);
        }

        [Fact]
        public void Repair_OfAValueMatch_DeletesOnlyThatValue()
        {
            var path = @"Software\ToolbarScannerTests\" + Guid.NewGuid().ToString("N");
            string found;
            using (var key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("Updater", "bad.exe");
                key.SetValue("Keep", "good.exe");
                found = key.Name;
            }
            var result = new ScanResult { Path = found, ValueName = "Updater", Type = ScanType.Registry, RegistryView = RegistryView.Default };

            Assert.True(Scanner().Repair(result, CancellationToken.None));

            Assert.Equal(new[] { "Keep" }, Registry.CurrentUser.OpenSubKey(path).GetValueNames());
        }

        [Fact]
        public void Repair_OfAFile_ClosesItsProgramStartedAfterTheScannerWasBuilt()
        {
            var scanner = Scanner();
            var program = Path.Combine(Parts.TempFolder(), "qlock" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".exe");
            File.Copy("/bin/sleep", program);
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
            using (var running = Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false }))
            {
                scanner.Repair(new ScanResult { Path = program, Type = ScanType.FileSystem }, CancellationToken.None);

                var exited = running.WaitForExit(5000);
                if (!exited) running.Kill();
                Assert.True(exited);
            }
        }

        [Fact]
        public void QuarantinedFile_IsListedRestoredByteForByteAndDeleted()
        {
            // QuarantineFile cannot run under Mono (File.GetAccessControl is not supported), so this test puts a
            // file into quarantine the way QuarantineFile leaves it: the RC4 of the file under the quarantine key
            // (computed by an independent RC4) as <SHA-256>.quarantined, and a FileSystemEntries row.
            var original = Path.Combine(Parts.TempFolder(), "quarantined.bin");
            var content = new byte[] { 77, 90, 144, 0, 113, 117, 97, 114, 97, 110, 116, 105, 110, 101, 100, 0, 255, 13, 10 };
            var encrypted = "7c5384634e108ef73f637077f0f833d240a879";
            var quarantine = Compose().GetExportedValue<IQuarantineService>();
            var hash = UpdateAndTelemetryTests.Sha256(content);
            var quarantined = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                AssemblyHelpers.GetAssemblyCompanyName(), AssemblyHelpers.GetAssemblyProductName(), "Quarantine",
                hash + ".quarantined");
            File.WriteAllBytes(quarantined,
                Enumerable.Range(0, encrypted.Length / 2).Select(i => Convert.ToByte(encrypted.Substring(i * 2, 2), 16)).ToArray());
            using (var connection = new SQLiteConnection("Data Source=|DataDirectory|\\Quarantine.sqlite;Version=3"))
            {
                connection.Open();
                using (var cmd = new SQLiteCommand("INSERT INTO FileSystemEntries (FileHash, FullPath, SecurityDescriptor, TimeStamp) " +
                    "VALUES (@hash, @path, 'D:', @time)", connection))
                {
                    cmd.Parameters.AddWithValue("@hash", hash);
                    cmd.Parameters.AddWithValue("@path", original);
                    cmd.Parameters.AddWithValue("@time", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                    cmd.ExecuteNonQuery();
                }
            }

            var item = Assert.Single(quarantine.GetAllItems(), i => ((ScanResult)i).Path == original);
            // RestoreItem's result is false under Mono: the file is written back, then restoring its ACL fails.
            quarantine.RestoreItem(item);
            Assert.Equal(content, File.ReadAllBytes(original));

            Assert.True(quarantine.DeleteItem(item));
            Assert.DoesNotContain(quarantine.GetAllItems(), i => ((ScanResult)i).Path == original);
            Assert.False(File.Exists(quarantined));
        }

        [Theory]
        [InlineData("bad magic")]
        [InlineData("header only")]
        [InlineData("payload not zlib")]
        public void CorruptDefinitions_AreRefusedWithoutACrash(string corruption)
        {
            var root = Parts.TempFolder();
            File.WriteAllText(Path.Combine(root, "bad.dll"), FileMarker);
            var definitionsFile = Path.Combine(Parts.TempFolder(), "antimalware.def");
            DefinitionFile.Write(definitionsFile, Rules);
            var bytes = File.ReadAllBytes(definitionsFile);
            File.WriteAllBytes(definitionsFile,
                corruption == "bad magic" ? new byte[] { 0x4D, 0x5A }.Concat(bytes.Skip(2)).ToArray()
                : corruption == "header only" ? bytes.Take(68).ToArray()
                : bytes.Take(68).Concat(Encoding.ASCII.GetBytes(Rules)).ToArray());
            var scanner = Compose().GetExportedValue<IToolbarScannerService>();
            scanner.SetDefinitionFile(definitionsFile);

            Assert.Empty(scanner.ScanFilesystem(null, null, root, true, CancellationToken.None));
        }

        [Fact]
        public void Scan_WithRulesThatDoNotCompile_FindsNothingWithoutACrash()
        {
            var root = Parts.TempFolder();
            File.WriteAllText(Path.Combine(root, "bad.dll"), FileMarker);

            Assert.Empty(Scanner(Rules + "\nrule Broken { condition: $missing }").ScanFilesystem(null, null, root, true,
                CancellationToken.None));
        }
    }

    /// <summary>
    /// Definitions updates (ToolbarScannerService.UpdateDefinitionsAsync through ApiService) against the API stand-in: a first run
    /// installs the embedded default definitions, and a newer file on the server replaces the local one.
    /// </summary>
    [Collection("ApiServer")]
    public class ToolbarScannerDefinitionsUpdateTests
    {
        private readonly ApiStandIn server;

        public ToolbarScannerDefinitionsUpdateTests(ApiStandIn server)
        {
            this.server = server;
        }

        /// <summary>A scanner whose definitions file does not exist yet, as on a first run.</summary>
        private IToolbarScannerService FirstRunScanner(out string definitions)
        {
            var scanner = server.Compose("ToolbarScannerService", "FileSystemService", "ProcessService", "BrowserService",
                "RegistryService").GetExportedValue<IToolbarScannerService>();
            definitions = Path.Combine(Parts.TempFolder(), "antimalware.def");
            scanner.SetDefinitionFile(definitions);
            return scanner;
        }

        [Fact]
        public async Task FirstRun_InstallsTheEmbeddedDefaultsThatFindTheTestFile()
        {
            server.EmptyFolder("definitions");
            var scanner = FirstRunScanner(out var definitions);
            var root = Parts.TempFolder();
            var testFile = Path.Combine(root, "eicar.com");
            // The standard anti-malware test file, in two pieces so that this source is not one.
            File.WriteAllText(testFile, @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR" + "-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");

            Assert.True(await scanner.UpdateDefinitionsAsync(new Progress<string>(), CancellationToken.None));

            Assert.True(File.Exists(definitions));
            var result = (ScanResult)Assert.Single(scanner.ScanFilesystem(null, null, root, false, CancellationToken.None));
            Assert.Equal(testFile, result.Path);
            Assert.Equal("Test.EICAR", result.ThreatName);
        }

        [Fact]
        public async Task NewerDefinitionsOnTheServer_ReplaceTheLocalFile()
        {
            var newer = Path.Combine(server.EmptyFolder("definitions"), "newer.def");
            DefinitionFile.Write(newer, ToolbarScannerTests.Rules);
            var scanner = FirstRunScanner(out var definitions);
            var root = Parts.TempFolder();
            File.WriteAllText(Path.Combine(root, "bad.dll"), ToolbarScannerTests.FileMarker);

            Assert.True(await scanner.UpdateDefinitionsAsync(new Progress<string>(), CancellationToken.None));

            Assert.Equal(File.ReadAllBytes(newer), File.ReadAllBytes(definitions));
            Assert.Equal("Test.File",
                ((ScanResult)Assert.Single(scanner.ScanFilesystem(null, null, root, false, CancellationToken.None))).ThreatName);
        }
    }
}
