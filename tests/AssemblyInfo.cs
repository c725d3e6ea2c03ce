// The tests drive Windows Forms windows, which one thread at a time may do under Mono: test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
