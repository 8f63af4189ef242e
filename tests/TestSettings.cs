// Tests share process-wide state (current folder, NLog configuration, stand-in data folder), so they
// run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
