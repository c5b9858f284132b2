/*
 * Change kinds reported per item when cart items are synced with the server.
 */
namespace PrinoTec.Shared.Enums.OnlineStore
{
    public enum ItemPropertyChange
    {
        PriceUpdated = 0,
        QuantityNotAvailable = 1,
        ItemNotAvailable = 2,
    }
}
