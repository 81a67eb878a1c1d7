using System.Reactive.Disposables;

namespace ReactiveUI.Primitives.Core.Internal;

/// <summary>
/// Thread-safe once-only handling of an upstream subscription stored in a field.
/// </summary>
internal static class SinkSubscription
{
    /// <summary>
    /// Marks a field as disposed; it is never disposed itself, only compared by reference.
    /// </summary>
    private static readonly IDisposable Released = Disposable.Create(static () => { });

    /// <summary>
    /// Stores the subscription in an empty field. A field that already holds one, or that was
    /// disposed first (a source that ends during Subscribe releases it before the subscription is
    /// known), disposes the new subscription at once.
    /// </summary>
    /// <param name="field">The field holding the subscription.</param>
    /// <param name="subscription">The subscription to store.</param>
    internal static void Set(ref IDisposable? field, IDisposable subscription)
    {
        if (Interlocked.CompareExchange(ref field, subscription, null) is not null)
        {
            subscription.Dispose();
        }
    }

    /// <summary>
    /// Marks the field disposed and disposes what it held; only the first call does so.
    /// </summary>
    /// <param name="field">The field holding the subscription.</param>
    internal static void Dispose(ref IDisposable? field)
    {
        var current = Interlocked.Exchange(ref field, Released);
        if (!ReferenceEquals(current, Released))
        {
            current?.Dispose();
        }
    }
}
