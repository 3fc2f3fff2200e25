// Stand-in for the Plugin.Iconize package: registration of icon modules, each a map from icon
// keys such as "fas-check" to the font character that draws the icon.
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Iconize
{
    public interface IIconModule
    {
        bool TryGetCharacter(string key, out char character);
    }

    public class IconModule : IIconModule
    {
        private readonly IReadOnlyDictionary<string, char> characters;

        public IconModule(IReadOnlyDictionary<string, char> characters)
        {
            this.characters = characters;
        }

        public bool TryGetCharacter(string key, out char character)
        {
            character = '\0';
            return key != null && characters.TryGetValue(key, out character);
        }
    }

    /// <summary>
    /// Returned by Iconize.With so that registrations chain.
    /// </summary>
    public sealed class IconModuleRegistration
    {
        internal IconModuleRegistration()
        {
        }

        public IconModuleRegistration With(IIconModule module)
        {
            return Iconize.With(module);
        }
    }

    public static class Iconize
    {
        private static readonly List<IIconModule> modules = new List<IIconModule>();

        /// <summary>
        /// Registers module once: a second module of the same type is ignored.
        /// </summary>
        public static IconModuleRegistration With(IIconModule module)
        {
            lock (modules)
            {
                if (!modules.Any(m => m.GetType() == module.GetType()))
                {
                    modules.Add(module);
                }
            }
            return new IconModuleRegistration();
        }

        /// <summary>
        /// The character of key in the first registered module that knows it.
        /// </summary>
        public static bool TryFindCharacter(string key, out char character)
        {
            lock (modules)
            {
                foreach (IIconModule module in modules)
                {
                    if (module.TryGetCharacter(key, out character))
                    {
                        return true;
                    }
                }
            }
            character = '\0';
            return false;
        }
    }
}
