/*
 * Two result shapes for a query that returns items, second classifications and filters grouped by
 * a string key. ItemsAndFiltersDataDtoBare mirrors ItemsAndFiltersDataDto field for field, but
 * holds the Bare element types.
 */
using System.Collections.Generic;
using PrinoTec.Shared.Models.Inventory.OnlineStore;

namespace PrinoTec.Shared.Models.OnlineStore;

public sealed class ItemsAndFiltersDataDto {
    public ItemDef[]? Items { get; set; }

    public Classification[]? SecondClassifications { get; set; }

    /// <summary>
    /// Each key maps to a list of filters.
    /// </summary>
    public Dictionary<string, List<FilterDto>>? Filters { get; set; }

    public bool IsSecondClassificationUseSubLevel { get; set; }
}

public sealed class ItemsAndFiltersDataDtoBare
{
    public ItemDefDtoBare[]? Items { get; set; }

    public ClassificationDtoBare[]? SecondClassifications { get; set; }

    public Dictionary<string, List<FilterDtoBare>>? Filters { get; set; }

    public bool IsSecondClassificationUseSubLevel { get; set; }
}
