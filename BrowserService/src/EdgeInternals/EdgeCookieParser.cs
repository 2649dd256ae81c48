/*
 * Reads and edits the cookie text files of Edge (the WinINet cookie format, as Internet Explorer
 * writes it). Each cookie is a record of lines ending with a line "*": name, value, host/path,
 * flags, expiry (low, high), creation (low, high), as decimal halves of FILETIMEs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Optimizer.Infrastructure.Contracts.Services;

namespace BrowserService.EdgeInternals
{
    internal static class EdgeCookieParser
    {
        private const string RecordEnd = "*";
        private const int RecordFields = 8;

        /// <summary>
        /// The cookies of one cookie file; ProfileName is the file, ItemId the cookie's creation time.
        /// </summary>
        public static IEnumerable<BrowserCookieItem> ParseCookieFile(string txtFile)
        {
            return ReadRecords(txtFile).Select(record => new BrowserCookieItem
            {
                Browser = BrowserType.Edge,
                ProfileName = txtFile,
                Name = record[0],
                Url = record[2],
                ItemId = GetCreationTime(record).ToString(),
                Timestamp = DateTime.FromFileTime(GetCreationTime(record)),
                IsSelected = true
            }).ToList();
        }

        /// <summary>
        /// Removes the cookie from its file (the file goes when no cookie is left in it).
        /// </summary>
        /// <returns>true if the cookie was found and removed.</returns>
        public static bool RemoveItemFromCookieFile(string profileName, BrowserCookieItem item)
        {
            if (!File.Exists(profileName))
                return false;

            var records = ReadRecords(profileName);
            var kept = records.Where(record => record[0] != item.Name || record[2] != item.Url ||
                                               GetCreationTime(record).ToString() != item.ItemId).ToList();

            if (kept.Count == records.Count)
                return false;

            if (kept.Count == 0)
                File.Delete(profileName);
            else
                File.WriteAllText(profileName, string.Concat(kept.Select(record => string.Join("\n", record) + "\n" + RecordEnd + "\n")));

            return true;
        }

        private static List<string[]> ReadRecords(string file)
        {
            var records = new List<string[]>();
            var record = new List<string>();

            foreach (var line in File.ReadAllLines(file))
            {
                if (line != RecordEnd)
                {
                    record.Add(line);
                    continue;
                }

                if (record.Count >= RecordFields)
                    records.Add(record.ToArray());

                record = new List<string>();
            }

            return records;
        }

        private static long GetCreationTime(string[] record)
        {
            return (long)(((ulong)uint.Parse(record[7]) << 32) | uint.Parse(record[6]));
        }
    }
}
