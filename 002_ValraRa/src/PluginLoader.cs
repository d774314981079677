using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using YawGEAPI;

namespace ValraRa
{
    /// <summary>
    /// Loads the game plug-ins through MEF from the Plugins folder beside the program (created when
    /// missing). A plug-in that fails to load is logged and leaves Plugins empty.
    /// </summary>
    public class PluginLoader
    {
        public static PluginLoader Instance { get; private set; }

        /// <summary>
        /// The container creates a plug-in when its Lazy value is first read, so it lives as long as
        /// the loader.
        /// </summary>
        private CompositionContainer container;

        [ImportMany]
        public IEnumerable<Lazy<Game, GameMetaData>> Plugins { get; set; } = new List<Lazy<Game, GameMetaData>>();

        public PluginLoader()
        {
            Instance = this;
            string path = Path.Combine(AppContext.BaseDirectory, "Plugins");
            Directory.CreateDirectory(path);
            try
            {
                container = new CompositionContainer(new DirectoryCatalog(path));
                container.ComposeParts(this);
            }
            catch (Exception e) when (e is ReflectionTypeLoadException || e is CompositionException)
            {
                Debug.WriteLine($"PluginLoader: {e}");
            }
        }
    }
}
