using Xunit;

// The module keeps its state in singletons (configuration, event bus, keyboard, logger): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
