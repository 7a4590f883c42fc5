using Xunit;

// The program keeps its state in static classes (settings, module engine, devices, logging), so
// the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
