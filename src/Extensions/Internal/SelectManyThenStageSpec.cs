using System;

namespace ReactiveUI.Primitives.Extensions.Internal;

/// <summary>
/// The per-stage projection plus the destination's reactive ports, threaded by value through
/// <see cref="SelectManyThenStageHelper.SubscribeProjectedStage"/>.
/// </summary>
/// <typeparam name="TOwner">The owner of the reactive ports — the outer subscriber.</typeparam>
/// <typeparam name="TInput">The value each stage receives.</typeparam>
/// <typeparam name="TNext">The value the projected stage emits.</typeparam>
/// <param name="Selector">The per-stage projection; executed synchronously inside the dispatching outer callback.</param>
/// <param name="NullProjectionMessage">The message of the <see cref="InvalidOperationException"/> raised when the projection returns <c>null</c>.</param>
/// <param name="OnNext">Forwards a projected value downstream.</param>
/// <param name="OnError">Forwards a failure downstream; also raised for a projection that throws or returns <c>null</c>.</param>
/// <param name="OnStageCompleted">Id-removes a projected stage that completed; <c>null</c> for operators with nothing to retain per stage.</param>
internal readonly record struct SelectManyThenStageSpec<TOwner, TInput, TNext>(
    Func<TInput, IObservable<TNext>> Selector,
    string NullProjectionMessage,
    Action<TOwner, TNext> OnNext,
    Action<TOwner, Exception> OnError,
    Action<TOwner, IDisposable>? OnStageCompleted);
