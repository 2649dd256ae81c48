/*
 * The libyara 4.2.3 calls YaraNet makes, and the native structures it reads. They sit in the
 * global namespace, as the native declarations did in the C++/CLI original, so that both YaraNet
 * and msclr.interop reach NativeMethods by its simple name.
 */
using System;
using System.Runtime.InteropServices;

internal static unsafe class NativeMethods
{
	private const string Library = "yara";

	internal const int CALLBACK_MSG_RULE_MATCHING = 1;
	internal const int CALLBACK_MSG_RULE_NOT_MATCHING = 2;
	internal const int CALLBACK_MSG_SCAN_FINISHED = 3;
	internal const int CALLBACK_MSG_IMPORT_MODULE = 4;
	internal const int CALLBACK_CONTINUE = 0;

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate int YR_CALLBACK_FUNC(void* context, int message, void* message_data, void* user_data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void YR_COMPILER_CALLBACK_FUNC(int error_level, IntPtr file_name, int line_number, _YR_RULE* rule, IntPtr message, IntPtr user_data);

	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern int yr_initialize();

	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern int yr_finalize();

	// libyara 4.x keeps no per-thread state for the caller to release and no longer exports
	// yr_finalize_thread, so there is nothing to do here.
	internal static void yr_finalize_thread()
	{
	}

	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern int yr_compiler_create(out IntPtr compiler);

	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern void yr_compiler_destroy(IntPtr compiler);

	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern void yr_compiler_set_callback(IntPtr compiler, YR_COMPILER_CALLBACK_FUNC callback, IntPtr user_data);

	// Returns the number of errors found in the source.
	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern int yr_compiler_add_string(IntPtr compiler, string rules_string, string namespace_);

	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern int yr_compiler_get_rules(IntPtr compiler, out IntPtr rules);

	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern int yr_rules_destroy(IntPtr rules);

	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern int yr_rules_scan_mem(IntPtr rules, byte* buffer, UIntPtr buffer_size, int flags, YR_CALLBACK_FUNC callback, void* user_data, int timeout);

	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	internal static extern int yr_rules_scan_file(IntPtr rules, string filename, int flags, YR_CALLBACK_FUNC callback, void* user_data, int timeout);

	internal static void FreeMemory(void* ptr)
	{
		Marshal.FreeHGlobal((IntPtr)ptr);
	}
}

// YR_RULE of libyara 4.2.3 (48 bytes). Each reference after num_atoms is an 8-byte union of a
// pointer and an arena reference, so the offsets are fixed on 32-bit builds too.
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct _YR_RULE
{
	[FieldOffset(0)] internal int flags;
	[FieldOffset(4)] internal int num_atoms;
	[FieldOffset(8)] internal sbyte* identifier;
	// NUL-separated tag names, ended by an empty name.
	[FieldOffset(16)] internal sbyte* tags;
	[FieldOffset(24)] internal _YR_META* metas;
	[FieldOffset(32)] internal _YR_STRING* strings;
	[FieldOffset(40)] internal _YR_NAMESPACE* ns;
}

[StructLayout(LayoutKind.Explicit, Size = 32)]
internal unsafe struct _YR_META
{
	internal const int META_TYPE_STRING = 2;
	internal const int META_TYPE_BOOLEAN = 3;
	internal const int META_FLAGS_LAST_IN_RULE = 1;

	[FieldOffset(0)] internal sbyte* identifier;
	[FieldOffset(8)] internal sbyte* @string;
	[FieldOffset(16)] internal long integer;
	[FieldOffset(24)] internal int type;
	[FieldOffset(28)] internal int flags;
}

[StructLayout(LayoutKind.Explicit, Size = 56)]
internal unsafe struct _YR_STRING
{
	internal const int STRING_FLAGS_LAST_IN_RULE = 0x1000;

	[FieldOffset(0)] internal int flags;
	[FieldOffset(48)] internal sbyte* identifier;
}

[StructLayout(LayoutKind.Explicit, Size = 16)]
internal unsafe struct _YR_NAMESPACE
{
	[FieldOffset(0)] internal sbyte* name;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _YR_MODULE_IMPORT
{
	internal sbyte* module_name;
	internal void* module_data;
	internal UIntPtr module_data_size;
}
