/*
 * Routes arcade button events to features. Every matching entry in the global button settings
 * runs, and while a game is running, matching entries of the current profile run too.
 */
using YawGEAPI;

namespace ValraRa.Model
{
    public class ArcadeButtonManager
    {
        /// <summary>
        /// Points to the most recently constructed manager.
        /// </summary>
        public static ArcadeButtonManager Instance { get; private set; }

        public ArcadeButtonManager() 
        {
            Instance = this;
        }

        public void EventFired(ARCADE_EVENT_TYPE eventId)
        {            
            System.Diagnostics.Debug.WriteLine($"Got event: {eventId}");

            var eventFeatures = Settings.Instance.ButtonSystemSettings;

            if (eventFeatures != null)
                foreach(EventFeatureMap map in eventFeatures)
                {
                    if (map.EventId == eventId)
                    {
                        map.Feature.Invoke();
                    }
                }

            if (MainWindow.Instance.InGame)
            {
                var features = ProfileManager.Instance.GetProfile().functions;

                if (features != null)
                    foreach (IEventFeatureMap map in features)
                    {
                        if (map.EventId == eventId)
                        {
                            // Exact type comparison, so only features whose runtime type is
                            // PluginFeature itself run, not subclasses.
                            if(map.Feature.GetType() == typeof(PluginFeature))
                            {
                                map.Feature.Invoke();
                            }
                        }
                    }
            }
        }
    }
}
