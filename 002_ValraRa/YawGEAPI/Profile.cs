using System.Collections.Generic;

namespace YawGEAPI
{
    /// <summary>
    /// A named set of components and an LED effect for one game. The constructor's parameter names
    /// match the members, so Newtonsoft builds it through the constructor.
    /// </summary>
    public class Profile
    {
        public string Name { get; set; }

        /// <summary>
        /// Set when the profile is exported, so an import knows the game it belongs to.
        /// </summary>
        public string GameName { get; set; }

        public List<Profile_Component> components { get; set; }

        public LedEffect effects { get; set; }

        /// <summary>
        /// Button maps active while the game runs. Empty by default; saving with type names keeps
        /// the map types, a plain JSON can only carry an empty list.
        /// </summary>
        public List<IEventFeatureMap> functions { get; set; } = new List<IEventFeatureMap>();

        public Profile(string name, List<Profile_Component> components, LedEffect effects)
        {
            Name = name;
            this.components = components;
            this.effects = effects;
        }
    }
}
