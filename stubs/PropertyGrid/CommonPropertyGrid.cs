// Stand-in for the host's common property-grid helpers: localized enum names and resource lookup.
// Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;

namespace torneTec.Common.PropertyGrid
{
    // Display text of one enum member, looked up by key in a resource table of an assembly.
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizableEnumDescription : Attribute
    {
        private readonly string resourceBaseName;
        private readonly string assemblyName;
        private string displayName;

        public LocalizableEnumDescription(string key, string resourceBaseName, string assemblyName)
        {
            Key = key;
            this.resourceBaseName = resourceBaseName;
            this.assemblyName = assemblyName;
        }

        public string Key { get; }

        public string DisplayName => displayName ?? (displayName = ResourceLookup.GetString(Key, resourceBaseName, assemblyName));
    }

    public static class ObjectExtensions
    {
        public static string ToStringOverride(this object value) => value?.ToString() ?? string.Empty;
    }

    // Resolves resource keys; a missing table, assembly or key gives the key itself.
    internal static class ResourceLookup
    {
        private static readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>();

        public static string GetString(string key, string resourceBaseName, string assemblyName)
        {
            if (key == null || resourceBaseName == null || assemblyName == null)
            {
                return key;
            }
            try
            {
                ResourceManager manager;
                lock (managers)
                {
                    string id = assemblyName + "|" + resourceBaseName;
                    if (!managers.TryGetValue(id, out manager))
                    {
                        manager = new ResourceManager(resourceBaseName, Assembly.Load(assemblyName));
                        managers[id] = manager;
                    }
                }
                return manager.GetString(key) ?? key;
            }
            catch (Exception e) when (e is MissingManifestResourceException || e is IOException || e is BadImageFormatException)
            {
                return key;
            }
        }
    }
}
