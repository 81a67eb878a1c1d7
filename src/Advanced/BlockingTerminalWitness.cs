using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ReactiveUI.Primitives.Advanced;

/// <summary>
/// A blocking terminal witness for converting observable terminal states into synchronous signals.
/// </summary>
/// <typeparam name="T">The type of the elements in the sequence.</typeparam>
/// <param name="done">The event used to signal when a terminal state is reached.</param>
/// <remarks>
/// <para>
/// It captures any error that occurs in the observable chain and stores it in the Error property before signaling completion.
/// </para>
/// </remarks>
[DebuggerDisplay("BlockingTerminalWitness: Error = {Error}")]
public sealed class BlockingTerminalWitness<T>(ManualResetEventSlim done) : IObserver<T>
{
    /// <summary>
    /// Gets the exception that occurred, if any, during the observation.
    /// </summary>
    public Exception? Error { get; private set; }

    /// <inheritdoc />
    public void OnNext(T value)
    {
        // no-op
    }

    /// <inheritdoc />
    public void OnError(Exception error)
    {
        // The error is stored before the event is set, so a thread woken by the wait sees it; a
        // completed stream leaves it null.
        Error = error;
        // Completion and error both set the same event, so a waiter checks Error to tell them
        // apart.
        done.Set();
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void OnCompleted() => done.Set();
}
