/*
 * Static catalog of customization items, keyed by id and loaded once from the "customizeItems"
 * text resource. Each Item parses its JSON object: type, category, optional slot, ';'-separated
 * conditionals and allowed toys, and a default prefab with optional per-toy overrides. Callers
 * query it for an item by id, for items by category and toy, and for per-type equip limits taken
 * from the parallel itemTypes and itemTypeMaxCount arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CustomizeItems {

    /// <summary>
    /// itemTypeMaxCount[i] is the limit for itemTypes[i], so both arrays must keep the same order
    /// and length.
    /// </summary>
    public static string[] itemTypes = new string[]{ "hat", "face", "gloria", "back", "neck", "hands", "offhand", "other" };
    public static int[] itemTypeMaxCount = new int[]{ 1, 1, 2, 1, 1, 1, 1, 1 };

    private static Dictionary<int, Item> items = null;

    public class Item {

        public int id { get; private set; }

        public string name { get; private set; }

        public string[] allowedToys { get; private set; }

        public string type { get; private set; }

        public int category { get; private set; }

        public string otherSlot { get; private set; }

        public string[] conditionals { get; private set; }

        private string defaultPrefab;

        private Dictionary<string, string> characterPrefabs;

        internal Item(IDictionary keys) {
            // The cast needs the parsed value to be a boxed double, which is then truncated to
            // int. A missing key or a non-number value throws.
            this.id = (int)((double)keys["id"]);
            this.name = keys["name"] as string;
            this.type = keys["type"] as string;
            this.category = (int)((double)keys["category"]);
            if (keys.Contains("otherSlot")) {
                this.otherSlot = keys["otherSlot"] as string;
            } else {
                this.otherSlot = null;
            }
            if (keys.Contains("conditionals")) {
                string conditionalString = keys["conditionals"] as string;
                // Empty entries are removed, so CheckConditionals never indexes into an empty
                // string.
                this.conditionals = conditionalString.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
            } else {
                this.conditionals = null;
            }

            string allowedToysArray = keys["allowedToys"] as string;
            // A null allowedToys means every toy may use the item.
            if (allowedToysArray == "all") {
                this.allowedToys = null;
            } else {
                string[] toyNames = allowedToysArray.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                List<string> toyList = new List<string>();
                foreach (var str in toyNames) {
                    if (!string.IsNullOrEmpty(str)) {
                        toyList.Add(str);
                    }
                }
                this.allowedToys = toyList.ToArray();
            }

            if (keys.Contains("default")) {
                this.defaultPrefab = keys["default"] as string;
            } else {
                this.defaultPrefab = null;
            }

            // Per-toy prefab keys are the lowercase names of the Toys.ToyType values.
            string[] toyNames2 = Enum.GetNames(typeof(Toys.ToyType));
            foreach (var toyName in toyNames2) {
                string lower = toyName.ToLower();
                if (keys.Contains(lower)) {
                    if (characterPrefabs == null) {
                        characterPrefabs = new Dictionary<string, string>();
                    }
                    characterPrefabs.Add( lower, keys[lower] as string );
                }
            }
        }

        public bool CanToyUseItem(string toyType) {
            if (allowedToys == null) { return true; }
            return Enumerable.Contains(allowedToys, toyType);
        }

        /// <summary>
        /// Every plain condition must be among the defines, and every "!x" condition must be
        /// absent. A single "all" define passes everything. For example, conditionals
        /// ["water","!night"] pass with defines ["water"] and fail with ["water","night"].
        /// </summary>
        public bool CheckConditionals(string[] defines) {
            if (conditionals == null || conditionals.Length == 0) {
                return true;
            }

            if (defines == null || defines.Length == 0) {
                return false;
            }

            if (defines.Length == 1 && defines[0] == "all") {
                return true;
            }
            
            for (int i = 0; i < conditionals.Length; i++) {
                string condition = conditionals[i];
                if (condition[0] == '!') {
                    if (Enumerable.Contains(defines, condition.Substring(1))) {
                        return false;
                    }
                } else if (!Enumerable.Contains(defines, condition)) {
                    return false;
                }
            }

            return true;
        }

        public string GetPrefab(string toyType) {
            if (characterPrefabs != null && characterPrefabs.ContainsKey(toyType)) {
                // The "CustomItem-" prefix must match the prefab names registered in
                // CustomizeItemRegister. CharacterEquip.FindEquippedItems also relies on it.
                return "CustomItem-"+ characterPrefabs[toyType];
            }
            return "CustomItem-"+ defaultPrefab;
        }

        public string GetIconName() {
            return defaultPrefab +".png";
        }
    }

    /// <summary>
    /// Runs only once. If the resource is missing, the dictionary stays empty and later calls won't
    /// retry. Duplicate ids in the data throw on Add.
    /// </summary>
    public static void Load() {
        if (items != null) { return; }

        items = new  Dictionary<int, CustomizeItems.Item>();
        var textAsset = Resources.Load("customizeItems") as TextAsset;
        if (textAsset != null) {
            Hashtable hashtable = MiniJsonExtensions.hashtableFromJson(textAsset.text);
            ArrayList jsonItems = hashtable["items"] as ArrayList;
            foreach (IDictionary itemJson in jsonItems) {
                int id = (int)((double)itemJson["id"]);
                items.Add(id, new CustomizeItems.Item(itemJson));
            }
        }
    }

    public static CustomizeItems.Item GetItem(int itemID) {
        if (items == null) { return null; }
        CustomizeItems.Item item;
        if (items.TryGetValue(itemID, out item)) {
            return item;
        }
        return null;
    }

    /// <summary>
    /// Types not listed in itemTypes, such as "mainhand", return 0.
    /// </summary>
    public static int GetTypeMaxCount(string type) {
        var typeIndex = System.Array.IndexOf(itemTypes, type);
        if (typeIndex >= 0 && typeIndex < itemTypeMaxCount.Length) {
            return itemTypeMaxCount[typeIndex];
        }
        return 0;
    }

    /// <summary>
    /// Requires Load to have run first, because items is null until then.
    /// </summary>
    public static CustomizeItems.Item[] RetrieveItems(int category, string toyType) {
        List<CustomizeItems.Item> itemList = new List<CustomizeItems.Item>();

        foreach (var item in items) {
            if (item.Value.category == category && item.Value.CanToyUseItem(toyType)) {
                itemList.Add(item.Value);
            }
        }
        
        return itemList.ToArray();
    }
}
