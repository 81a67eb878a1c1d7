using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI.Primitives.Extensions;

namespace ReactiveUI.Primitives.Advanced;

/// <summary>
/// One group of a <see cref="GroupBySignal{TSource, TKey, TGroup}"/>: a hot observable that passes
/// each value to the observers subscribed to it at that moment.
/// </summary>
/// <typeparam name="TKey">The key type.</typeparam>
/// <typeparam name="TElement">The element type.</typeparam>
/// <param name="key">The key shared by the group's values.</param>
internal sealed class GroupedSignal<TKey, TElement>(TKey key) : IGroupedObservable<TKey, TElement>
{
    /// <summary>
    /// Serializes changes to the observer list; senders read the list without it.
    /// </summary>
    private readonly Lock _gate = new();

    /// <summary>
    /// The current observers, replaced as a whole on each change so senders see a stable snapshot.
    /// </summary>
    private CopyOnWriteList<IObserver<TElement>> _observers = CopyOnWriteList<IObserver<TElement>>.Empty;

    /// <inheritdoc />
    public TKey Key => key;

    /// <inheritdoc />
    public IDisposable Subscribe(IObserver<TElement> observer)
    {
        lock (_gate)
        {
            _observers = _observers.Add(observer);
        }

        // Disposing removes this observer only; Disposable.Create runs the removal once.
        return Disposable.Create(() =>
        {
            lock (_gate)
            {
                _observers = _observers.Remove(observer);
            }
        });
    }

    /// <summary>
    /// Passes a value to the current observers.
    /// </summary>
    /// <param name="value">The value.</param>
    internal void OnNext(TElement value) => ObserverArrayHelpers.Broadcast(Volatile.Read(ref _observers).Items, value);

    /// <summary>
    /// Sends the error to the current observers.
    /// </summary>
    /// <param name="error">The error.</param>
    internal void OnError(Exception error)
    {
        foreach (var observer in Volatile.Read(ref _observers).Items)
        {
            observer.OnError(error);
        }
    }

    /// <summary>
    /// Completes the current observers.
    /// </summary>
    internal void OnCompleted()
    {
        foreach (var observer in Volatile.Read(ref _observers).Items)
        {
            observer.OnCompleted();
        }
    }
}
