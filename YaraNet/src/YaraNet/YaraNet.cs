/*
 * Manages the native engine's lifecycle and gathers scan results. Initialize must succeed before
 * any scan: it throws a YaraException named after the status when the native call returns anything
 * other than Ok. Shutdown returns the native status instead of throwing, and ThreadCleanup
 * releases the calling thread's native state. During a scan, YaraScanResult receives the engine's
 * callbacks: each matching rule becomes a YaraRule and sets IsMatch, and the finish callback sets
 * ScanComplete.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace YaraNet
{
	public sealed class Yara
	{
		public static void Initialize()
		{
			YaraStatusCodes status = (YaraStatusCodes)NativeMethods.yr_initialize();
			if (status != YaraStatusCodes.Ok)
			{
				throw new YaraException(status);
			}
		}

		public static void ThreadCleanup()
		{
			NativeMethods.yr_finalize_thread();
		}

		public static YaraStatusCodes Shutdown()
		{
			return (YaraStatusCodes)NativeMethods.yr_finalize();
		}
		
	}

	public partial class YaraRule 
	{
		public List<string> Tags { get; set; }
		public Dictionary<string, string> Metadata { get; set; }
		public List<string> Strings { get; set; }
		public string Identifier { get; set; }
		public string Namespace { get; set; }

		/// <summary>
		/// Reads through a raw native rule pointer, so the pointer must still be valid when this
		/// runs.
		/// </summary>
		public unsafe YaraRule(_YR_RULE* rule)
		{ 
			// The lists and Identifier start empty rather than null, so readers of a rule never
			// meet null in these members.
			this.Strings = new List<string>();
			this.Tags = new List<string>();
			this.Metadata = new Dictionary<string, string>();
			this.Identifier = string.Empty;

			parseRule(rule);
		}

	}

	public class YaraScanResult 
	{
		public bool IsMatch { get; set; }
		public bool ScanComplete { get; set; }
		public List<YaraRule> Rules { get; set; }
		public List<string> Modules { get; set; }

		public YaraScanResult()
		{
			IsMatch = false;
			Modules = new List<string>();
			Rules = new List<YaraRule>();
		}

		internal unsafe void ProcessRuleMatching(_YR_RULE* rule)
		{
			// One match is enough to set IsMatch, and nothing in this class sets it back to false.
			IsMatch = true;
			Rules.Add(new YaraRule(rule));
		}


		internal unsafe void ProcessRuleNotMatching(_YR_RULE *rule)
		{
			
		}

		internal unsafe void ProcessModuleImport(_YR_MODULE_IMPORT *module)
		{

		}

		internal void ProcessScanFinished()
		{
			ScanComplete = true;
		}
	}

	public class YaraException : Exception
	{
		public YaraException(string message, YaraStatusCodes statusCode) :
			base(message)
		{
		}

		public YaraException(YaraStatusCodes statusCode)
			: base(statusCode.ToString())
		{

		}

		public YaraException() { }
	}
}
