using Xunit;

// The tests share one MariaDB and the process-wide shared property groups: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
