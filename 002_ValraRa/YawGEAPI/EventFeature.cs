using System;
using Newtonsoft.Json;

namespace YawGEAPI
{
    /// <summary>
    /// Something an arcade button can run.
    /// </summary>
    public interface EventFeature
    {
        void Invoke();
    }

    /// <summary>
    /// Binds an arcade event to the feature it runs.
    /// </summary>
    public interface IEventFeatureMap
    {
        ARCADE_EVENT_TYPE EventId { get; }
        EventFeature Feature { get; }
    }

    /// <summary>
    /// A feature a plug-in offers. Action is set by the plug-in and is not saved, so a loaded
    /// feature does nothing until the plug-in sets it again.
    /// </summary>
    public class PluginFeature : EventFeature
    {
        public string Name { get; set; }

        [JsonIgnore]
        public Action Action { get; set; }

        public void Invoke()
        {
            Action?.Invoke();
        }
    }
}
