namespace StoreApp.Forms.Views.ResultPages
{
    // The x:Name field the XAML build step would declare: this page has no .xaml, its InitializeComponent is hand-written.
    public sealed partial class IdentifierValidationResultPage
    {
        /// <summary>
        /// Assigned only in __InitComponentRuntime, by name lookup; until then it is null.
        /// </summary>
        private global::Xamarin.Forms.Label CodeValidationLabel;
    }
}
