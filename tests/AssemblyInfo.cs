using Xunit;

// The parts keep their state in static classes (settings, logger, device monitor, apktool), so the
// tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
