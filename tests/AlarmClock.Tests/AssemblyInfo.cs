using Xunit;

// the app keeps static state (MyGlobals, Session, Mvx), so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]
