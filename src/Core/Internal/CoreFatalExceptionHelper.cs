namespace ReactiveUI.Primitives.Core.Internal;

/// <summary>
/// Tells the exceptions that no operator may turn into a fault signal.
/// </summary>
internal static class CoreFatalExceptionHelper
{
    /// <summary>
    /// Gets whether the exception leaves the process in a state that an observer cannot recover
    /// from, so it must propagate instead of being delivered as a fault.
    /// </summary>
    /// <param name="error">The exception to test.</param>
    /// <returns>True for out of memory, stack overflow, access violation and thread abort.</returns>
    internal static bool IsFatal(Exception error) =>
        error is OutOfMemoryException or StackOverflowException or AccessViolationException or ThreadAbortException;
}
