using Xunit;

// The app keeps static state (Application.Current, MessagingCenter, the environment): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
