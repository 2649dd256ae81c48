/*
 * Keeps a list of objects and disposes each one that implements IDisposable when the context is
 * disposed; other entries are skipped.
 */
using System;
using System.Collections.Generic;

namespace msclr.interop
{
	// Disposes every IDisposable on its cleanup list when it is disposed.
	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		public marshal_context()
		{
		}

		private void do_cleanup()
		{
			LinkedList<object>.Enumerator iter = _clean_up_list.GetEnumerator();
			while (iter.MoveNext())
			{
				IDisposable id = iter.Current as IDisposable;
				if (id != null)
				{
					id.Dispose();
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Cleanup runs only when disposing is true. This class declares no finalizer, so
			// nothing is cleaned up if Dispose is never called.
			if (disposing)
			{
				do_cleanup();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
