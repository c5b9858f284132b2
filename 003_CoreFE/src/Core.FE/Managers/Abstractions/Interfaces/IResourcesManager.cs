/*
 * Contract for updating the resource culture, either with no argument or to a given CultureInfo,
 * flagged user-initiated by default.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Core.FE.Managers.Abstractions.Interfaces
{
    public interface IResourcesManager
    {
        void UpdateResourcesCulture(bool fromUser = true);

        void UpdateResourcesCulture
        (
            [DisallowNull] CultureInfo cultureInfo,

            bool fromUser = true
        );
    }
}
