using Xunit;

// The tests share the engine stand-in's static state: scene, singletons and pools.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
