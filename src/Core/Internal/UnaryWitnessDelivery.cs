/*
 * Gives unary operators one shared set of delivery steps built around a caller-owned int stop
 * flag, where 0 means running and any other value means stopped. Value paths only read the flag
 * and drop values once it is set. Terminal paths claim it with Interlocked.Exchange, so only the
 * first of them proceeds and none proceeds after Dispose has set it. User delegates run inside try
 * blocks that turn non-fatal exceptions into a fault through the same flag, while fatal ones
 * propagate. Final delivery and cleanup are handed to SinkTerminal, SinkDelivery and
 * SinkSubscription.
 */
using System.Runtime.CompilerServices;

using ReactiveUI.Primitives.Advanced;

namespace ReactiveUI.Primitives.Core.Internal;

internal static class UnaryWitnessDelivery
{
    /// <summary>
    /// Decides which exceptions the try blocks below catch; anything reported fatal escapes to the
    /// caller unhandled.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static bool IsFatal(Exception error) => CoreFatalExceptionHelper.IsFatal(error);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void Dispose(ref int stopped, ref IDisposable? subscription)
    {
        // The flag is raised before the subscription is released, so values or terminals arriving
        // during or after disposal find it set and are dropped.
        Volatile.Write(ref stopped, 1);
        SinkSubscription.Dispose(ref subscription);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void NextCallback<T>(ref int stopped, T value, Action<T> onNext)
    {
        // Values only read the flag and never claim it, so any number of them may pass until a
        // terminal or Dispose sets it.
        if (Volatile.Read(ref stopped) == 0)
        {
            onNext(value);
        }
    }

    internal static void TerminateCallback<TState>(
        ref int stopped,
        ref IDisposable? subscription,
        TState state,
        Action<TState> callback)
    {
        // Exchange returns the previous value: 0 means this call won the flag and runs the
        // callback, while 1 means another terminal or Dispose got there first, so nothing happens.
        if (Interlocked.Exchange(ref stopped, 1) != 0)
        {
            return;
        }

        try
        {
            callback(state);
        }
        finally
        {
            // Runs even when the callback throws, so the subscription is released once termination
            // has been claimed; the exception itself still propagates.
            SinkSubscription.Dispose(ref subscription);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void Complete<T>(ref int stopped, IObserver<T> observer, IDisposable? cleanup)
    {
        if (Interlocked.Exchange(ref stopped, 1) != 0)
        {
            return;
        }

        SinkTerminal.Complete(observer, cleanup);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void Complete<T>(ref int stopped, IObserver<T> observer, T value, IDisposable? cleanup)
    {
        if (Interlocked.Exchange(ref stopped, 1) != 0)
        {
            return;
        }

        SinkTerminal.Complete(observer, value, cleanup);
    }

    internal static void CompleteTapped<T>(ref int stopped, Action onCompleted, IObserver<T> observer, IDisposable? cleanup)
    {
        if (Interlocked.Exchange(ref stopped, 1) != 0)
        {
            return;
        }

        try
        {
            // The flag is already set here, so if onCompleted throws, the observer is faulted with
            // that exception instead of completed, and no second terminal can follow.
            onCompleted();
        }
        catch (Exception ex) when (!IsFatal(ex))
        {
            SinkTerminal.Fault(observer, ex, cleanup);
            return;
        }

        SinkTerminal.Complete(observer, cleanup);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void Fault<T>(ref int stopped, IObserver<T> observer, Exception error, IDisposable? cleanup)
    {
        if (Interlocked.Exchange(ref stopped, 1) != 0)
        {
            return;
        }

        SinkTerminal.Fault(observer, error, cleanup);
    }

    internal static void FaultTapped<T>(ref int stopped, Exception error, Action<Exception> onError, IObserver<T> observer, IDisposable? cleanup)
    {
        if (Interlocked.Exchange(ref stopped, 1) != 0)
        {
            return;
        }

        try
        {
            // If onError throws, its exception replaces the original error sent to the observer;
            // otherwise the original error is forwarded unchanged.
            onError(error);
        }
        catch (Exception ex) when (!IsFatal(ex))
        {
            SinkTerminal.Fault(observer, ex, cleanup);
            return;
        }

        SinkTerminal.Fault(observer, error, cleanup);
    }

    internal static void NextFiltered<TSource, TContext>(
        ref int stopped,
        TSource value,
        TContext context,
        Func<TSource, TContext, bool> accept,
        IObserver<TSource> observer,
        IDisposable? cleanup)
    {
        if (Volatile.Read(ref stopped) != 0)
        {
            return;
        }

        bool decision;
        try
        {
            decision = accept(value, context);
        }
        catch (Exception ex) when (!IsFatal(ex))
        {
            // A throwing predicate faults through Fault, which claims the flag, so later values
            // for this operator are dropped at the check above.
            Fault(ref stopped, observer, ex, cleanup);
            return;
        }

        if (decision)
        {
            // False drops only this one value; the sequence stays running.
            SinkDelivery.Next(observer, value, cleanup);
        }
    }

    internal static void NextProjected<TSource, TContext, TResult>(
        ref int stopped,
        TSource value,
        TContext context,
        Func<TSource, TContext, TResult> project,
        IObserver<TResult> observer,
        IDisposable? cleanup)
    {
        if (Volatile.Read(ref stopped) != 0)
        {
            return;
        }

        TResult result;
        try
        {
            result = project(value, context);
        }
        catch (Exception ex) when (!IsFatal(ex))
        {
            Fault(ref stopped, observer, ex, cleanup);
            return;
        }

        SinkDelivery.Next(observer, result, cleanup);
    }

    internal static void NextTapped<TSource, TState>(
        ref int stopped,
        TSource value,
        StateCallbackPair<TState, Action<TState, TSource>> tap,
        IObserver<TSource> observer,
        IDisposable? cleanup)
    {
        if (Volatile.Read(ref stopped) != 0)
        {
            return;
        }

        try
        {
            tap.Callback(tap.State, value);
        }
        catch (Exception ex) when (!IsFatal(ex))
        {
            Fault(ref stopped, observer, ex, cleanup);
            return;
        }

        SinkDelivery.Next(observer, value, cleanup);
    }

    internal static void NextFilteredProjection<TSource, TContext, TResult>(
        ref int stopped,
        TSource value,
        TContext context,
        Func<TSource, TContext, ProjectedOutcome<TResult>> evaluate,
        IObserver<TResult> observer,
        IDisposable? cleanup)
    {
        if (Volatile.Read(ref stopped) != 0)
        {
            return;
        }

        ProjectedOutcome<TResult> outcome;
        try
        {
            outcome = evaluate(value, context);
        }
        catch (Exception ex) when (!IsFatal(ex))
        {
            Fault(ref stopped, observer, ex, cleanup);
            return;
        }

        // HasValue false drops the element without faulting, so one evaluation both filters and
        // projects; the null-forgiving Value is read only when HasValue is true.
        if (outcome.HasValue)
        {
            SinkDelivery.Next(observer, outcome.Value!, cleanup);
        }
    }
}
