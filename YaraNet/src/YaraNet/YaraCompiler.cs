/*
 * Compiles YARA rule source and scans files and memory with the result. The constructor's
 * callback receives every compiler diagnostic as (file name, line, level, message); file name is
 * null for source given as text, level is 0 for an error and 1 for a warning. The rules are built
 * from the compiler at the first scan, so a compiler that was given no source scans with no rules
 * and matches nothing, while one whose source had errors throws YaraException on every scan.
 * A native status other than Ok throws YaraException named after it. Yara.Initialize must have
 * succeeded before a compiler is created.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace YaraNet
{
	public sealed unsafe class YaraCompiler : IDisposable
	{
		private IntPtr compiler;
		private IntPtr rules;
		private int errors;
		private readonly Action<string, int, int, string> errorCallback;
		// Held here for as long as libyara may call it.
		private readonly NativeMethods.YR_COMPILER_CALLBACK_FUNC nativeCallback;

		public YaraCompiler(Action<string, int, int, string> errorCallback)
		{
			this.errorCallback = errorCallback;
			Check(NativeMethods.yr_compiler_create(out compiler));
			nativeCallback = OnCompilerMessage;
			NativeMethods.yr_compiler_set_callback(compiler, nativeCallback, IntPtr.Zero);
		}

		/// <summary>
		/// Adds the rule source read from the stream (UTF-8) and closes the stream. Returns false
		/// when the source has errors, each of which went to the callback.
		/// </summary>
		public bool LoadRules(Stream stream)
		{
			string source;
			using (var reader = new StreamReader(stream))
			{
				source = reader.ReadToEnd();
			}
			// libyara aborts the process when source is added after the rules were built or
			// after a failed add, so refuse those here.
			if (rules != IntPtr.Zero || errors > 0)
				throw new InvalidOperationException("No more rules can be added to this compiler.");
			errors += NativeMethods.yr_compiler_add_string(compiler, source, null);
			return errors == 0;
		}

		public YaraScanResult ScanFile(string path, ScanFlags flags, int timeout)
		{
			var result = new YaraScanResult();
			NativeMethods.YR_CALLBACK_FUNC callback = (context, message, data, user) => OnScanMessage(result, message, data);
			Check(NativeMethods.yr_rules_scan_file(GetRules(), path, (int)flags, callback, null, timeout));
			GC.KeepAlive(callback);
			return result;
		}

		public YaraScanResult ScanMemory(byte[] buffer, int offset, int length, ScanFlags flags, int timeout)
		{
			var result = new YaraScanResult();
			NativeMethods.YR_CALLBACK_FUNC callback = (context, message, data, user) => OnScanMessage(result, message, data);
			fixed (byte* start = buffer)
			{
				Check(NativeMethods.yr_rules_scan_mem(GetRules(), start + offset, (UIntPtr)length, (int)flags, callback, null, timeout));
			}
			GC.KeepAlive(callback);
			return result;
		}

		public void Dispose()
		{
			if (rules != IntPtr.Zero)
				NativeMethods.yr_rules_destroy(rules);
			if (compiler != IntPtr.Zero)
				NativeMethods.yr_compiler_destroy(compiler);
			rules = IntPtr.Zero;
			compiler = IntPtr.Zero;
		}

		private IntPtr GetRules()
		{
			if (rules == IntPtr.Zero)
			{
				if (errors > 0)
					throw new YaraException("The rules did not compile.", YaraStatusCodes.SyntaxError);
				Check(NativeMethods.yr_compiler_get_rules(compiler, out rules));
			}
			return rules;
		}

		private void OnCompilerMessage(int level, IntPtr fileName, int line, _YR_RULE* rule, IntPtr message, IntPtr userData)
		{
			errorCallback?.Invoke(Marshal.PtrToStringAnsi(fileName), line, level, Marshal.PtrToStringAnsi(message));
		}

		private static int OnScanMessage(YaraScanResult result, int message, void* data)
		{
			switch (message)
			{
				case NativeMethods.CALLBACK_MSG_RULE_MATCHING:
					result.ProcessRuleMatching((_YR_RULE*)data);
					break;
				case NativeMethods.CALLBACK_MSG_RULE_NOT_MATCHING:
					result.ProcessRuleNotMatching((_YR_RULE*)data);
					break;
				case NativeMethods.CALLBACK_MSG_SCAN_FINISHED:
					result.ProcessScanFinished();
					break;
				case NativeMethods.CALLBACK_MSG_IMPORT_MODULE:
					result.ProcessModuleImport((_YR_MODULE_IMPORT*)data);
					break;
			}
			return NativeMethods.CALLBACK_CONTINUE;
		}

		private static void Check(int status)
		{
			if (status != (int)YaraStatusCodes.Ok)
				throw new YaraException((YaraStatusCodes)status);
		}
	}
}
