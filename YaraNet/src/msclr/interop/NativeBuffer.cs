/*
 * Frees a native buffer through NativeMethods.FreeMemory, either on Dispose or from the finalizer
 * when Dispose is never called.
 */
using System;

namespace msclr.interop
{
	// frees its native buffer on close.
	internal class NativeBuffer : context_node_base, IDisposable
	{
		private unsafe sbyte* _ptr;

		~NativeBuffer()
		{
			Dispose(false);
		}

		private unsafe void FreeBuffer()
		{
			NativeMethods.FreeMemory((void*)_ptr);
			_ptr = null;
		}

		protected virtual void Dispose(bool disposing)
		{
			FreeBuffer();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
