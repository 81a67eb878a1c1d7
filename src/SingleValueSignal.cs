using System.Reactive.Disposables;
using ReactiveUI.Primitives.Core.Internal;

namespace ReactiveUI.Primitives;

/// <summary>
/// A cold observable that passes one value to each subscriber and then completes.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
/// <param name="value">The value given to every subscriber.</param>
internal sealed class SingleValueSignal<T>(T value) : IObservable<T>
{
    /// <inheritdoc />
    public IDisposable Subscribe(IObserver<T> observer)
    {
        // Everything happens during Subscribe, so there is nothing left for the subscription to
        // release.
        SinkTerminal.Complete(observer, value, null);
        return Disposable.Empty;
    }
}
