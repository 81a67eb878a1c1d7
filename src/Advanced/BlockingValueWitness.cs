using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using ReactiveUI.Primitives.Internal;

namespace ReactiveUI.Primitives.Advanced;

/// <summary>
/// An observer which can be used to await a single value.
/// </summary>
/// <typeparam name="T">The specific observable type.</typeparam>
[DebuggerDisplay("BlockingValueWitness: Result = {Result}")]
public sealed class BlockingValueWitness<T>(ManualResetEventSlim done) : IObserver<T>
{
    /// <summary>
    /// Set on either error or completion; the error itself is dropped, so Result stays at the last
    /// value seen, or default if none arrived.
    /// </summary>
    private readonly ManualResetEventSlim _done = done;

    /// <summary>
    /// Gets the result.
    /// </summary>
    public T? Result
    {
        get;
        private set;
    }

    /// <summary>
    /// A blocking version of returning an enumerable for the observable sequence.
    /// </summary>
    /// <param name="source">The source observable sequence.</param>
    /// <returns>An enumerable with the completed observable sequence.</returns>
    public static IEnumerable<T?> ToEnumerable(IObservable<T> source)
    {
        ArgumentExceptionHelper.ThrowIfNull(source);
        List<T?> collector = [];
        Exception? error = null;
        using ManualResetEventSlim completed = new();
        // The error handler records the exception before signalling, so the wait below cannot
        // return before the error is visible; completion and error both release the wait, and a
        // source that never ends blocks forever.
        using var subscription = source.Subscribe(collector.Add, ex => { error = ex; completed.Set(); }, completed.Set);
        WaitForCompletion(completed);
        // Rethrow preserves the original stack trace; its return value is never reached but lets
        // both branches share one expression.
        return error is null ? collector : Rethrow(error, collector);
    }

    /// <summary>
    /// Handles the incoming observable value.
    /// </summary>
    /// <param name="value">The value of the observable.</param>
    public void OnNext(T value) => Result = value;

    /// <summary>
    /// Handles the on error notification.
    /// </summary>
    /// <param name="error">The exception.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void OnError(Exception error) => _done.Set();

    /// <summary>
    /// Handles the on completed event.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void OnCompleted() => _done.Set();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ExcludeFromCodeCoverage]
    private static TResult Rethrow<TResult>(Exception error, TResult fallback)
    {
        // Throw always exits here, so the return below exists only to satisfy the compiler.
        ExceptionDispatchInfo.Capture(error).Throw();
        return fallback;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ExcludeFromCodeCoverage]
    private static void WaitForCompletion(ManualResetEventSlim completed) => completed.Wait();
}
