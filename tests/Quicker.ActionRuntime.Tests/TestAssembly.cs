// The compiled-program cache is process-wide and several tests count its entries or clear it, so
// test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
