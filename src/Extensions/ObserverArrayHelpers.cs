using System;
using System.Collections.Generic;
using ReactiveUI.Primitives.Internal;

namespace ReactiveUI.Primitives.Extensions;

/// <summary>
/// Array helpers for thread-safe subscription management with zero-allocation fast paths.
/// </summary>
public static class ObserverArrayHelpers
{
    /// <summary>
    /// Broadcasts to all observers without allocating.
    /// </summary>
    /// <typeparam name="T">The type of the value to broadcast.</typeparam>
    /// <param name="observers">The observer array to broadcast to.</param>
    /// <param name="value">The value to broadcast to all observers.</param>
    public static void Broadcast<T>(IObserver<T>[] observers, T value)
    {
        if (observers.Length == 0)
        {
            return;
        }

        for (var i = 0; i < observers.Length; i++)
        {
            // An exception from one observer stops delivery to the rest.
            observers[i].OnNext(value);
        }
    }

    /// <summary>
    /// Removes an observer from the array without allocating unless necessary.
    /// </summary>
    /// <typeparam name="T">The type of the values observed.</typeparam>
    /// <param name="current">The current observer array.</param>
    /// <param name="observer">The observer to remove.</param>
    /// <param name="empty">The canonical empty array for EmptySubscription.</param>
    /// <returns>The new array, or null if observer not found.</returns>
    public static IObserver<T>[]? RemoveOrNull<T>(IObserver<T>[] current, IObserver<T> observer, IObserver<T>[] empty)
    {
        // Array.IndexOf matches by Equals, so only the first matching entry is removed; with
        // duplicates, later copies remain. A null result tells the caller nothing changed, so it
        // can skip replacing its array.
        var index = Array.IndexOf(current, observer);
        if (index < 0)
        {
            return null; // Not found
        }

        // Returning the shared empty array instead of allocating lets callers detect the
        // no-subscriber state by reference, e.g. for EmptySubscription.
        if (current.Length == 1)
        {
            return empty; // Last observer
        }

        // Example: removing index 1 from [a, b, c] copies a, then shifts c down, giving [a, c].
        // The input array is never modified, so readers holding it still see a consistent
        // snapshot.
        var newArray = new IObserver<T>[current.Length - 1];
        for (var i = 0; i < index; i++)
        {
            newArray[i] = current[i];
        }

        for (var i = index + 1; i < current.Length; i++)
        {
            newArray[i - 1] = current[i];
        }

        return newArray;
    }

    /// <summary>
    /// Performance hack for when you know you're going to be enumerating once.
    /// </summary>
    /// <typeparam name="T">The type of the elements in the source enumerable.</typeparam>
    /// <param name="observer">The observer.</param>
    /// <param name="source">The source enumerable.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="observer"/> or <paramref name="source"/> is null.</exception>
    public static void FastForEach<T>(IObserver<T> observer, IEnumerable<T> source)
    {
        ArgumentExceptionHelper.ThrowIfNull(observer, nameof(observer));
        ArgumentExceptionHelper.ThrowIfNull(source, nameof(source));

        // Indexed loops over known list types avoid allocating a boxed enumerator. Array is tested
        // first because it also implements IList<T>.
        if (source is T[] arr)
        {
            for (var i = 0; i < arr.Length; ++i)
            {
                observer.OnNext(arr[i]);
            }

            return;
        }

        if (source is List<T> list)
        {
            // Count is re-read each pass, so an observer that adds to or removes from the list
            // during OnNext changes how many items are sent instead of throwing, as foreach would
            // for List<T>.
            for (var i = 0; i < list.Count; ++i)
            {
                observer.OnNext(list[i]);
            }

            return;
        }

        if (source is IList<T> iList)
        {
            for (var i = 0; i < iList.Count; ++i)
            {
                observer.OnNext(iList[i]);
            }

            return;
        }

        if (source is IReadOnlyList<T> iReadOnlyList)
        {
            for (var i = 0; i < iReadOnlyList.Count; ++i)
            {
                observer.OnNext(iReadOnlyList[i]);
            }

            return;
        }

        foreach (var e in source)
        {
            observer.OnNext(e);
        }
    }

    /// <summary>
    /// Enumerates all of the events in a collection and forwards them to the observer.
    /// </summary>
    /// <typeparam name="T">The type of the values to observe.</typeparam>
    /// <param name="observer">The observer.</param>
    /// <param name="events">The collection of events.</param>
    public static void OnNext<T>(IObserver<T> observer, params T[] events)
    {
        ArgumentExceptionHelper.ThrowIfNull(observer, nameof(observer));
        ArgumentExceptionHelper.ThrowIfNull(events, nameof(events));

        for (var i = 0; i < events.Length; i++)
        {
            observer.OnNext(events[i]);
        }
    }
}
