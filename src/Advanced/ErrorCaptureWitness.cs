using System;
using System.Diagnostics;
using ReactiveUI.Primitives.Internal;

namespace ReactiveUI.Primitives.Advanced;

/// <summary>Witness-generic observer that captures the first error emitted by an observable and exposes it without invoking user error callbacks.</summary>
/// <typeparam name="T">The observed element type.</typeparam>
[DebuggerDisplay("ErrorCaptureWitness: Error = {Error}")]
public sealed class ErrorCaptureWitness<T> : IObserver<T>
{
    /// <inheritdoc cref="IObserver{T}.OnNext"/>
    public void OnNext(T value)
    {
    }

    /// <inheritdoc cref="IObserver{T}.OnError"/>
    public void OnError(Exception error)
    {
        // Only the first error is kept; any later OnError call is ignored.
        if (Error is null)
        {
            Error = error;
        }
    }

    /// <inheritdoc cref="IObserver{T}.OnCompleted"/>
    public void OnCompleted()
    {
    }

    /// <summary>Captures the error terminal, if any, from a side-effecting subscription.</summary>
    /// <param name="source">The observable to subscribe to.</param>
    /// <returns>The first error received from the source, or null.</returns>
    public static Exception? SubscribeGetError(IObservable<T> source)
    {
        ArgumentExceptionHelper.ThrowIfNull(source);

        // A fresh witness per call keeps errors from different sources apart.
        var witness = new ErrorCaptureWitness<T>();
        // The subscription is disposed on return, so only errors signalled synchronously during
        // Subscribe are captured; a later error is missed.
        using var subscription = source.Subscribe(witness);
        return witness.Error;
    }

    /// <summary>Gets the error received from the source.</summary>
    /// <returns>The error received from the first error terminal, or null.</returns>
    public Exception? Error { get; private set; }
}
