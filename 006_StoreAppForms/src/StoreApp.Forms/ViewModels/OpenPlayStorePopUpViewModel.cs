namespace StoreApp.Forms.ViewModels
{
    /// <summary>
    /// What the app-version pop-ups show: the package whose store page they offer to open.
    /// </summary>
    public sealed class OpenPlayStorePopUpViewModel
    {
        public string? AppPackageName { get; set; }
    }
}
