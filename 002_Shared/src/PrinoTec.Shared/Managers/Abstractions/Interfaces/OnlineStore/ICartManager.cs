using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// Use this manager for carting items.
    /// </summary>
    public interface ICartManager
    {
        /// <summary>
        /// Event called when saved cart items change.
        /// </summary>
        event EventHandler<CartItemsChangedEvent> CartChanged;

        /// <summary>
        /// Get saved cart items.
        /// </summary>
        /// <returns></returns>
        Task<ItemTrans[]> GetAll();

        /// <summary>
        /// Get items from externales cart items. This will get external cart items, update it to be server synced and returns it.
        /// </summary>
        /// <param name="externalCartItems"></param>
        /// <returns></returns>
        Task<ItemTrans[]> GetAllExternalServerSynced(IEnumerable<ItemTrans> externalCartItems);

        /// <summary>
        /// Get saved cart items. This also will sync cart items with the current state on the server and return all properties changed.
        /// </summary>
        /// <returns></returns>
        Task<(ItemTrans[], Dictionary<string, PrinoTec.Shared.Enums.OnlineStore.ItemPropertyChange>)> GetAllServerSynced();

        /// <summary>
        /// Get a specific item from cart.
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="unitCode"></param>
        /// <returns></returns>
        Task<ItemTrans> GetItem(string itemCode, int? unitCode);

        /// <summary>
        /// Unlike GetItem, this takes no unit code and returns an array: the add, update and delete
        /// calls key an entry by item code and unit code, so one item can sit in the cart under
        /// more than one unit.
        /// </summary>
        Task<ItemTrans[]> GetItems(string itemCode);

        /// <summary>
        /// Add an item to cart.
        /// If successful CartChanged event will be raised.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="itemUnitCode"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        Task<bool> AddItem(ItemDef item, int itemUnitCode, double quantity);

        /// <summary>
        /// Update quantity only on saved cart item.
        /// If successful CartChanged event will be raised.
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="unitCode"></param>
        /// <param name="newQuantity"></param>
        /// <returns></returns>
        Task<bool> UpdateItemQuantity(string itemCode, int unitCode, double newQuantity);

        /// <summary>
        /// Update unit and quantity for saved cart item.
        /// If successful CartChanged event will be raised.
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="oldItemUnitCode"></param>
        /// <param name="newItemUnitCode"></param>
        /// <param name="newQuantity"></param>
        /// <returns></returns>
        Task<bool> UpdateItemUnitAndQuantity(string itemCode, int oldItemUnitCode, int newItemUnitCode, double newQuantity);

        /// <summary>
        /// Delete item from cart.
        /// If successful CartChanged event will be raised.
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="itemUnitCode"></param>
        /// <returns></returns>
        Task<bool> DeleteItem(string itemCode, int itemUnitCode);

        /// <summary>
        /// Clear cart items.
        /// If successful CartChanged event will be raised.
        /// </summary>
        /// <returns></returns>
        Task<bool> Clear();
    }
}
