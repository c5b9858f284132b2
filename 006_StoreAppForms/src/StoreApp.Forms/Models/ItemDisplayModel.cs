/*
 * Holds display values for one store item. Only Code can be set outside this assembly; the other
 * properties have internal setters, and the price appears both as a nullable number and as text.
 */
using System;

namespace StoreApp.Forms.Models
{
    public sealed class ItemDisplayModel
    {
        public string Code { get; set; }
        public string Name { get; internal set; }
        public double? PriceValue { get; internal set; }
        public string Price { get; internal set; }
        public string PriceBeforeDiscount { get; internal set; }
        public string UnitName { get; internal set; }
        public bool IsFavorite { get; internal set; }
        public bool IsImageUrlValid { get; internal set; }
        public Uri ImageUrl { get; internal set; }
    }
}
