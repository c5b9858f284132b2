namespace StoreApp.Forms.Views.CollectionItems
{
    /// <summary>What a quantity editor's event asks for.</summary>
    public enum ActionToBeTaken
    {
        /// <summary>
        /// StepDown and StepUp move by one; Set takes the typed value.
        /// </summary>
        StepDown,
        StepUp,
        Set
    }
}
