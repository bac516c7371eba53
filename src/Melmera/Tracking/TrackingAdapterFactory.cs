/*
 * Maps an adapter enum value to an adapter object; the one named case and the default both return
 * a new UnityTrackingAdapter.
 */
using Melmera.Utils;

namespace Melmera.Tracking
{
    public class TrackingAdapterFactory 
    {
        public static ITrackingAdapter Instentiate(SupportedTrackingAdapters adapter)
        {
            switch (adapter)
            {
                case SupportedTrackingAdapters.UNITY_ELASTICSEARCH_TRACKING:
                default:
                    return new UnityTrackingAdapter();
            }
        }
    }
}
