using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ReactiveUI.Primitives.Advanced;

/// <summary>Factory helpers for the concrete <see cref="GroupBySignal{TSource, TKey, TGroup}"/> type.</summary>
public static class GroupBySignal
{
    /// <summary>Groups the source by payload key selector without projection allocations.</summary>
    /// <typeparam name="TSource">The source element type.</typeparam>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <param name="source">The source sequence.</param>
    /// <param name="keySelector">The key selector function.</param>
    /// <returns>A concrete grouper value.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static GroupBySignal<TSource, TKey, TSource> Create<TSource, TKey>(
        IObservable<TSource> source,
        Func<TSource, TKey> keySelector) =>
        new(source, keySelector, static value => value, null, 0);

    /// <summary>Groups the source with a custom comparer equality contract.</summary>
    /// <typeparam name="TSource">The source element type.</typeparam>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <param name="source">The source sequence.</param>
    /// <param name="keySelector">The key selector function.</param>
    /// <param name="comparer">The equality comparer.</param>
    /// <returns>A concrete grouper value.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static GroupBySignal<TSource, TKey, TSource> Create<TSource, TKey>(
        IObservable<TSource> source,
        Func<TSource, TKey> keySelector,
        IEqualityComparer<TKey>? comparer) =>
        new(source, keySelector, static value => value, comparer, 0);

    /// <summary>Groups the source by payload key selector with pre-sized dictionary allocations.</summary>
    /// <typeparam name="TSource">The source element type.</typeparam>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <param name="source">The source sequence.</param>
    /// <param name="keySelector">The key selector function.</param>
    /// <param name="capacity">The initial capacity for the internal dictionaries.</param>
    /// <returns>A concrete grouper value.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static GroupBySignal<TSource, TKey, TSource> Create<TSource, TKey>(
        IObservable<TSource> source,
        Func<TSource, TKey> keySelector,
        int capacity) =>
        new(source, keySelector, static value => value, null, capacity);

    /// <summary>Groups the source with a custom comparer equality contract and pre-sized dictionary allocations.</summary>
    /// <typeparam name="TSource">The source element type.</typeparam>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <param name="source">The source sequence.</param>
    /// <param name="keySelector">The key selector function.</param>
    /// <param name="capacity">The initial capacity for the internal dictionaries.</param>
    /// <param name="comparer">The equality comparer.</param>
    /// <returns>A concrete grouper value.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static GroupBySignal<TSource, TKey, TSource> Create<TSource, TKey>(
        IObservable<TSource> source,
        Func<TSource, TKey> keySelector,
        int capacity,
        IEqualityComparer<TKey>? comparer) =>
        new(source, keySelector, static value => value, comparer, capacity);
}
