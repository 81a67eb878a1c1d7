using ReactiveUI.Primitives.Core.Internal;

namespace ReactiveUI.Primitives.Extensions.Internal;

/// <summary>
/// The observer of one projected stage: forwards its values to the owner's ports and releases the
/// stage's subscription on its first end signal or on dispose.
/// </summary>
/// <typeparam name="TOwner">The owner of the reactive ports — the outer subscriber.</typeparam>
/// <typeparam name="TNext">The value the projected stage emits.</typeparam>
/// <param name="owner">The outer subscriber passed back to each port.</param>
/// <param name="onNext">Forwards a stage value downstream.</param>
/// <param name="onError">Forwards the stage's failure downstream.</param>
/// <param name="onStageCompleted">Id-removes this arm once its stage completes; <c>null</c> when there is nothing to remove.</param>
internal sealed class SelectManyThenStageArm<TOwner, TNext>(
    TOwner owner,
    Action<TOwner, TNext> onNext,
    Action<TOwner, Exception> onError,
    Action<TOwner, IDisposable>? onStageCompleted) : IObserver<TNext>, IDisposable
{
    /// <summary>
    /// Holds the inner subscription and the stop flag shared by the end signals and dispose.
    /// </summary>
    private UnaryWitnessSlot _slot;

    /// <summary>
    /// Gets a value indicating whether the arm has ended or been disposed.
    /// </summary>
    internal bool IsDisposed => _slot.IsStopped;

    /// <summary>
    /// Hands over the inner subscription; one handed over after the arm ended is released at once.
    /// </summary>
    /// <param name="subscription">The inner subscription.</param>
    internal void Attach(IDisposable subscription) => _slot.Attach(subscription);

    /// <inheritdoc />
    public void OnNext(TNext value) =>
        _slot.NextCallback((owner, onNext, value), static state => state.onNext(state.owner, state.value));

    /// <inheritdoc />
    public void OnError(Exception error) => _slot.FaultCallback(error, error => onError(owner, error));

    /// <inheritdoc />
    public void OnCompleted() => _slot.CompleteCallback(() => onStageCompleted?.Invoke(owner, this));

    /// <inheritdoc />
    public void Dispose() => _slot.Dispose();
}
