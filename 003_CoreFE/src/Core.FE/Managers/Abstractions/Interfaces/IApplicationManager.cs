/*
 * Describes read-only application metadata: the identity, name and version are declared non-null,
 * the tenant and authentication route may be null, and the build environment is an enum value.
 */
using System.Diagnostics.CodeAnalysis;
using Core.Enums;

namespace Core.FE.Managers.Abstractions.Interfaces {
    public interface IApplicationManager 
    {
        string Id
        {
            [return: NotNull]
            get;
        }

        string Name
        {
            [return: NotNull]
            get;
        }

        [MaybeNull]
        string TenantId
        {
            [return: MaybeNull]
            get;
        }

        BuildEnvironment Environment { get; }

        string Version
        {
            [return: NotNull]
            get;
        }

        [MaybeNull]
        string AuthenticationRoute
        {
            [return: MaybeNull]
            get;
        }
    }
}
