using System.Reactive.Linq;
using ReactiveUI.Primitives.Core.Internal;

namespace ReactiveUI.Primitives.Advanced;

/// <summary>
/// Groups the values of a source by key; built by <see cref="GroupBySignal"/>.
/// </summary>
/// <typeparam name="TSource">The source element type.</typeparam>
/// <typeparam name="TKey">The key type.</typeparam>
/// <typeparam name="TGroup">The type of the values that the groups pass on.</typeparam>
/// <param name="source">The source sequence.</param>
/// <param name="keySelector">Gives the key of a source value.</param>
/// <param name="elementSelector">Gives the value that the group passes on.</param>
/// <param name="comparer">Tells equal keys apart; null for the default comparer.</param>
/// <param name="capacity">The initial capacity of each subscription's dictionary of groups.</param>
public sealed class GroupBySignal<TSource, TKey, TGroup>(
    IObservable<TSource> source,
    Func<TSource, TKey> keySelector,
    Func<TSource, TGroup> elementSelector,
    IEqualityComparer<TKey>? comparer,
    int capacity) : IObservable<IGroupedObservable<TKey, TGroup>>
{
    /// <inheritdoc />
    public IDisposable Subscribe(IObserver<IGroupedObservable<TKey, TGroup>> observer)
    {
        // Each subscription has its own groups and subscribes to the source once.
        var sink = new Sink(observer, keySelector, elementSelector, new(capacity, comparer));
        sink.Attach(source.Subscribe(sink));
        return sink;
    }

    /// <summary>
    /// The source observer of one subscription; disposing it releases the source.
    /// </summary>
    private sealed class Sink(
        IObserver<IGroupedObservable<TKey, TGroup>> observer,
        Func<TSource, TKey> keySelector,
        Func<TSource, TGroup> elementSelector,
        Dictionary<TKey, GroupedSignal<TKey, TGroup>> groups) : IObserver<TSource>, IDisposable
    {
        /// <summary>
        /// Holds the source subscription; its stop flag drops values after the first end signal or
        /// dispose.
        /// </summary>
        private UnaryWitnessSlot _slot;

        internal void Attach(IDisposable subscription) => _slot.Attach(subscription);

        public void Dispose() => _slot.Dispose();

        public void OnNext(TSource value) =>
            _slot.NextCallback((sink: this, value), static state => state.sink.Route(state.value));

        public void OnError(Exception error) => _slot.FaultCallback(error, Fault);

        public void OnCompleted() => _slot.CompleteCallback(Complete);

        private void Route(TSource value)
        {
            if (!TrySelect(keySelector, value, out var key))
            {
                return;
            }

            if (!groups.TryGetValue(key, out var group))
            {
                group = new(key);
                groups.Add(key, group);
                // Announced before its first value, so an observer that subscribes to the group
                // here gets that value.
                observer.OnNext(group);
            }

            if (TrySelect(elementSelector, value, out var element))
            {
                group.OnNext(element);
            }
        }

        /// <summary>
        /// Runs a selector; one that throws faults the groups and the observer instead, while an
        /// exception from an observer is not turned into a fault.
        /// </summary>
        private bool TrySelect<TResult>(Func<TSource, TResult> selector, TSource value, out TResult result)
        {
            try
            {
                result = selector(value);
                return true;
            }
            catch (Exception ex) when (!CoreFatalExceptionHelper.IsFatal(ex))
            {
                result = default!;
                OnError(ex);
                return false;
            }
        }

        private void Fault(Exception error)
        {
            foreach (var group in groups.Values)
            {
                group.OnError(error);
            }

            observer.OnError(error);
        }

        private void Complete()
        {
            foreach (var group in groups.Values)
            {
                group.OnCompleted();
            }

            observer.OnCompleted();
        }
    }
}
