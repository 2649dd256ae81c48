/*
 * Runs registered cleanup callbacks when the app domain unloads or the process exits, and declares
 * exception types for module load failures. One static ModuleUninitializer instance subscribes to
 * both events in its private constructor. AddHandler pushes callbacks under a static lock, and the
 * unload handler runs them under the same lock. The exception classes only pass messages, inner
 * exceptions and serialization data on to System.Exception.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;

namespace CrtImplementationDetails
{
	internal class ModuleUninitializer : Stack
	{
		private static object @lock = new object();
		internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			lock (@lock)
			{
				// Prepares the delegate ahead of time, so it can run during unload without being
				// compiled at that point.
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler new_event_handler = new EventHandler(SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += new_event_handler;
			AppDomain.CurrentDomain.ProcessExit += new_event_handler;
		}

		[PrePrepareMethod]
		[SecurityCritical]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			lock (@lock)
			{
				// Enumerating a Stack yields the most recently pushed item first, so handlers
				// added as A then B run as B then A.
				foreach (EventHandler handler in this)
				{
					handler.Invoke(source, arguments);
				}
			}
		}
	}

	[Serializable]
	internal class ModuleLoadException : System.Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context) :
			base(info, context) { }

		public ModuleLoadException(string message, System.Exception innerException) :
			base(message, innerException) { }

		public ModuleLoadException(string message) :
			base(message) { }
	}

	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : System.Exception
	{
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) :
			base(info, context) { }

		public OpenMPWithMultipleAppdomainsException() { }
	}

	/// <summary>
	/// Inside this namespace this class takes the simple name Exception, which is why the other
	/// types here write System.Exception in full.
	/// </summary>
	[Serializable]
	internal class Exception : System.Exception
	{
		protected Exception(SerializationInfo info, StreamingContext context) :
			base(info, context) { }

		public Exception(string message, System.Exception innerException) :
			base(message, innerException) { }

		public Exception(string message) :
			base(message) { }
	}
}
