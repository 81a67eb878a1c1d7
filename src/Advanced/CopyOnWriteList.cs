using System.Collections.Generic;
using System.Diagnostics;

namespace ReactiveUI.Primitives.Advanced;

/// <summary>
/// A copy-on-write list.
/// </summary>
/// <typeparam name="T">The item type.</typeparam>
[DebuggerDisplay("CopyOnWriteList: Count = {Items.Length}")]
public sealed class CopyOnWriteList<T>
{
    /// <summary>
    /// The empty copy-on-write list.
    /// </summary>
    public static readonly CopyOnWriteList<T> Empty = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="CopyOnWriteList{T}"/> class.
    /// </summary>
    /// <param name="data">The data.</param>
    public CopyOnWriteList(T[] data) => Items = data;

    private CopyOnWriteList() => Items = [];

    /// <summary>
    /// Gets the items.
    /// </summary>
    public T[] Items { get; }

    /// <summary>
    /// Adds a value to the end of the list.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The new list instance.</returns>
    public CopyOnWriteList<T> Add(T value)
    {
        // Each add copies the whole array, so a change costs time in proportion to the length and
        // existing readers keep the old array.
        T[] newItems = new T[Items.Length + 1];
        System.Array.Copy(Items, newItems, Items.Length);
        newItems[Items.Length] = value;
        return new CopyOnWriteList<T>(newItems);
    }

    /// <summary>
    /// Removes a specific value from the list.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The new list instance.</returns>
    public CopyOnWriteList<T> Remove(T value)
    {
        // Only the first equal item is removed; an absent value returns this same instance with no
        // copy.
        int idx = IndexOf(value);
        if (idx < 0)
        {
            return this;
        }

        int len = Items.Length;
        if (len == 1)
        {
            // Removing the last item returns the shared Empty instance rather than a new
            // zero-length array.
            return Empty;
        }

        T[] newItems = new T[len - 1];
        System.Array.Copy(Items, 0, newItems, 0, idx);
        // Shift the tail left by one; for length 4 and idx 1, items 2..3 land at 1..2.
        System.Array.Copy(Items, idx + 1, newItems, idx, len - idx - 1);
        return new CopyOnWriteList<T>(newItems);
    }

    /// <summary>
    /// Finds the index of an item.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The value of -1 if not found, otherwise the first index where the item was found.</returns>
    public int IndexOf(T value)
    {
        for (int i = 0; i < Items.Length; i++)
        {
            // Uses default equality, so null matches null and types may override Equals.
            if (EqualityComparer<T>.Default.Equals(Items[i], value))
            {
                return i;
            }
        }

        return -1;
    }
}
