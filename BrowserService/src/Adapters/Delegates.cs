/*
 * Delegate types for debug, error and exception logging callbacks, each taking a message string.
 */
using System;

namespace BrowserService.Adapters
{
  internal delegate void LogDebugMessage(string message);
  internal delegate void LogErrorMessage(string message);
  internal delegate void LogExceptionMessage(string message, Exception e);
}
