/*
 * Sorts display models by PriceValue from low to high. Nulls and non-positive prices become
 * double.MaxValue, so unpriced items come last; for example, 4, 0 and 2 sort as 2, 4, 0.
 */
using StoreApp.Forms.Models;
using System;
using System.Collections.Generic;

namespace StoreApp.Forms.Helpers
{
    internal sealed class ItemDisplayModelAscendingComparer : IComparer<ItemDisplayModel>
    {
        #region Implementation of IComparer<in ItemDisplayModel>
        public int Compare(ItemDisplayModel x, ItemDisplayModel y)
        {
            if (ReferenceEquals(x, y)) return 0;
            var xValue = x?.PriceValue ?? 0;
            xValue = xValue <= 0 ?  double.MaxValue : xValue;
            var yValue = y?.PriceValue ?? 0;
            yValue = yValue <= 0 ? double.MaxValue : yValue;
            return xValue.CompareTo(yValue);
        }
        #endregion
    }
}
