namespace StoreApp.Forms.ViewModels.Abstractions.Interfaces
{
    /// <summary>
    /// A page view model that shows the cart total (<see cref="Views.CartTotalView"/>).
    /// </summary>
    public interface ICartTotalViewModel
    {
        bool CartHasItems { get; }

        /// <summary>
        /// Total price of the cart, shown with the Currency symbol.
        /// </summary>
        double CartTotalPrice { get; }

        string Currency { get; }
    }
}
