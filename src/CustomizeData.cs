/*
 * Holds one toy's customization: a scale clamped to 0.75–1.15, a texture index, and equipped item
 * ids in an array that is null when nothing is equipped. Every change builds a new array. Ids are
 * resolved through CustomizeItems to get each item's type and that type's limit. Validate
 * reapplies the clamps, then drops items that exceed their type limit or that the given toy cannot
 * use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomizeData {

    public const float MinScale = 0.75f;
    public const float MaxScale = 1.15f;

    public float Scale {
        get {
            return scale;
        }
        set {
            scale = Mathf.Clamp(value, MinScale, MaxScale);
        }
    }

    public int TextureIndex { get; set; }

    public bool IsCustomized {
        // Scale counts as changed only when it is more than 0.01 from 1, so 1.005 does not count.
        // Any non-null item array counts, since the methods here set the array to null when it
        // empties.
        get { return Mathf.Abs(1.0f - scale) > 0.01f || TextureIndex != 0 || equippedItems != null; }
    }

    private int[] equippedItems;
	
	private float scale = 1.0f;
	
    public CustomizeData() {
        TextureIndex = 0;
    }

    public CustomizeItems.Item[] GetEquippedItems() {
        if (equippedItems == null) return new CustomizeItems.Item[0];

        List<CustomizeItems.Item> items = new List<CustomizeItems.Item>();
        for (int i = 0; i < equippedItems.Length; i++) {
            var item = CustomizeItems.GetItem(equippedItems[i]);
            if (item != null) {
                items.Add(item);
            }
        }
        return items.ToArray();
    }

    public int[] GetEquippedItemIDs() {
        if (equippedItems == null) return new int[0];
        // Returns the stored array itself, not a copy.
        return equippedItems;
    }

    /// <summary>
    /// When the type is at its limit, the oldest items of that type are removed first so the new
    /// one fits. For example, "gloria" allows 2, so with two equipped (2-2)+1 = 1 item is dropped.
    /// An id that is already equipped is not added again. The second null check covers the case
    /// where that removal emptied the array.
    /// </summary>
    public void EquipItem(CustomizeItems.Item item) {
        if (equippedItems != null) {
            var maxItemType = CustomizeItems.GetTypeMaxCount(item.type);
            var itemTypeCount = GetItemCountOfType(item.type);
            if (itemTypeCount >= maxItemType) {
                UnequipItemsWithType(item.type, (itemTypeCount - maxItemType) + 1);
            }

            if (equippedItems != null) {
                List<int> itemList = new List<int>(equippedItems);
                if (!itemList.Contains(item.id)) {
                    itemList.Add(item.id);
                    equippedItems = itemList.ToArray();
                }
            } else { 
                equippedItems = new int[]{ item.id };
            }
        } else { 
            equippedItems = new int[]{ item.id };
        }
    }

    public void ToggleEquipItem(CustomizeItems.Item item) {
        if (HasItemEquipped(item)) {
            UnequipItem(item);
        } else {
            EquipItem(item);
        }
    }

    public void UnequipAll() {
        equippedItems = null;
    }

    public void UnequipItem(CustomizeItems.Item item) {
        if (equippedItems == null) { return; }

        List<int> itemList = new List<int>(equippedItems);
        itemList.Remove(item.id);
        if (itemList.Count > 0) {
            equippedItems = itemList.ToArray();
        } else {
            equippedItems = null;
        }
    }

    /// <summary>
    /// Drops the first count items of the type in array order. Ids with no catalog entry are also
    /// dropped while the array is rebuilt.
    /// </summary>
    public void UnequipItemsWithType(string type, int count) {
        if (equippedItems == null || count <= 0) { return; }
        
        List<int> itemList = new List<int>();
        for (int i = 0; i < equippedItems.Length; i++) {
            var item = CustomizeItems.GetItem(equippedItems[i]);
            if (item != null) {
                if (count > 0 && item.type == type) {
                    count -= 1;
                } else {
                    itemList.Add(item.id);
                }
            }
        }
        if (itemList.Count > 0) {
            equippedItems = itemList.ToArray();
        } else {
            equippedItems = null;
        }
    }

    /// <summary>
    /// Keeps only ids that resolve to an item the toy may use. Unknown ids are dropped as well.
    /// </summary>
    public void UnequipUneligibleItems(string toyType) {
        if (equippedItems == null) { return; }

        List<int> itemList = new List<int>();
        for (int i = 0; i < equippedItems.Length; i++) {
            var item = CustomizeItems.GetItem(equippedItems[i]);
            if (item != null && item.CanToyUseItem(toyType)) {
                itemList.Add(item.id);
            }
        }
        if (itemList.Count > 0) {
            equippedItems = itemList.ToArray();
        } else {
            equippedItems = null;
        }
    }

    public bool HasItemEquipped(CustomizeItems.Item item) {
        if (equippedItems == null) { return false; }
        for (int i = 0; i < equippedItems.Length; i++) {
            if (equippedItems[i] == item.id) {
                return true;
            }
        }
        return false;
    }

    public int GetItemEquippedCount() {
        return equippedItems == null ? 0 : equippedItems.Length;
    }

    public int GetItemCountOfType(string type) {
        if (equippedItems == null) { return 0; }
        int count = 0;
        for (int i = 0; i < equippedItems.Length; i++) {
            var item = CustomizeItems.GetItem(equippedItems[i]);
            if (item != null && item.type == type) {
                count += 1;
            }
        }
        return count;
    }

    /// <summary>
    /// Type counts over the limit lose their excess. For example, two "hat" items with a limit of 1
    /// lose the earlier one.
    /// </summary>
    public void Validate(string toyType) {
        scale = Mathf.Clamp(scale, MinScale, MaxScale);
        TextureIndex = Mathf.Clamp(TextureIndex, 0, 255);
        if (equippedItems != null) {
            for (int i = 0; i < CustomizeItems.itemTypes.Length; i++) {
                string itemType = CustomizeItems.itemTypes[i];
                int maxItemCount = CustomizeItems.itemTypeMaxCount[i];
                int itemCount = GetItemCountOfType(itemType);
                if (itemCount > maxItemCount) {
                    UnequipItemsWithType(itemType, itemCount - maxItemCount);
                }
            }
            UnequipUneligibleItems(toyType);
        }
    }

}
