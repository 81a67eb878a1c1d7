namespace ReactiveUI.Primitives.Core.Internal;

/// <summary>
/// Passes values to an observer on behalf of an operator.
/// </summary>
internal static class SinkDelivery
{
    /// <summary>
    /// Passes the value on. An observer that throws is not sent a fault: <paramref name="cleanup"/>
    /// is released and the exception goes on to the caller.
    /// </summary>
    /// <typeparam name="T">The observed type.</typeparam>
    /// <param name="observer">The observer to deliver to.</param>
    /// <param name="value">The value.</param>
    /// <param name="cleanup">What to release when the observer throws, if anything.</param>
    internal static void Next<T>(IObserver<T> observer, T value, IDisposable? cleanup)
    {
        try
        {
            observer.OnNext(value);
        }
        catch
        {
            cleanup?.Dispose();
            throw;
        }
    }
}
