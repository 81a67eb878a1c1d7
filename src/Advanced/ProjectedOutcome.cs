namespace ReactiveUI.Primitives.Advanced;

/// <summary>
/// The result of a combined filter and projection: a value to deliver, or none.
/// </summary>
/// <typeparam name="TResult">The projected value type.</typeparam>
/// <param name="HasValue">Whether the value passed the filter and is delivered.</param>
/// <param name="Value">The projected value; meaningful only when <paramref name="HasValue"/> is true.</param>
internal readonly record struct ProjectedOutcome<TResult>(bool HasValue, TResult? Value);
