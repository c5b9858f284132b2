using System;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// The order steps that work on the cart through <see cref="ICartManager"/>.
    /// </summary>
    public static class CartManagerExtensions
    {
        /// <summary>
        /// Accepts the wanted delivery date of the cart's order: there must be a date, not before today, and items to deliver.
        /// </summary>
        public static async Task<bool> SaveDeliveryDate(this ICartManager cartManager, DateTime? deliveryDate)
        {
            // Null or a day before today is refused; the time of day is ignored, so any time today
            // passes.
            if (deliveryDate is not { } date || date.Date < DateTime.Today)
                return false;

            var cartItems = await cartManager.GetAll().ConfigureAwait(false);

            // A null or empty cart also gives false.
            return cartItems is { Length: > 0 };
        }

        /// <summary>
        /// Sends the order with <paramref name="postOrder"/>; once the server has taken it, the cart is emptied.
        /// </summary>
        public static async Task<bool> PostOrder(this ICartManager cartManager, Func<Task<bool>> postOrder)
        {
            if (postOrder == null)
                throw new ArgumentNullException(nameof(postOrder));

            if (!await postOrder().ConfigureAwait(false))
                return false;

            // The cart is cleared only after postOrder returns true; if clearing then fails, the
            // result is false although the order was sent.
            return await cartManager.Clear().ConfigureAwait(false);
        }
    }
}
