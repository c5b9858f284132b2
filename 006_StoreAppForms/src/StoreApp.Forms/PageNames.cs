namespace StoreApp.Forms
{
    /// <summary>
    /// Navigation names registered in <see cref="App"/> that view models navigate to by constant.
    /// </summary>
    public static class PageNames
    {
        public const string PaymentsPage = "Page_PaymentOptions";
    }
}
