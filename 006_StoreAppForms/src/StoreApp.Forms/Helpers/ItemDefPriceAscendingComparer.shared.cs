/*
 * Sorts ItemDef by FinalPriceForDisplayedUnit from low to high. Null items and missing or
 * non-positive prices count as double.MaxValue, so they go last and tie with each other. The
 * public wrapper accepts any objects and passes ItemDef pairs to the typed comparer.
 */
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using System;
using System.Collections.Generic;

namespace StoreApp.Forms.Helpers
{
    internal sealed class ItemDefPriceAscendingComparer : IComparer<ItemDef>
    {
        #region Implementation of IComparer<in ItemDef>
        public int Compare(ItemDef x, ItemDef y)
        {
            // The same instance, or two nulls, compare as equal.
            if (ReferenceEquals(x, y)) return 0;
            var xValue = x?.FinalPriceForDisplayedUnit ?? 0;
            // Example: prices 5, 0 and 3 sort as 3, 5, 0, because 0 becomes double.MaxValue.
            xValue = xValue <= 0 ?  double.MaxValue : xValue;
            var yValue = y?.FinalPriceForDisplayedUnit ?? 0;
            yValue = yValue <= 0 ? double.MaxValue : yValue;
            return xValue.CompareTo(yValue);
        }
        #endregion
    }

    /// <summary>
    /// publicly accessible wrapper around ItemDefPriceAscendingComparer but handles any object types
    /// </summary>
    public sealed class ItemDefPriceAscendingNonTypedComparer : IComparer<object>
    {
        private readonly ItemDefPriceAscendingComparer _itemDefPriceAscendingComparer;

        public ItemDefPriceAscendingNonTypedComparer()
        {
            this._itemDefPriceAscendingComparer = new ItemDefPriceAscendingComparer();
        }

        #region Implementation of IComparer<in object>

        public int Compare(object x, object y)
        {
            if (ReferenceEquals(x, y)) return 0;
            // If either value is not an ItemDef, the pair counts as equal, so such entries keep no
            // defined order.
            if (!(x is ItemDef xConverted) || !(y is ItemDef yConverted))
                return 0;
            return this._itemDefPriceAscendingComparer.Compare(xConverted, yConverted);
        }

        #endregion
    }
}
