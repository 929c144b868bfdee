using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace TempReport.API
{
    /// <summary>
    /// Finds add-in types by scanning every DLL beside the executing assembly and creates them
    /// through their parameterless constructors.
    /// </summary>
    public static class PlugIn
    {
        /// <summary>
        /// Get all instances of type T from the search directory.
        /// </summary>
        public static IEnumerable<T> GetImplementations<T>()
        {
            // search for class implementations of type T
            List<Type> plugins = SearchImplementationTypes(typeof(T).Name);
            // SearchImplementationTypes always returns a list, so the null check only guards
            // against an empty result.
            if (plugins != null && plugins.Count > 0)
            {
                foreach (Type plugin in plugins)
                {
                    // create instance
                    T instance = default(T);
                    //  get the object
                    try
                    {
                        // Types without a public parameterless constructor, or whose constructor
                        // throws, are skipped silently; the cast also fails for abstract or
                        // generic types.
                        instance = (T)Activator.CreateInstance(plugin);
                    }
                    catch { }
                    if (instance != null)
                    {
                        // Instances are created lazily, one per enumeration step, so each
                        // enumeration builds new objects.
                        yield return instance;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the first instance of the requested type.
        /// </summary>
        public static T GetImplementation<T>()
        {
            IEnumerator<T> en = GetImplementations<T>().GetEnumerator();
            // When no implementation exists, MoveNext returns false and Current stays default(T),
            // so callers get null for interfaces.
            en.MoveNext();
            return en.Current;
        }

        /// <summary>
        /// Search for implementations of the requested name in all the DLLs.
        /// </summary>
        public static List<Type> SearchImplementationTypes(string interfaceName)
        {
            List<Type> response = new List<Type>();

            // Only the folder of this assembly is searched, not subfolders or the working
            // directory.
            DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            foreach (var fi in di.GetFiles("*.dll"))
            {
                try
                {
                    foreach (Type t in Assembly.LoadFrom(fi.FullName).GetTypes())
                    {
                        // Matching is by simple interface name only, so an unrelated interface
                        // with the same name in another namespace also matches.
                        if (t.GetInterface(interfaceName, false) != null)
                        {
                            response.Add(t);
                        }
                    }
                }
                catch {/* files that cannot be loaded or inspected are skipped. */}
            }
            return response;
        }
    }
}
