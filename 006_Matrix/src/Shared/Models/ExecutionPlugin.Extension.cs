using Matrix.Shared.Interfaces;
using System;
using System.Linq;
using System.Reflection;

namespace Matrix.Shared.Models
{
    /// <summary>
    /// Extension methods for Plugin.
    /// </summary>
    public static class PluginExtension
    {
        /// <summary>
        /// Creates the material istance.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="IDExecution">The identifier execution.</param>
        /// <returns>IPlugin.</returns>
        public static IPlugin CreateMaterialIstance(this Plugin plugin, string IDExecution = null)
        {
            // The instance is not initialised and not added to StaticPlugins here; the caller
            // decides both.
            Assembly assembly = Assembly.GetAssembly(typeof(Plugin));

            // Matching is by substring of the full name among the plugin classes, so a Name of
            // A.B also matches a plugin class named A.BC, and the first match in assembly order wins.
            Type type = assembly.GetTypes().FirstOrDefault(f => typeof(IPlugin).IsAssignableFrom(f) && f.FullName.Contains(plugin.Name));

            var p = (IPlugin)assembly.CreateInstance(type.FullName);

            p.ID = plugin.ID;

            return p;
        }

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="IDExecution">The identifier execution.</param>
        /// <returns>IPlugin.</returns>
        public static IPlugin GetObject(this Plugin plugin, string IDExecution = null)
        {
            //se il plugin è un singola istanza
            //cerca tra tutti gli elementi
            IPlugin instance = ExecutionPlugin.StaticPlugins.FirstOrDefault(p => p.ID == plugin.ID);
            if (instance != null)
            {
                return instance;
            }
            else
            {
                Assembly assembly = Assembly.GetAssembly(typeof(Plugin));
                if (assembly == null)
                    return null;

                // Returns null when no plugin class name contains the plugin's Name.
                Type type = assembly.GetTypes().FirstOrDefault(t => typeof(IPlugin).IsAssignableFrom(t) && (t.FullName?.Contains(plugin.Name) ?? false));
                if (type == null)
                    return null;

                IPlugin p = (IPlugin)Activator.CreateInstance(type);

                if (p == null)
                    return null;

                p.ID = plugin.ID;

                p.Init();

                ExecutionPlugin.StaticPlugins.Add(p);

                return p;
            }
        }
    }
}
