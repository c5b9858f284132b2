/*
 * Creates a task only when Value is first read and hands later readers that same task; GetAwaiter
 * lets the instance itself be awaited.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Utilities
{
    /// <summary>
    /// <see cref="Lazy{T}"/> but for async.
    /// </summary>
    public sealed class AsyncLazy<T> : Lazy<Task<T>>
    {
        public AsyncLazy([DisallowNull] Func<T> valueFactory)
            : base(() => Task.Factory.StartNew<T>(valueFactory, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default))
        { }

        /// <summary>
        /// Unwrap flattens the started Task&lt;Task&lt;T&gt;&gt; so that awaiting yields T rather
        /// than the inner task.
        /// </summary>
        public AsyncLazy([DisallowNull] Func<Task<T>> taskFactory)
            : base(() => Task.Factory.StartNew<Task<T>>(() => taskFactory(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap())
        { }

        public TaskAwaiter<T> GetAwaiter()
            => Value.GetAwaiter();
    }
}
