/*
 * Contract for calling the backend API by controller and action name, with one method per HTTP
 * verb, each returning data as T. Only Get has caching options: isCacheable and a DataSource
 * choose where the data comes from. InvalidateCache takes a set of keys. Every call accepts
 * optional extra headers, a businessErrors list of integer codes and a cancellation token.
 */
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Core.FE.Services.Abstractions.Interfaces
{
    public interface IDataService
    {
        /// <summary>
        /// Defaults to isCacheable false and DataSource.Remote, not the enum's zero value Auto, so
        /// callers must opt in to other sources.
        /// </summary>
        [return: NotNull]
        Task<T> Get<T>
        (
            [DisallowNull]
            [NotNull]
            string apiController,

            [DisallowNull]
            [NotNull]
            string actionMethod,

            [AllowNull]
            object? queryParams = default,

            [AllowNull]
            IDictionary<string, string>? headers = default,

            bool isCacheable = default,

            Enums.DataSource source = Enums.DataSource.Remote,

            [AllowNull]
            IEnumerable<int> businessErrors = default,

            CancellationToken ct = default
        );

        /// <summary>
        /// body has no default value, so it must always be passed, though it may be null.
        /// </summary>
        [return: NotNull]
        Task<T> Post<T>
        (
            [DisallowNull]
            [NotNull]
            string apiController,

            [DisallowNull]
            [NotNull]
            string actionMethod,

            [AllowNull]
            object? body,

            [AllowNull]
            IDictionary<string, string>? headers = default,

            [AllowNull]
            IEnumerable<int> businessErrors = default,

            CancellationToken ct = default
        );

        /// <summary>
        /// Takes exactly Post's parameters, so the two differ only in how an implementation sends
        /// body.
        /// </summary>
        [return: NotNull]
        Task<T> PostForm<T>
        (
            [DisallowNull]
            [NotNull]
            string apiController,

            [DisallowNull]
            [NotNull]
            string actionMethod,

            [AllowNull]
            object? body,

            [AllowNull]
            IDictionary<string, string>? headers = default,

            [AllowNull]
            IEnumerable<int> businessErrors = default,

            CancellationToken ct = default
        );

        /// <summary>
        /// Sends query parameters plus a stream identified by name and filepath instead of a body
        /// object; queryParams must be passed but may be null.
        /// </summary>
        [return: NotNull]
        Task<T> PostFile<T>
        (
            [DisallowNull]
            [NotNull]
            string apiController,

            [DisallowNull]
            [NotNull]
            string actionMethod,

            [AllowNull]
            object? queryParams,

            [DisallowNull]
            [NotNull]
            string name,

            [DisallowNull]
            [NotNull]
            string filepath,

            [DisallowNull]
            [NotNull]
            Stream stream,

            [AllowNull]
            IDictionary<string, string>? headers = default,

            [AllowNull]
            IEnumerable<int> businessErrors = default,

            CancellationToken ct = default
        );

        /// <summary>
        /// Mirrors Post's parameters, with a body that must be passed but may be null.
        /// </summary>
        [return: NotNull]
        Task<T> Put<T>
        (
            [DisallowNull]
            [NotNull]
            string apiController,

            [DisallowNull]
            [NotNull]
            string actionMethod,

            [AllowNull]
            object? body,

            [AllowNull]
            IDictionary<string, string>? headers = default,

            [AllowNull]
            IEnumerable<int> businessErrors = default,

            CancellationToken ct = default
        );

        /// <summary>
        /// Takes queryParams like Get but has no caching or source options; queryParams must be
        /// passed but may be null.
        /// </summary>
        [return: NotNull]
        Task<T> Delete<T>
        (
            [DisallowNull]
            [NotNull]
            string apiController,

            [DisallowNull]
            [NotNull]
            string actionMethod,

            [AllowNull]
            object? queryParams,

            [AllowNull]
            IDictionary<string, string>? headers = default,

            [AllowNull]
            IEnumerable<int> businessErrors = default,

            CancellationToken ct = default
        );

        /// <summary>
        /// keys may be null.
        /// </summary>
        [return: NotNull]
        Task InvalidateCache
        (
            [AllowNull]
            IEnumerable<string>? keys
        );
    }
}
