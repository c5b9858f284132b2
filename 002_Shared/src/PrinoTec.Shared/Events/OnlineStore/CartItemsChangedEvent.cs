/*
 * Event arguments describing one cart change: its kind, the full cart contents afterwards, and a
 * map from string keys to property changes.
 */
using System;
using System.Collections.Generic;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Enums;
using PrinoTec.Shared.Models.Inventory.OnlineStore;

namespace PrinoTec.Shared.Events.OnlineStore;

public sealed class CartItemsChangedEvent : EventArgs
{
    public CartItemsChangedEvent(CartItemsChangeType changeType, ItemTrans[] currentCartItems, Dictionary<string, ItemPropertyChange> changes)
    {
        ChangeType = changeType;
        // Both the item array and the change map are required, and null for either throws, so
        // handlers may read them without null checks.
        CurrentCartItems = currentCartItems ?? throw new ArgumentNullException(nameof(currentCartItems));
        Changes = changes ?? throw new ArgumentNullException(nameof(changes));
    }

    public CartItemsChangeType ChangeType { get; }

    public ItemTrans[] CurrentCartItems { get; }

    public Dictionary<string, ItemPropertyChange> Changes { get; }
}
