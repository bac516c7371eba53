namespace Melmera.Tracking
{
    /// <summary>
    /// Stores tracked match statistics in a data store.
    /// </summary>
    public interface ITrackingAdapter
    {
        void SendMatchStats(TrackingEntry<MatchStatistics> entry);
    }

    /// <summary>
    /// The data stores a TrackingAdapterFactory can build an adapter for.
    /// </summary>
    public enum SupportedTrackingAdapters
    {
        UNITY_ELASTICSEARCH_TRACKING = 0
    }
}
