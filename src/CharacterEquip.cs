/*
 * Spawns and tracks the customization item objects attached to a character's bone slots. Reload
 * reads the CustomizeData from a CustomizeDataHolder found on this object, its children or its
 * parent's hierarchy. It then destroys every tracked item and instantiates each equipped item's
 * prefab under the slot that its type maps to. Items of type "other" can also depend on defines:
 * EquipConditional and UnequipConditional change the define list, and CheckConditionalItems
 * destroys conditional items whose conditions no longer hold. CustomizeItems.Load runs in Awake,
 * so item lookups already work when OnEnable triggers the first Reload.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CharacterEquip : MonoBehaviour {
    
    public GameObject equipmentReloadParticlesPrefab;

    /// <summary>
    /// Holds every spawned item object, conditional ones included. DestroyItems empties it, and
    /// CheckConditionalItems removes the entries it destroys.
    /// </summary>
    private List<GameObject> equippedItems = new List<GameObject>();

    /// <summary>
    /// Maps an item id to its spawned object for the conditional ("other") items now in the scene.
    /// A key here stops that id from being spawned again.
    /// </summary>
    private Dictionary<int, GameObject> conditionalItems = new Dictionary<int, GameObject>();

    /// <summary>
    /// Passed to Item.GetPrefab to choose a per-toy prefab. Per-toy keys in the item data are
    /// lowercase toy type names.
    /// </summary>
    public string toyType = "bada";

    /// <summary>
    /// Defines tested by Item.CheckConditionals. Duplicates are kept as they were added.
    /// </summary>
    private List<string> defines = new List<string>();

    public bool inToySelection { get; set; }

    /// <summary>
    /// Applied by OnSpawedConditionalItem only while inToySelection is set.
    /// </summary>
    private Vector3 conditionalItemOffset = new Vector3(-0.55f, 0.0f, -0.33f);
    private Quaternion conditionalItemRotation = Quaternion.Euler( 90.0f, 0.0f, -180.0f );

    public CustomizeData ToyCustomize { get; set; }

    void Awake() {
        CustomizeItems.Load();
    }

    void OnEnable() {
        Reload();
    }

    /// <summary>
    /// Leaves ToyCustomize unchanged when no holder is found, so a value assigned through the
    /// property survives a Reload.
    /// </summary>
    private void GetCustomizeData() {
        var customizeDataHolder = GetComponentInChildren<CustomizeDataHolder>();
        if (customizeDataHolder == null && transform.parent != null) {
            customizeDataHolder = transform.parent.GetComponentInChildren<CustomizeDataHolder>();
        }
        if (customizeDataHolder != null) {
            ToyCustomize = customizeDataHolder.Data;
        }
    }

    /// <summary>
    /// Maps an item type to bone slot names. "hands" returns two names joined by ';', which Reload
    /// splits to spawn one copy per mitten. "other" uses the item's own slot, and unknown types
    /// return null. The toyType parameter is not read.
    /// </summary>
    string GetSlotNameByType(string toyType, string type, string otherSlot) {
        if (type == "hat") { return "Bip01 Hat"; }
        if (type == "gloria") { return "Bip01 Gloria"; }
        if (type == "face") { return "Bip01 Face"; }
        if (type == "back") { return "Bip01 Back"; }
        if (type == "neck") { return "Bip01 NeckSlot"; }
        if (type == "hands") { return "Bip01 L Mittens;Bip01 R Mittens"; }
        if (type == "mainhand") { return "Bip01 L Hold"; }
        if (type == "offhand") { return "Bip01 R Hold"; }
        if (type == "other") { return otherSlot; }
        return null;
    }

    /// <summary>
    /// Returns the number of list entries processed, counting entries whose object was already
    /// destroyed. Reload treats any nonzero count as a change that warrants particles.
    /// </summary>
    public int DestroyItems() {
        int destroyedItems = 0;
        foreach (GameObject itemObj in equippedItems) {
            if (itemObj != null) {
                Destroy(itemObj);
            }
            destroyedItems += 1;
        }
        equippedItems.Clear();
        conditionalItems.Clear();
        return destroyedItems;
    }

    // Finds the items that already exist in the hierarchy.
    public void FindEquippedItems() {
        // Collects this object and its active descendants whose names start with the prefix added
        // by Item.GetPrefab, so DestroyItems can later remove items this component did not spawn.
        // Entries already in the list are not checked, so calling it twice adds them twice.
        Transform[] transforms = GetComponentsInChildren<Transform>();
        foreach (Transform t in transforms) {
            if (t.name.StartsWith("CustomItem-")) {
                equippedItems.Add(t.gameObject);
            }
        }
    }

    public void Reload() {
        bool createReloadParticles = true;
        bool spawnReloadParticle = false;

        // Any previous item, even one already destroyed, makes the reload particles eligible.
        spawnReloadParticle |= DestroyItems() > 0;

        GetCustomizeData();

        if (ToyCustomize != null) {
            // This local shadows the equippedItems field. It is the item data array, not the
            // spawned objects.
            var equippedItems = ToyCustomize.GetEquippedItems();

            foreach (var item in equippedItems) {
                if (item.type == "other") {
                    // Skips conditional items that are already spawned or whose conditions fail
                    // against the current defines. DestroyItems has just emptied conditionalItems,
                    // so the first test only catches an id repeated in this list, and it keeps the
                    // Add below from throwing.
                    if (conditionalItems.ContainsKey(item.id) || !item.CheckConditionals(defines.ToArray())) {
                        continue;
                    }
                }

                var prefabName = item.GetPrefab(toyType);
                if (prefabName != null) {
                    var itemSlotName = GetSlotNameByType(toyType, item.type, item.otherSlot);
                    if (itemSlotName != null) {
                        // A single-slot item of type "other" is tracked as conditional. A
                        // multi-slot item is spawned once per sub-slot and is never added to
                        // conditionalItems.
                        if (itemSlotName.IndexOf(';') == -1) {
                            GameObject itemObj = SpawnItem(prefabName, itemSlotName);
                            if (item.type == "other" && itemObj != null) {
                                conditionalItems.Add(item.id, itemObj);
                                OnSpawedConditionalItem( itemObj );
                            }
                        } else {
                            foreach (var subSlotName in itemSlotName.Split(';')) {
                                SpawnItem(prefabName, subSlotName.Trim());
                            }
                        }

                        // createReloadParticles is set true above, so every item with a resolved
                        // slot enables particles.
                        spawnReloadParticle |= createReloadParticles;
                    } else {
                        Debug.LogWarning("Unable to find slot name for item type: " + item.type);
                    }
                } else {
                    Debug.LogWarning("Could not find prefab name for item id: "+ item.id);
                }
            }

            // Particles appear only when item data exists and something was destroyed or given a
            // slot. The spawned copy is a root object, so setting its localRotation leaves it with
            // the prefab's own rotation rather than the character's.
            if (equippedItems.Length > 0 && spawnReloadParticle && equipmentReloadParticlesPrefab != null) {
                var particleRotation = equipmentReloadParticlesPrefab.transform.rotation;
                var reloadParticles = Instantiate(equipmentReloadParticlesPrefab, transform.position, transform.rotation);
                reloadParticles.transform.localRotation = particleRotation;
            }
        }
    }

    /// <summary>
    /// Adds a define, re-checks the conditional items, then spawns "other" items that are newly
    /// satisfied. Returns true only if at least one object was spawned. Unlike Reload, the slot
    /// comes straight from item.otherSlot, so the "hands" split does not apply here.
    /// </summary>
    public bool EquipConditional(string define) {
        defines.Add(define);

        CheckConditionalItems();

        var spawnedItems = false;
        if (ToyCustomize != null) {
            var equippedItems = ToyCustomize.GetEquippedItems();
            foreach (var item in equippedItems) {
                if (item.type == "other" && !conditionalItems.ContainsKey(item.id)) {
                    if (item.CheckConditionals(defines.ToArray())) {
                        var prefabName = item.GetPrefab(toyType);
                        if (prefabName != null) {
                            if (item.otherSlot != null) {
                                var itemObj = SpawnItem(prefabName, item.otherSlot);
                                if (itemObj != null) {
                                    conditionalItems.Add(item.id, itemObj);
                                    OnSpawedConditionalItem(itemObj);
                                    spawnedItems = true;
                                }
                            } else {
                                Debug.LogWarning("Conditional item missing slot. Item id: "+ item.id);
                            }
                        } else {
                            Debug.LogWarning("Could not find prefab name for item id: "+ item.id);
                        }
                    }
                }
            }
        } else {
            Debug.LogWarning("Missing customize data", this);
        }

        return spawnedItems;
    }

    public void UnequipConditional(string define) {
        // List.Remove drops only the first occurrence, so a define added twice stays active until
        // it is removed twice.
        defines.Remove(define);

        CheckConditionalItems();
    }

    /// <summary>
    /// Destroys conditional objects whose item id no longer resolves or whose conditions fail with
    /// the current defines. Keys are gathered first and removed after the loop, because a
    /// Dictionary cannot be modified while it is being enumerated.
    /// </summary>
    public void CheckConditionalItems() {
        // Find conditional items that need to be destroyed (for removing a condition).
        List<int> invalidConditionalItems = new List<int>();
        foreach (var pair in conditionalItems) {
            var item = CustomizeItems.GetItem(pair.Key);
            if (item == null || !item.CheckConditionals(defines.ToArray())) {
                if (pair.Value != null) {
                    Destroy(pair.Value);
                }
                // Keeps the destroyed object out of equippedItems, so DestroyItems won't count it
                // later.
                this.equippedItems.Remove(pair.Value);
                invalidConditionalItems.Add(pair.Key);
            }
        }

        foreach (var invalidItem in invalidConditionalItems) {
            conditionalItems.Remove(invalidItem);
        }
    }

    /// <summary>
    /// In toy selection, moves and turns the item by the fixed offset and rotation, then raises it
    /// by its mesh's half height (bounds extent times local Y scale). For example, extents.y 0.2
    /// with scale.y 2 lifts it by 0.4. Expects a MeshFilter somewhere in the item's hierarchy.
    /// </summary>
    private void OnSpawedConditionalItem( GameObject itemObj ) {
        if ( inToySelection ) {
            Vector3 scale = itemObj.transform.localScale;

            itemObj.transform.localPosition += conditionalItemOffset;
            itemObj.transform.localRotation *= conditionalItemRotation;

            MeshFilter mesh = itemObj.GetComponentInChildren<MeshFilter>();
            Bounds bounds = mesh.mesh.bounds;

            itemObj.transform.localPosition += new Vector3(0.0f, bounds.extents.y*scale.y, 0.0f);
        }
    }

    /// <summary>
    /// Spawns a registered prefab under the named slot. "root" means this transform, and an unknown
    /// slot falls back to this transform with a warning. Returns null when the prefab is not
    /// registered.
    /// </summary>
    GameObject SpawnItem(string prefabName, string slotName) {
        Transform slotTransform = (slotName == "root") ? transform : transform.Search(slotName);
        if (slotTransform == null) {
            Debug.LogWarning("Unable to find transform for slot: "+ slotName);
            slotTransform = transform;
        }
        var itemObj = CustomizeItemRegister.FindPrefab(prefabName);
        GameObject newItem = null;
        if (itemObj != null) {
            newItem = (GameObject) Instantiate(itemObj);
            // A fresh root copy's world pose equals the prefab's own values. Setting parent keeps
            // the world pose, so those values are reapplied as local values, which turns the
            // prefab's transform into an offset from the slot.
            var pos = newItem.transform.position;
            var rot = newItem.transform.rotation;
            var scale = newItem.transform.localScale;
            newItem.transform.parent = slotTransform;
            newItem.transform.localPosition = pos;
            newItem.transform.localRotation = rot;
            newItem.transform.localScale = scale;
            equippedItems.Add(newItem);
        } else {
            Debug.LogWarning("Could not find registered customizable item prefab: "+ prefabName);
        }

        return newItem;
    }
}
