/*
 * Runs each public job the way a caller would use it. Covered are `Observables.Return`, grouping
 * with `GroupBySignal`, the blocking witnesses that set a `ManualResetEventSlim` when the source
 * ends, error capture, `CopyOnWriteList`, and the `ObserverArrayHelpers` loops. `Recorder` writes
 * every signal into one string list, and `InternalRuleTests` uses it as well, so the order of
 * values, errors and completions can be asserted in a single comparison.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Primitives.Advanced;
using ReactiveUI.Primitives.Extensions;

namespace Primitives.Tests;

/// <summary>One test per public job, through the API as a caller uses it.</summary>
public class PublicJobTests
{
    /// <summary>An observer that writes each signal into <paramref name="log"/>.</summary>
    internal static IObserver<T> Recorder<T>(List<string> log) =>
        Observer.Create<T>(value => log.Add($"{value}"), error => log.Add("E:" + error.Message), () => log.Add("C"));

    [Fact]
    public void Return_passes_its_value_then_completes()
    {
        var log = new List<string>();
        // Both the value and the completion arrive during Subscribe, so the log can be checked
        // right away.
        Observables.Return(7).Subscribe(Recorder<int>(log));
        Assert.Equal(["7", "C"], log);
    }

    [Fact]
    public void GroupBy_groups_words_in_arrival_order_and_completes_them()
    {
        var log = new List<string>();
        // Groups are keyed by first letter and each group is emitted before its first value, so
        // subscribing inside the handler still catches that value. When the source completes, the
        // three groups complete before the outer "done".
        GroupBySignal.Create(new[] { "ant", "bee", "asp", "cat", "bat" }.ToObservable(), (string word) => word[0]).Subscribe(
            group =>
            {
                log.Add($"key {group.Key}");
                group.Subscribe(Recorder<string>(log));
            },
            () => log.Add("done"));
        Assert.Equal(["key a", "ant", "key b", "bee", "asp", "key c", "cat", "bat", "C", "C", "C", "done"], log);
    }

    [Fact]
    public void GroupBy_with_a_comparer_puts_equal_keys_in_one_group()
    {
        var groups = new List<List<string>>();
        // The ignore-case comparer puts "a" and "A" into one group, so only two groups are
        // created.
        GroupBySignal.Create(new[] { "a", "A", "b" }.ToObservable(), (string s) => s, StringComparer.OrdinalIgnoreCase).Subscribe(group =>
        {
            groups.Add([]);
            // `groups[^1]` is the list just added, so each group fills its own list.
            group.Subscribe(groups[^1].Add);
        });
        Assert.Equal([["a", "A"], ["b"]], groups);
    }

    [Fact]
    public void GroupBy_sends_a_throwing_key_selector_to_every_group_and_the_observer_once()
    {
        var log = new List<string>();
        var source = new Subject<string>();
        // "x" reaches its group. The empty string makes the key selector throw, and the error goes
        // to that group ("E:bad") and then once to the outer observer. After that "y" is ignored
        // and the source is unsubscribed.
        GroupBySignal.Create(source, (string s) => s.Length == 0 ? throw new InvalidOperationException("bad") : s[0])
            .Subscribe(group => group.Subscribe(Recorder<string>(log)), error => log.Add("outer " + error.Message));
        source.OnNext("x");
        source.OnNext("");
        source.OnNext("y");
        Assert.Equal(["x", "E:bad", "outer bad"], log);
        Assert.False(source.HasObservers);
    }

    [Fact]
    public void GroupBy_disposal_stops_delivery_and_a_group_subscription_removes_its_observer_only()
    {
        var first = new List<string>();
        var second = new List<string>();
        var source = new Subject<int>();
        var groups = new List<IGroupedObservable<bool, int>>();
        // Keys are i > 0, so 1 opens the true group. Neither recorder is attached yet, so neither
        // sees the value 1.
        var subscription = GroupBySignal.Create(source, (int i) => i > 0, 4).Subscribe(groups.Add);
        source.OnNext(1);
        var firstSubscription = groups[0].Subscribe(Recorder<int>(first));
        groups[0].Subscribe(Recorder<int>(second));
        source.OnNext(2);
        // Disposing one group subscription removes only that observer, so the second recorder
        // still receives 3.
        firstSubscription.Dispose();
        source.OnNext(3);
        // Disposing the outer subscription also stops delivery to existing groups: 4 never
        // arrives, -1 opens no new group, and the source loses its observer.
        subscription.Dispose();
        source.OnNext(4);
        source.OnNext(-1);
        Assert.Equal(["2"], first);
        Assert.Equal(["2", "3"], second);
        Assert.Single(groups);
        Assert.False(source.HasObservers);
    }

    [Fact]
    public void BlockingValueWitness_keeps_the_last_value_and_is_released_by_completion_or_error()
    {
        using var completed = new ManualResetEventSlim();
        // The event is set when the source completes, and Result keeps the last value, which is 2.
        var witness = new BlockingValueWitness<int>(completed);
        new[] { 1, 2 }.ToObservable().Subscribe(witness);
        Assert.True(completed.IsSet);
        Assert.Equal(2, witness.Result);

        using var faulted = new ManualResetEventSlim();
        // An error sets the event just as completion does.
        Observable.Throw<int>(new InvalidOperationException()).Subscribe(new BlockingValueWitness<int>(faulted));
        Assert.True(faulted.IsSet);
    }

    [Fact]
    public void ToEnumerable_gives_all_values_rethrows_the_error_and_rejects_null()
    {
        // Returns every value, rethrows the very same error instance, and rejects a null source
        // with the parameter name "source".
        Assert.Equal([1, 2, 3], BlockingValueWitness<int>.ToEnumerable(Observable.Range(1, 3)));

        var error = new InvalidOperationException("boom");
        Assert.Same(error, Assert.Throws<InvalidOperationException>(() => BlockingValueWitness<int>.ToEnumerable(Observable.Throw<int>(error))));
        Assert.Equal("source", Assert.Throws<ArgumentNullException>(() => BlockingValueWitness<int>.ToEnumerable(null!)).ParamName);
    }

    [Fact]
    public void BlockingTerminalWitness_is_released_by_completion_or_error_and_keeps_the_error()
    {
        using var completed = new ManualResetEventSlim();
        // After completion Error is null; after a fault it holds the exact exception that was
        // sent.
        var witness = new BlockingTerminalWitness<int>(completed);
        Observable.Range(1, 2).Subscribe(witness);
        Assert.True(completed.IsSet);
        Assert.Null(witness.Error);

        using var faulted = new ManualResetEventSlim();
        var error = new InvalidOperationException();
        var faultWitness = new BlockingTerminalWitness<int>(faulted);
        Observable.Throw<int>(error).Subscribe(faultWitness);
        Assert.True(faulted.IsSet);
        Assert.Same(error, faultWitness.Error);
    }

    [Fact]
    public void SubscribeGetError_returns_the_error_or_null()
    {
        var error = new InvalidOperationException();
        // Returns the source's error, or null when the source completes.
        Assert.Same(error, ErrorCaptureWitness<int>.SubscribeGetError(Observable.Throw<int>(error)));
        Assert.Null(ErrorCaptureWitness<int>.SubscribeGetError(Observable.Range(1, 2)));
    }

    [Fact]
    public void CopyOnWriteList_adds_removes_and_finds_items()
    {
        // Each Add returns a new list. IndexOf gives -1 for a missing item, removing a missing
        // item returns the same instance, and removing the last item returns the shared Empty.
        var list = CopyOnWriteList<string>.Empty.Add("a").Add("b").Add("c").Add("d");
        Assert.Equal(["a", "b", "c", "d"], list.Items);
        Assert.Equal(2, list.IndexOf("c"));
        Assert.Equal(-1, list.IndexOf("z"));
        Assert.Equal(["a", "c", "d"], list.Remove("b").Items);
        Assert.Same(list, list.Remove("z"));
        Assert.Same(CopyOnWriteList<string>.Empty, CopyOnWriteList<string>.Empty.Add("a").Remove("a"));
    }

    [Fact]
    public void ObserverArrayHelpers_broadcast_and_remove()
    {
        var log = new List<string>();
        IObserver<int> a = Recorder<int>(log), b = Recorder<int>(log), c = Recorder<int>(log);
        // Broadcast sends the value to each observer in the array, in order.
        ObserverArrayHelpers.Broadcast([a, b], 5);
        Assert.Equal(["5", "5"], log);

        IObserver<int>[] empty = [];
        // `RemoveOrNull` returns a copy without the item, returns the given empty array when
        // nothing is left, and returns null when the item is not present.
        Assert.Equal([a, c], ObserverArrayHelpers.RemoveOrNull([a, b, c], b, empty));
        Assert.Same(empty, ObserverArrayHelpers.RemoveOrNull([a], a, empty));
        Assert.Null(ObserverArrayHelpers.RemoveOrNull([a], b, empty));
    }

    [Fact]
    public void ObserverArrayHelpers_forward_every_kind_of_sequence_and_reject_null()
    {
        var log = new List<string>();
        var observer = Recorder<int>(log);
        // Arrays, lists and lazy sequences all forward their items in order, and `OnNext` forwards
        // its params values the same way.
        ObserverArrayHelpers.FastForEach(observer, new[] { 1, 2 });
        ObserverArrayHelpers.FastForEach(observer, new List<int> { 3 });
        ObserverArrayHelpers.FastForEach(observer, Enumerable.Range(4, 2).Where(i => i > 0));
        ObserverArrayHelpers.OnNext(observer, 6, 7);
        Assert.Equal(["1", "2", "3", "4", "5", "6", "7"], log);

        // Each null argument is rejected with its own parameter name.
        Assert.Equal("observer", Assert.Throws<ArgumentNullException>(() => ObserverArrayHelpers.FastForEach(null!, new[] { 1 })).ParamName);
        Assert.Equal("source", Assert.Throws<ArgumentNullException>(() => ObserverArrayHelpers.FastForEach(observer, null!)).ParamName);
        Assert.Equal("events", Assert.Throws<ArgumentNullException>(() => ObserverArrayHelpers.OnNext(observer, null!)).ParamName);
    }
}
