namespace StoreApp.Forms.ViewModels.CollectionItems
{
    public enum CartItemStatus
    {
        NoIssues,

        /// <summary>The quantity breaks the item's minimum or maximum order condition.</summary>
        AllowedQuantityViolated
    }
}
