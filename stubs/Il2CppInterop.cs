// Stand-in for Il2CppInterop (no registry serves it): type injection, the wrapper base with
// WasCollected, and the struct array Texture2D takes.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> Registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => Registered.Add(typeof(T));

        internal static bool IsRegistered(Type type) => Registered.Contains(type);
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        /// <summary>True once the native object behind this wrapper is gone.</summary>
        public bool WasCollected { get; internal set; }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> where T : unmanaged
    {
        internal readonly T[] Items;

        public Il2CppStructArray(T[] items) { Items = items; }

        public static implicit operator Il2CppStructArray<T>(T[] items) => new(items);
    }
}
