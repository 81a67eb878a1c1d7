namespace ReactiveUI.Primitives.Core.Internal;

/// <summary>
/// Sends an end signal to an observer and then releases the operator's resources.
/// </summary>
internal static class SinkTerminal
{
    /// <summary>
    /// Completes the observer, then disposes <paramref name="cleanup"/>, also when the observer throws.
    /// </summary>
    /// <typeparam name="T">The observed type.</typeparam>
    /// <param name="observer">The observer to complete.</param>
    /// <param name="cleanup">What to release afterwards, if anything.</param>
    internal static void Complete<T>(IObserver<T> observer, IDisposable? cleanup)
    {
        try
        {
            observer.OnCompleted();
        }
        finally
        {
            cleanup?.Dispose();
        }
    }

    /// <summary>
    /// Passes the last value, completes the observer, then disposes <paramref name="cleanup"/>,
    /// also when the observer throws.
    /// </summary>
    /// <typeparam name="T">The observed type.</typeparam>
    /// <param name="observer">The observer to complete.</param>
    /// <param name="value">The value sent before completion.</param>
    /// <param name="cleanup">What to release afterwards, if anything.</param>
    internal static void Complete<T>(IObserver<T> observer, T value, IDisposable? cleanup)
    {
        SinkDelivery.Next(observer, value, cleanup);
        Complete(observer, cleanup);
    }

    /// <summary>
    /// Sends the error to the observer, then disposes <paramref name="cleanup"/>, also when the
    /// observer throws.
    /// </summary>
    /// <typeparam name="T">The observed type.</typeparam>
    /// <param name="observer">The observer to fault.</param>
    /// <param name="error">The error to send.</param>
    /// <param name="cleanup">What to release afterwards, if anything.</param>
    internal static void Fault<T>(IObserver<T> observer, Exception error, IDisposable? cleanup)
    {
        try
        {
            observer.OnError(error);
        }
        finally
        {
            cleanup?.Dispose();
        }
    }
}
