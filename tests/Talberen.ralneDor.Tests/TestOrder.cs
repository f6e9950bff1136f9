using Xunit;

// The tests share the SharePoint stand-in's one farm (SPFarm.Local and its file), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
