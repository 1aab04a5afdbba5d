/*
 * Searches the application's base directory for files named *.GuidPlugin.dll and picks the first
 * type in them that is concrete, implements IGuidProvider and has a public parameterless
 * constructor. It creates one instance and caches it for all later calls. Files that fail to load,
 * or whose types cannot all be loaded, are skipped. If nothing qualifies, an
 * InvalidOperationException is thrown and nothing is cached, so the next call searches again.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

namespace ElmeZa.UI.Driver
{
    public static class PluginLoader
    {
        private static ElmeZa.Contracts.IGuidProvider? _cached; // ★Nullable有効化に合わせ ?

        public static ElmeZa.Contracts.IGuidProvider LoadGuidProvider()
        {
            if (_cached is not null) return _cached;

            var baseDir = AppContext.BaseDirectory;
            var contract = typeof(ElmeZa.Contracts.IGuidProvider);

            // When several plugins qualify, the first file enumerated wins, and that order comes
            // from the file system.
            foreach (var dll in Directory.EnumerateFiles(baseDir, "*.GuidPlugin.dll", SearchOption.TopDirectoryOnly))
            {
                Assembly asm;
                try
                {
                    asm = Assembly.LoadFrom(dll);
                }
                catch
                {
                    continue;
                }

                Type? impl = null;
                try
                {
                    // GetConstructor(Type.EmptyTypes) matches only a public parameterless
                    // constructor, which Activator.CreateInstance below needs.
                    impl = asm.GetTypes()
                        .FirstOrDefault(t => !t.IsAbstract
                                             && contract.IsAssignableFrom(t)
                                             && t.GetConstructor(Type.EmptyTypes) != null);
                }
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }

                if (impl is not null)
                {
                    _cached = (ElmeZa.Contracts.IGuidProvider)Activator.CreateInstance(impl)!;
                    return _cached;
                }
            }

            throw new InvalidOperationException("No IGuidProvider plugin found in " + baseDir + ".");
        }

        public static void ResetCacheForTests()
        {
            _cached = null;
        }
    }
}
