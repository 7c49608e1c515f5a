using System;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
  /// <summary>
  /// The module's start-up context: a string root holding the message of the stage under way.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct LanguageSupport
  {
  }

  internal static class Progress
  {
    internal enum State
    {
      NotStarted,
      Started,
      Completed,
    }
  }

  internal static class ThisModule
  {
  }

  /// <summary>
  /// Thrown when the module fails to start; a failure of the clean-up after it is kept as the nested
  /// exception.
  /// </summary>
  public class ModuleLoadException : Exception
  {
    public ModuleLoadException(string message, Exception innerException, Exception nestedException = null) : base(message, innerException) => NestedException = nestedException;

    public Exception NestedException { get; }
  }
}
