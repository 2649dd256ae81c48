/*
 * Copies a managed string into unmanaged memory as UTF-16 and writes that pointer into the
 * caller's slot. The memory is freed on Dispose, or by the finalizer if Dispose is never called.
 */
using System;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	// a context node for conversions from String to wchar_t*
	internal class UnicodeStringHolder : context_node_base, IDisposable
	{
		private IntPtr _ip;

		public unsafe UnicodeStringHolder(char** _to_object, string _from_object)
		{
			// The caller's pointer refers to this holder's allocation, so it dangles once the
			// holder is disposed.
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
		}

		~UnicodeStringHolder()
		{
			Dispose(false);
		}

		private void ReleaseString()
		{
			// A null string gives IntPtr.Zero from StringToHGlobalUni, so there is nothing to
			// free.
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
				_ip = IntPtr.Zero;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			ReleaseString();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
