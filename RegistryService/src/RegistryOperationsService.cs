using Microsoft.Win32.SafeHandles;
using Optimizer.Infrastructure.Contracts.Services;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;

namespace RegistryService
{
  [Export(typeof(IRegistryOperationsService))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class RegistryOperationsService : IRegistryOperationsService
  {
    public DateTime GetLastWriteTime(SafeRegistryHandle key)
    {
      long lastWriteTime;
      var result = RegQueryInfoKey(key, null, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                                   IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out lastWriteTime);
      if (result != 0)
        throw new Win32Exception(result);
      return DateTime.FromFileTime(lastWriteTime);
    }

    // lpftLastWriteTime is a FILETIME: 100-nanosecond intervals since 1601-01-01 UTC, read as one 64-bit value.
    [DllImport("advapi32.dll", EntryPoint = "RegQueryInfoKeyW", CharSet = CharSet.Unicode)]
    private static extern int RegQueryInfoKey(SafeRegistryHandle hKey, System.Text.StringBuilder lpClass, IntPtr lpcchClass,
      IntPtr lpReserved, IntPtr lpcSubKeys, IntPtr lpcbMaxSubKeyLen, IntPtr lpcbMaxClassLen, IntPtr lpcValues,
      IntPtr lpcbMaxValueNameLen, IntPtr lpcbMaxValueLen, IntPtr lpcbSecurityDescriptor, out long lpftLastWriteTime);
  }
}
