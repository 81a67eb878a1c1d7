/*
 * Checks the internal rules the operators are built on. `UnaryWitnessSlot` lets only the first end
 * signal through and releases its cleanup once. Throwing user delegates become faults, while fatal
 * and observer exceptions escape. `SelectManyThenStageHelper` subscribes inner stages against a
 * shared `DisposableSet` and an active counter. Each test drives these helpers directly, with the
 * `Recorder` from `PublicJobTests` flattening values, "E:" errors and "C" into one string log, so
 * a single list assertion checks both content and order.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Primitives.Advanced;
using ReactiveUI.Primitives.Core.Internal;
using ReactiveUI.Primitives.Disposables;
using ReactiveUI.Primitives.Extensions.Internal;
using static Primitives.Tests.PublicJobTests;

namespace Primitives.Tests;

/// <summary>The internal rules that the operators rest on.</summary>
public class InternalRuleTests
{
    [Fact]
    public void Slot_lets_only_the_first_end_signal_through_and_releases_once()
    {
        var log = new List<string>();
        var observer = Recorder<int>(log);
        var cleanup = new BooleanDisposable();
        var slot = new UnaryWitnessSlot();
        // Completion comes first, so the later Fault and Next calls must be dropped: the log holds
        // only "C" and the cleanup is disposed.
        slot.Complete(observer, cleanup);
        slot.Fault(observer, new InvalidOperationException("late"), cleanup);
        slot.NextProjected(1, 0, (v, _) => v, observer, cleanup);
        Assert.Equal(["C"], log);
        Assert.True(cleanup.IsDisposed);

        var upstream = new BooleanDisposable();
        // The second half uses the callback forms on a slot whose upstream came through Attach, so
        // the first end signal must also dispose that upstream.
        var callbacks = new UnaryWitnessSlot();
        callbacks.Attach(upstream);
        callbacks.FaultCallback(new InvalidOperationException("first"), error => log.Add(error.Message));
        callbacks.CompleteCallback(() => log.Add("second"));
        callbacks.NextCallback(1, value => log.Add("value"));
        // "C" is still in the log from the first half, so the fault callback's "first" is the only
        // new entry; the completion and value callbacks never run.
        Assert.Equal(["C", "first"], log);
        Assert.True(upstream.IsDisposed);
        Assert.True(callbacks.IsStopped);
    }

    [Fact]
    public void A_throwing_filter_projection_tap_or_evaluate_becomes_a_fault_and_delivers_nothing()
    {
        // The local function returns int, so one thrower fits every delegate shape below and
        // always throws with the message "user".
        static int Throw() => throw new InvalidOperationException("user");
        // Each case pairs one delivery entry point with a throwing delegate. The tapped forms are
        // static on `UnaryWitnessDelivery` and take a ref int flag, which each case creates fresh
        // at 0.
        var cases = new List<Action<UnaryWitnessSlot, IObserver<int>, IDisposable>>
        {
            (slot, o, c) => slot.NextFiltered(1, 0, (_, _) => Throw() > 0, o, c),
            (slot, o, c) => slot.NextProjected(1, 0, (_, _) => Throw(), o, c),
            (slot, o, c) => slot.NextFilteredProjection(1, 0, (_, _) => new ProjectedOutcome<int>(true, Throw()), o, c),
            (_, o, c) =>
            {
                var stopped = 0;
                UnaryWitnessDelivery.NextTapped(ref stopped, 1, new StateCallbackPair<int, Action<int, int>>(0, (_, _) => Throw()), o, c);
            },
            (_, o, c) =>
            {
                var stopped = 0;
                UnaryWitnessDelivery.CompleteTapped(ref stopped, () => Throw(), o, c);
            },
            (_, o, c) =>
            {
                var stopped = 0;
                // The tap throws while handling the source error, and the expected log is
                // "E:user", not "E:source", so the tap's exception is the one delivered.
                UnaryWitnessDelivery.FaultTapped(ref stopped, new InvalidOperationException("source"), _ => Throw(), o, c);
            },
        };

        foreach (var run in cases)
        {
            var log = new List<string>();
            var cleanup = new BooleanDisposable();
            // Every run gets its own log and cleanup, so a case can only pass by sending exactly
            // one fault and disposing its own cleanup.
            run(default, Recorder<int>(log), cleanup);
            Assert.Equal(["E:user"], log);
            Assert.True(cleanup.IsDisposed);
        }
    }

    [Fact]
    public void Delivery_filters_and_projects_but_lets_fatal_and_observer_exceptions_escape()
    {
        var log = new List<string>();
        var slot = new UnaryWitnessSlot();
        // With limit 2, the filter 1 > 2 is false and nothing is sent. In the next call 3 > 2
        // passes and the projection gives 3 * 2 = 6, so the log is just "6".
        slot.NextFiltered(1, 2, (v, limit) => v > limit, Recorder<int>(log), null);
        slot.NextFilteredProjection(3, 2, (v, k) => new ProjectedOutcome<int>(v > k, v * k), Recorder<int>(log), null);
        Assert.Equal(["6"], log);

        // `OutOfMemoryException` is not turned into a fault; it propagates out of the call and
        // nothing is logged.
        Assert.Throws<OutOfMemoryException>(() => slot.NextProjected<int, int, int>(1, 0, (_, _) => throw new OutOfMemoryException(), Recorder<int>(log), null));

        var cleanup = new BooleanDisposable();
        // This observer's OnNext throws. The exception propagates to the caller instead of
        // reaching its OnError, since "fault" never shows up, yet the cleanup is still disposed.
        var throwing = Observer.Create<int>(_ => throw new ArithmeticException(), error => log.Add("fault"));
        Assert.Throws<ArithmeticException>(() => slot.NextProjected(1, 0, (v, _) => v, throwing, cleanup));
        Assert.True(cleanup.IsDisposed);
        Assert.Equal(["6"], log);
    }

    [Fact]
    public void Slot_releases_a_subscription_attached_after_an_end()
    {
        var slot = new UnaryWitnessSlot();
        // Dispose counts as an end, so any subscription attached afterwards is disposed at once.
        slot.Dispose();
        var late = new BooleanDisposable();
        slot.Attach(late);
        Assert.True(late.IsDisposed);
    }

    /// <summary>
    /// Builds a stage spec whose OnNext logs the value, whose OnError logs "E:" plus the message
    /// ("null stage" for a null projection), and whose completion records the arm it receives.
    /// </summary>
    private static SelectManyThenStageSpec<List<string>, int, int> Spec(Func<int, IObservable<int>> selector, List<object> completed) =>
        new(selector, "null stage", (log, v) => log.Add($"{v}"), (log, e) => log.Add("E:" + e.Message), (_, arm) => completed.Add(arm));

    [Fact]
    public void Stage_values_reach_the_owner_and_completion_reports_the_arm()
    {
        var log = new List<string>();
        var completed = new List<object>();
        var subscriptions = new DisposableSet();
        var active = 0;
        // `Range(3, 2)` emits 3 and 4 and completes synchronously, and false marks the owner as
        // not done. Afterwards active reads 1 and the completion callback holds the arm.
        SelectManyThenStageHelper.SubscribeProjectedStage(log, 3, false, ref subscriptions, ref active, Spec(i => Observable.Range(i, 2), completed));
        Assert.Equal(["3", "4"], log);
        Assert.Equal(1, active);
        // The arm passed to completion is already disposed by the time the callback sees it.
        var arm = Assert.IsType<SelectManyThenStageArm<List<string>, int>>(Assert.Single(completed));
        Assert.True(arm.IsDisposed);
    }

    [Fact]
    public void A_null_or_throwing_projection_reaches_OnError()
    {
        var log = new List<string>();
        var subscriptions = new DisposableSet();
        var active = 0;
        // A null stage is reported with the spec's message and a thrown exception with its own
        // message; neither call raises active, which stays 0.
        SelectManyThenStageHelper.SubscribeProjectedStage(log, 1, false, ref subscriptions, ref active, Spec(_ => null!, []));
        SelectManyThenStageHelper.SubscribeProjectedStage(log, 1, false, ref subscriptions, ref active, Spec(_ => throw new InvalidOperationException("thrown"), []));
        Assert.Equal(["E:null stage", "E:thrown"], log);
        Assert.Equal(0, active);
    }

    [Fact]
    public void Nothing_subscribes_once_done_or_disposed_and_disposal_releases_live_stages()
    {
        var log = new List<string>();
        var stage = new Subject<int>();
        var subscriptions = new DisposableSet();
        var active = 0;
        // Passing true for done means the selected stage is never subscribed.
        SelectManyThenStageHelper.SubscribeProjectedStage(log, 1, true, ref subscriptions, ref active, Spec(_ => stage, []));
        Assert.False(stage.HasObservers);

        // This stage stays live: 5 is logged, and disposing the set then unsubscribes it.
        SelectManyThenStageHelper.SubscribeProjectedStage(log, 1, false, ref subscriptions, ref active, Spec(_ => stage, []));
        stage.OnNext(5);
        subscriptions.Dispose();
        Assert.False(stage.HasObservers);

        // Once the set is disposed, a new stage is not left subscribed and active is not raised
        // again, so the count stays at 1 from the second call.
        SelectManyThenStageHelper.SubscribeProjectedStage(log, 1, false, ref subscriptions, ref active, Spec(_ => stage, []));
        Assert.False(stage.HasObservers);
        Assert.Equal(["5"], log);
        Assert.Equal(1, active);
    }
}
