/*
 * Sorts ItemDef by FinalPriceForDisplayedUnit from high to low. Null items and missing or
 * non-positive prices become double.MinValue, so after the reversed comparison they go last. The
 * public wrapper accepts any objects and passes ItemDef pairs to the typed comparer.
 */
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using System;
using System.Collections.Generic;

namespace StoreApp.Forms.Helpers
{
    internal sealed class ItemDefPriceDescendingComparer : IComparer<ItemDef>
    {
        #region Implementation of IComparer<in ItemDef>
        public int Compare(ItemDef x, ItemDef y)
        {
            if (ReferenceEquals(x, y)) return 0;
            var xValue = x?.FinalPriceForDisplayedUnit ?? 0;
            // Example: prices 5, 0 and 3 sort as 5, 3, 0, because 0 becomes double.MinValue, the
            // lowest value.
            xValue = xValue <= 0 ? double.MinValue : xValue;
            var yValue = y?.FinalPriceForDisplayedUnit ?? 0;
            yValue = yValue <= 0 ? double.MinValue : yValue;
            // The ascending comparison is negated to reverse the order; unpriced items all share
            // MinValue and tie.
            return -xValue.CompareTo(yValue);
        }
        #endregion
    }

    /// <summary>
    /// publicly accessible wrapper around ItemDefPriceDescendingComparer but handles any object types
    /// </summary>
    public sealed class ItemDefPriceDescendingNonTypedComparer : IComparer<object>
    {
        private readonly ItemDefPriceDescendingComparer _itemDefPriceDescendingComparer;

        public ItemDefPriceDescendingNonTypedComparer()
        {
            this._itemDefPriceDescendingComparer = new ItemDefPriceDescendingComparer();
        }

        #region Implementation of IComparer<in object>

        public int Compare(object x, object y)
        {
            if (ReferenceEquals(x, y)) return 0;
            // A pair with any value that is not an ItemDef counts as equal.
            if (!(x is ItemDef xConverted) || !(y is ItemDef yConverted))
                return 0;
            return this._itemDefPriceDescendingComparer.Compare(xConverted, yConverted);
        }

        #endregion
    }
}
