/*
 * Scan flags passed to libyara as they are: FastMode is SCAN_FLAGS_FAST_MODE, which stops
 * searching a string after its first match.
 */
using System;

namespace YaraNet
{
	[Flags]
	public enum ScanFlags
	{
		None = 0,
		FastMode = 1,
	}
}
