/*
 * Implements INavigationService without moving between any pages. Every navigation and go-back
 * overload ignores its arguments and returns one shared, already-completed task whose result
 * reports success with no exception. Callers that await it continue at once and take their success
 * path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Prism.Navigation;

namespace Core.FE.XAM.Prism.Services {
    /// <summary>
    /// Empty implementation of the navigation service.
    /// </summary>
    public sealed class EmptyNavigationService : INavigationService {
        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> GoBackAsync() => _successNavigationResultTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> GoBackAsync(INavigationParameters? parameters) => _successNavigationResultTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> GoBackAsync(INavigationParameters? parameters, Boolean? useModalNavigation, Boolean animated) => _successNavigationResultTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters? parameters) => _successNavigationResultTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> NavigateAsync(Uri uri) => _successNavigationResultTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters? parameters) => _successNavigationResultTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> NavigateAsync(String name) => _successNavigationResultTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> NavigateAsync(String name, INavigationParameters? parameters) => _successNavigationResultTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> NavigateAsync(String name, INavigationParameters? parameters, Boolean? useModalNavigation, Boolean animated) => _successNavigationResultTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters? parameters, Boolean? useModalNavigation, Boolean animated) => _successNavigationResultTask;

        /// <summary>
        /// Created once per instance and returned by all ten methods, so no task is allocated per
        /// call. Success is true and Exception is null, so code that checks the result's Success
        /// flag treats every call as having navigated.
        /// </summary>
        [NotNull]
        private readonly Task<INavigationResult> _successNavigationResultTask = Task.FromResult<INavigationResult>(new NavigationResult { Success = true, Exception = null });
    }
}
