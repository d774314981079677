using YawGEAPI;

namespace ValraRa.Model
{
    /// <summary>
    /// Binds an arcade event to the feature it runs. Settings saves it with type names, so Feature
    /// loads back as its own type (for example SystemFeature).
    /// </summary>
    public class EventFeatureMap : IEventFeatureMap
    {
        public ARCADE_EVENT_TYPE EventId { get; set; }

        public EventFeature Feature { get; set; }
    }
}
