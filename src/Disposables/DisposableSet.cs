using ReactiveUI.Primitives.Advanced;

namespace ReactiveUI.Primitives.Disposables;

/// <summary>
/// A thread-safe set of subscriptions released together; a mutable struct kept in its owner's
/// state and passed by reference.
/// </summary>
internal struct DisposableSet
{
    /// <summary>
    /// Stands in for the items once the set is disposed; compared by reference only.
    /// </summary>
    private static readonly CopyOnWriteList<IDisposable> Released = new([]);

    /// <summary>
    /// The items added so far; null until the first add. Replaced as a whole, so a reader always
    /// sees a consistent snapshot.
    /// </summary>
    private CopyOnWriteList<IDisposable>? _items;

    /// <summary>
    /// Gets a value indicating whether the set has been disposed.
    /// </summary>
    internal bool IsDisposed => ReferenceEquals(Volatile.Read(ref _items), Released);

    /// <summary>
    /// Adds an item; an item added to a disposed set is disposed at once.
    /// </summary>
    /// <param name="item">The item to add.</param>
    internal void Add(IDisposable item)
    {
        while (true)
        {
            var current = Volatile.Read(ref _items);
            if (ReferenceEquals(current, Released))
            {
                item.Dispose();
                return;
            }

            var next = (current ?? CopyOnWriteList<IDisposable>.Empty).Add(item);
            if (ReferenceEquals(Interlocked.CompareExchange(ref _items, next, current), current))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Disposes every item added so far, once; later calls do nothing.
    /// </summary>
    internal void Dispose()
    {
        var current = Interlocked.Exchange(ref _items, Released);
        if (current is null || ReferenceEquals(current, Released))
        {
            return;
        }

        foreach (var item in current.Items)
        {
            item.Dispose();
        }
    }
}
