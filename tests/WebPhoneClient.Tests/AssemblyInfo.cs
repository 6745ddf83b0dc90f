using Xunit;

// The program's logger, settings and front end are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
