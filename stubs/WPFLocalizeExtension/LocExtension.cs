// Stand-in for WPFLocalizeExtension.Extensions.LocExtension (WPFLocalizeExtension, not served by any
// registry): resolves a key "assembly:dictionary:key" from the assembly's resources in the culture of
// LocalizeDictionary.Instance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        private static readonly Dictionary<string, ResourceManager> ResourceManagers = new Dictionary<string, ResourceManager>();

        /// <summary>"assembly:dictionary:key"; "dictionary:key" and "key" use the entry assembly and the
        /// dictionary "Resources".</summary>
        private readonly string key;

        public LocExtension(string key)
        {
            this.key = key;
        }

        /// <summary>The text for the key, or null (and false) when the assembly, dictionary or key is missing.</summary>
        public bool ResolveLocalizedValue(out string resolvedValue)
        {
            resolvedValue = null;
            var parts = (key ?? string.Empty).Split(':');
            var assemblyName = parts.Length > 2 ? parts[0] : Assembly.GetEntryAssembly()?.GetName().Name;
            var dictionary = parts.Length > 1 ? parts[parts.Length - 2] : "Resources";
            var name = parts[parts.Length - 1];

            var resourceManager = GetResourceManager(assemblyName, dictionary);
            if (resourceManager == null)
                return false;
            resolvedValue = resourceManager.GetString(name, LocalizeDictionary.Instance.Culture);
            return resolvedValue != null;
        }

        /// <summary>The manager of the assembly's resource named *.dictionary (e.g. HOPE5000.Langs.Lang for
        /// assembly HOPE5000, dictionary Lang).</summary>
        private static ResourceManager GetResourceManager(string assemblyName, string dictionary)
        {
            lock (ResourceManagers)
            {
                var cacheKey = assemblyName + ":" + dictionary;
                ResourceManager resourceManager;
                if (ResourceManagers.TryGetValue(cacheKey, out resourceManager))
                    return resourceManager;

                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                var resourceName = assembly == null ? null : assembly.GetManifestResourceNames()
                    .FirstOrDefault(n => n == dictionary + ".resources" || n.EndsWith("." + dictionary + ".resources"));
                if (resourceName != null)
                    resourceManager = new ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly);
                ResourceManagers[cacheKey] = resourceManager;
                return resourceManager;
            }
        }
    }
}
