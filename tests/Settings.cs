using Xunit;

// The programs write their result and .lp files into the working directory, which tests change.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
