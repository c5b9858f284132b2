using System;
using System.Diagnostics.CodeAnalysis;
using Core.Enums;
using Core.FE.Managers.Abstractions.Interfaces;
using JetBrains.Annotations;
using Core.Extensions;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace Core.FE.Managers
{
    /// <inheritdoc cref="IApplicationManager"/>
    [PublicAPI]
    public sealed class ApplicationManagerCore : IApplicationManager
    {
        /// <inheritdoc/>
        public string Id { [return: NotNull] get; }

        /// <inheritdoc/>
        public string Name { [return: NotNull] get; }

        /// <inheritdoc/>
        [MaybeNull]
        public string TenantId { [return: MaybeNull] get; }

        /// <inheritdoc/>
        public BuildEnvironment Environment { get; set; }

        /// <inheritdoc/>
        [NotNull]
        public string Version { [return: NotNull] get; }

        /// <inheritdoc/>
        [MaybeNull]
        public string AuthenticationRoute { [return: MaybeNull] get; }
    }
}
