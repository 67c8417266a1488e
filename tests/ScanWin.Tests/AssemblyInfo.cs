using Xunit;

// The program's singletons (Options, DataStore, Serilogger, DiscoveredDevicesModel) are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
