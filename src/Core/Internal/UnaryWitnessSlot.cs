/*
 * Holds the per-operator stop flag and upstream subscription, and forwards each operation to
 * UnaryWitnessDelivery by ref on its own fields so those shared helpers update this slot in place.
 * Attach stores the subscription, the Next methods gate values on the flag, and the terminal
 * methods and Dispose set it, after which every later value or terminal is ignored. Because it is
 * a mutable struct, it must be used through a writable field or a reference; calling these methods
 * on a copy or on a readonly field changes only the copy.
 */
using System.Runtime.CompilerServices;

using ReactiveUI.Primitives.Advanced;

namespace ReactiveUI.Primitives.Core.Internal;

/// <summary>
/// Mutable state slot for unary linear operators; lifted to operator state records.
/// </summary>
internal struct UnaryWitnessSlot : IEquatable<UnaryWitnessSlot>
{
    /// <summary>
    /// Released by Dispose and by callback termination through SinkSubscription; Complete and Fault
    /// leave release to their cleanup argument instead.
    /// </summary>
    private IDisposable? _subscription;
    /// <summary>
    /// 0 while running; set to 1 by the first terminal call or by Dispose, and never reset.
    /// </summary>
    private int _stopped;

    internal bool IsStopped
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Volatile.Read(ref _stopped) != 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void Attach(IDisposable subscription) => SinkSubscription.Set(ref _subscription, subscription);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void Dispose() => UnaryWitnessDelivery.Dispose(ref _stopped, ref _subscription);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NextCallback<T>(T value, Action<T> onNext) =>
        UnaryWitnessDelivery.NextCallback(ref _stopped, value, onNext);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void FaultCallback(Exception error, Action<Exception> onError) =>
        UnaryWitnessDelivery.TerminateCallback(ref _stopped, ref _subscription, (onError, error),
            static state => state.onError(state.error));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void CompleteCallback(Action onCompleted) =>
        UnaryWitnessDelivery.TerminateCallback(ref _stopped, ref _subscription, onCompleted,
            static onCompleted => onCompleted());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void Complete<T>(IObserver<T> observer, IDisposable? cleanup) =>
        UnaryWitnessDelivery.Complete(ref _stopped, observer, cleanup);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void Fault<T>(IObserver<T> observer, Exception error, IDisposable? cleanup) =>
        UnaryWitnessDelivery.Fault(ref _stopped, observer, error, cleanup);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NextFiltered<TSource, TContext>(
        TSource value,
        TContext context,
        Func<TSource, TContext, bool> accept,
        IObserver<TSource> observer,
        IDisposable? cleanup) =>
        UnaryWitnessDelivery.NextFiltered(ref _stopped, value, context, accept, observer, cleanup);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NextProjected<TSource, TContext, TResult>(
        TSource value,
        TContext context,
        Func<TSource, TContext, TResult> project,
        IObserver<TResult> observer,
        IDisposable? cleanup) =>
        UnaryWitnessDelivery.NextProjected(ref _stopped, value, context, project, observer, cleanup);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NextFilteredProjection<TSource, TContext, TResult>(
        TSource value,
        TContext context,
        Func<TSource, TContext, ProjectedOutcome<TResult>> evaluate,
        IObserver<TResult> observer,
        IDisposable? cleanup) =>
        UnaryWitnessDelivery.NextFilteredProjection(ref _stopped, value, context, evaluate, observer, cleanup);

    public override readonly string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(nameof(UnaryWitnessSlot));
        builder.Append(" { ");
        // PrintMembers always returns false, so the text is always "UnaryWitnessSlot { }" whatever
        // the fields hold.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private readonly bool PrintMembers(System.Text.StringBuilder builder) => false;

    public static bool operator !=(UnaryWitnessSlot left, UnaryWitnessSlot right) => !(left == right);

    public static bool operator ==(UnaryWitnessSlot left, UnaryWitnessSlot right) => left.Equals(right);

    /// <summary>
    /// Combines both fields: a default slot hashes to 0, and a stopped slot with no subscription
    /// hashes to 0 * -1521134295 + 1 = 1.
    /// </summary>
    public override readonly int GetHashCode() => 
        ((EqualityComparer<IDisposable?>.Default.GetHashCode(_subscription) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(_stopped));

    public override readonly bool Equals(object? obj) => obj is UnaryWitnessSlot other && Equals(other);

    /// <summary>
    /// Two slots are equal when their subscriptions compare equal under the default comparer and
    /// their flags match, so two fresh slots are equal but a running slot and a stopped slot are
    /// not.
    /// </summary>
    public readonly bool Equals(UnaryWitnessSlot other) => EqualityComparer<IDisposable?>.Default.Equals(_subscription, other._subscription) && EqualityComparer<int>.Default.Equals(_stopped, other._stopped);
}
