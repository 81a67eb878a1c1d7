/*
 * Projects one input into an inner observable and subscribes it through an arm, using the caller's
 * shared subscription set and active count passed by ref. A selector that throws or returns null
 * is reported through the spec's error callback, and no arm is created for it.
 */
using ReactiveUI.Primitives.Disposables;

using System;
using System.Threading;

namespace ReactiveUI.Primitives.Extensions.Internal;

internal static class SelectManyThenStageHelper
{
    internal static void SubscribeProjectedStage<TOwner, TInput, TNext>(
        TOwner owner,
        TInput input,
        bool isDone,
        ref DisposableSet subscriptions,
        ref int activeCount,
        in SelectManyThenStageSpec<TOwner, TInput, TNext> spec)
    {
        // Once the outer is done or the set is disposed, the selector is not run.
        if (isDone || subscriptions.IsDisposed)
        {
            return;
        }

        IObservable<TNext>? projected;
        try
        {
            projected = spec.Selector(input);
        }
        catch (Exception error)
        {
            spec.OnError(owner, error);
            return;
        }

        if (projected is null)
        {
            spec.OnError(owner, new InvalidOperationException(spec.NullProjectionMessage));
            return;
        }

        // The count is updated atomically because it is shared by ref with the caller.
        Interlocked.Increment(ref activeCount);
        var arm = new SelectManyThenStageArm<TOwner, TNext>(owner, spec.OnNext, spec.OnError, spec.OnStageCompleted);
        subscriptions.Add(arm);
        // The projection is subscribed only if the arm is still undisposed after joining the set.
        if (!arm.IsDisposed)
        {
            arm.Attach(projected.Subscribe(arm));
        }
    }
}
