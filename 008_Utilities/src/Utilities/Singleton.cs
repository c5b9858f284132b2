/*
 * Gives each derived type T exactly one lazily created instance. It is built through T's nonpublic
 * constructor on first Instance access, guarded by a thread-safe Lazy.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Core.Utilities
{
    public abstract class Singleton<T>
        where T : Singleton<T>
    {
        [NotNull] private static readonly Lazy<T> _lazy = new(() => (T)Activator.CreateInstance(typeof(T), true)!, LazyThreadSafetyMode.ExecutionAndPublication);

        public static T Instance => _lazy.Value;

        protected Singleton() { }
    }
}
