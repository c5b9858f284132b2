/*
 * Contract that checks one Permission asynchronously and yields the result as a bool.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core.FE.Utilities.Abstractions.Models;

namespace Core.FE.Utilities.Abstractions.Interfaces
{
    public interface IPermissionHandler
    {
        [return: NotNull]
        Task<bool> CheckPermission
        (

            Permission permission
        );
    }
}
