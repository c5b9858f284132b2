/*
 * Finds the selected model in a collection by its id and returns its index, id and model as one
 * tuple. One variant takes reference-type ids and one takes nullable value-type ids; both give
 * null for an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StoreApp.Forms.Helpers
{
    #region Extensions

    /// <summary>
    /// Helper class with methods for collections
    /// </summary>
    internal static class CollectionHelpers
    {
        /// <summary>
        /// An empty collection gives null, but a null selected id or an id with no match gives a
        /// non-null tuple whose parts are all null or default. Example: ids "a","b" with "b"
        /// selected gives (1, "b", modelB).
        /// </summary>
        internal static (int? Index, TModelId SelectedModelId, TModel SelectedModel)? GetSelectedInfoForClassId<TModel, TModelId>((IReadOnlyCollection<TModel> Collection, TModelId SelectedId) changed, Func<TModel, TModelId> modelIdGetter) where TModel : class where TModelId : class, IEquatable<TModelId>
        {
            if (changed.Collection.Count > 0)
            {
                // Pairs each model with its position and takes the first whose id equals the
                // selected one under the default equality comparer, so later duplicates are
                // ignored.
                var selectedModelId = changed.SelectedId;
                (int? Index, TModelId SelectedModelId, TModel SelectedModel) indexedModel = selectedModelId != null ? changed.Collection.Select((model, index) => new { Index = index, Value = model }).FirstOrDefault(indexedModel => EqualityComparer<TModelId>.Default.Equals(modelIdGetter(indexedModel.Value), selectedModelId)) is var tmpIndexedModel && tmpIndexedModel != null ? (Index: tmpIndexedModel.Index, SelectedModelId: modelIdGetter(tmpIndexedModel.Value), SelectedModel: tmpIndexedModel.Value) : default : default;
                return indexedModel;
            }
            return null;
        }

        /// <summary>
        /// An unset SelectedId gives a tuple of nulls, not null; null is kept for an empty
        /// collection.
        /// </summary>
        internal static (int? Index, TModelId? SelectedModelId, TModel SelectedModel)? GetSelectedInfoForStructId<TModel, TModelId>((IReadOnlyCollection<TModel> Collection, TModelId? SelectedId) changed, Func<TModel, TModelId> modelIdGetter) where TModel : class where TModelId : struct
        {
            if (changed.Collection.Count > 0)
            {
                if (!changed.SelectedId.HasValue)
                    return (Index: null, SelectedModelId: null, SelectedModel: null);
                var selectedModelId = changed.SelectedId.Value;
                // Only the first match counts; if nothing matches, the result is the default tuple
                // with all parts null.
                var indexedModel = changed.Collection.Select((model, index) => new { Index = index, Value = model }).FirstOrDefault(indexedModel => EqualityComparer<TModelId>.Default.Equals(modelIdGetter(indexedModel.Value), selectedModelId));
                (int? Index, TModelId? SelectedModelId, TModel SelectedModel) result = indexedModel != null ? (Index: indexedModel.Index, SelectedModelId: modelIdGetter(indexedModel.Value), SelectedModel: indexedModel.Value) : default;
                return result;
            }
            return null;
        }
    }

    #endregion
}
