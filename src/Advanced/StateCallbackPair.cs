namespace ReactiveUI.Primitives.Advanced;

/// <summary>
/// A callback together with the state it is invoked with, so a static lambda can stand in for a
/// capturing closure.
/// </summary>
/// <typeparam name="TState">The state type.</typeparam>
/// <typeparam name="TCallback">The callback delegate type.</typeparam>
/// <param name="State">The state passed to the callback.</param>
/// <param name="Callback">The callback.</param>
internal readonly record struct StateCallbackPair<TState, TCallback>(TState State, TCallback Callback);
