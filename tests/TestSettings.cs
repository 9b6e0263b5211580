using Xunit;

// SDL, the mixer and the GL context are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
