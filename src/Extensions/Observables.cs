using System;
using System.Runtime.CompilerServices;
using ReactiveUI.Primitives;

namespace ReactiveUI.Primitives.Extensions;

/// <summary>
/// A utility class for common observable operations.
/// </summary>
public static class Observables
{
    /// <summary>
    /// Signals with specified value.
    /// </summary>
    /// <typeparam name="T">Observable source type.</typeparam>
    /// <param name="value">Value to signal with.</param>
    /// <returns>Observable that provides just a single value and then completes.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IObservable<T> Return<T>(T value) => new SingleValueSignal<T>(value);
}
