// Groups a few words by their first letter, then reads a one-value signal back synchronously.
using System.Reactive.Linq;
using ReactiveUI.Primitives.Advanced;
using ReactiveUI.Primitives.Extensions;

string[] words = ["apple", "banana", "avocado", "cherry", "blueberry", "apricot"];
var groups = new List<(char Key, List<string> Values)>();

// The source runs to its end during Subscribe, so every group is filled when it returns.
GroupBySignal.Create(words.ToObservable(), word => word[0]).Subscribe(group =>
{
    var values = new List<string>();
    groups.Add((group.Key, values));
    group.Subscribe(values.Add);
});

foreach (var (key, values) in groups)
{
    Console.WriteLine($"{key}: {string.Join(", ", values)}");
}

var returned = BlockingValueWitness<int>.ToEnumerable(Observables.Return(42));
Console.WriteLine($"Return(42) gives: {string.Join(", ", returned)}");
