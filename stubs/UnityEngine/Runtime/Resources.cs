// Stand-in for UnityEngine.Resources: FindObjectsOfTypeAll over the scene (inactive objects included).
// Load<T> asks the loader registered for T (the UI Toolkit stand-in registers the one for VisualTreeAsset).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Resources
    {
        private static readonly Dictionary<Type, Func<string, Object>> loaders = new Dictionary<Type, Func<string, Object>>();

        /// <summary>Registers how assets of type T are read from a Resources path (no extension).</summary>
        public static void RegisterLoader<T>(Func<string, T> loader) where T : Object => loaders[typeof(T)] = path => loader(path);

        public static T Load<T>(string path) where T : Object
        {
            RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
            return loaders.TryGetValue(typeof(T), out var loader) ? (T)loader(path) : null;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.AllLive(true).OfType<T>().ToArray();
    }
}
