/*
 * Loads an assembly from a file, creates an instance of an exported type assignable to T, and
 * caches it. The cache is shared by all callers using the same T, because static fields of a
 * generic class exist once per closed type. The key is the class name when one is given, otherwise
 * the path. A later call with the same key gets the cached object, whatever parameters it passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace mireza.Common
{
    public class InterfaceFactory<T> where T : class
    {
        private static Dictionary<string, T> _objectCache = new Dictionary<string, T>();
        private static readonly object _syncRoot = new object();

        public static T Get(string path, object[] parameters = null, string className = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path must have a value when using InterfaceFactory");
            }

            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Unable to locate: " + path);
            }

            lock (_syncRoot)
            {
                if (_objectCache.ContainsKey(string.IsNullOrEmpty(className) ? path : className))
                {
                    return _objectCache[string.IsNullOrEmpty(className) ? path : className];
                }

                // CreateNewInterface reads from and adds to the cache without taking a lock of its
                // own, so it is called only inside this lock.
                return CreateNewInterface(path, parameters, className);
            }
        }

        private static T CreateNewInterface(string path, object[] parameters, string className)
        {
            Assembly assembly = Assembly.LoadFile(path);

            if (assembly == null)
            {
                throw new Exception("Unable to load assembly: " + path);
            }

            // With a class name, the type's full name must match it, ignoring case; without one,
            // the first assignable exported type is used.
            var type = assembly.GetExportedTypes().FirstOrDefault(i => typeof(T).IsAssignableFrom(i) && (String.IsNullOrEmpty(className) || (i.FullName != null && i.FullName.Equals(className, StringComparison.OrdinalIgnoreCase))));
            if (type == null)
            {
                throw new Exception("Unable to locate type in assembly: " + path);
            }

            var maildataSplitter = parameters != null
                ? (T) assembly.CreateInstance(type.FullName, true, BindingFlags.CreateInstance, null, parameters,
                    CultureInfo.InvariantCulture, null)
                : (T) assembly.CreateInstance(type.FullName);
            _objectCache.Add(string.IsNullOrEmpty(className) ? path : className, maildataSplitter);

            return maildataSplitter;
        }
    }
}
