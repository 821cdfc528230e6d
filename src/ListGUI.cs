using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void ListItemClickDelegate();

/// <summary>
/// Gives the index of the clicked item together with the item.
/// </summary>
public delegate void ListItemIndexClickDelegate(int itemIndex, ListGUI.ListItem item);

/// <summary>
/// Paged grid of item slots. Pages are 1-based; page N shows items (N-1)*ItemsPerPage up to
/// ItemsPerPage entries, and slots past the last item are deactivated.
/// </summary>
public abstract class ListGUI : SwipeControl
{
    public bool customItemFilling = false;
    public bool sorted = false;
    public bool canClickOnDisabledItems = false;
    public bool allowItemDragging = false;
    public Camera draggingCamera;

    protected bool isInitialized = false;
    private GameObject[] itemSpots;
    private SpriteRenderer[] icons;
    private SpriteRenderer[] focusedIcons;
    private TextMesh[] textMeshes;
    private Renderer[] renderers;
    private Renderer[] secondRenderers;
    private GameObject[] selectedBackgrounds;
    private GameObject[] checkedObjects;

    public Sprite notFoundSprite;
    public Transform placeItemsUnder;
    public GameObject itemSpotPrefab;
    public int itemsPerRow = 4;
    public int itemsPerColumn = 4;
    public TextMesh pageNumberText;
    public GameObject nextPageButton;
    public GameObject previousPageButton;

    // Layout properties
    public bool sortAscending = true;
    public Vector2 offsetBetweenItem = new Vector2(10.0f, 10.0f);
    public Vector3 itemSpotScale = Vector3.one;
    public Color selectedItemColor = Color.yellow;
    public Color defaultItemColor = Color.white;
    public Color disabledItemColor = new Color(0.5f, 0.5f, 0.5f, 0.2f);

    // Public events
    [HideInInspector]
    public ListItemIndexClickDelegate onClickItem;

    private List<ListItem> items = new List<ListItem>();
    private int currentPage = 1;
    private int selectedIndex = -1;
    public ListItem[] initialItems;

    /// <summary>
    /// Entries may be null; they still take a slot and a page position but are never filled or
    /// clickable.
    /// </summary>
    public int ItemCount { get { return this.items.Count; } }

    public int ItemsPerPage { get; private set; }

    public int CurrentPage
    {
        get { return this.currentPage; }
        set
        {
            // The lower bound 0 is lifted back to 1 by OnItemsUpdated, so the stored page is never
            // below 1 after this setter.
            this.currentPage = Mathf.Clamp(value, 0, this.PageCount);
            OnItemsUpdated();
        }
    }

    /// <summary>
    /// Rounds up: 17 items at 16 per page gives (16/16)+1 = 2 pages. With no items it gives
    /// (-1/16)+1 = 1, because integer division truncates toward zero.
    /// </summary>
    public int PageCount { get { return (ItemsPerPage == 0) ? 0 : (((ItemCount - 1) / this.ItemsPerPage) + 1); } }

    public int SelectedIndex
    {
        get { return this.selectedIndex; }
        // Clamped to -1..ItemCount-1; -1 means no selection. The clamp runs after the change test,
        // so setting an out-of-range value can still raise OnSelectionChanged when the clamped
        // result is unchanged.
        set
        {
            if (this.selectedIndex != value)
            {
                this.selectedIndex = value;
                if (this.selectedIndex < -1)
                    this.selectedIndex = -1;
                else if (this.selectedIndex >= ItemCount)
                    this.selectedIndex = ItemCount - 1;

                this.OnSelectionChanged();
            }
        }
    }

    public ListItem SelectedItem
    {
        get
        {
            // Null both for no selection and for a selected entry that is itself null.
            return (this.selectedIndex >= 0 && this.selectedIndex < ItemCount) ? items[selectedIndex] : null;
        }
    }
    
    /// <summary>
    /// Unity Awake.
    /// </summary>
    protected new void Awake()
    {
        // The base Awake runs before the slot grid is built, so the swipe state is set up first.
        base.Awake();

        if (this.itemsPerRow <= 0)
            throw new ArgumentOutOfRangeException("itemsPerRow", "Items per row cannot be zero or negative.");

        if (this.itemsPerColumn <= 0)
            throw new ArgumentOutOfRangeException("itemsPerColumn", "Items per column cannot be zero or negative.");

        // Builds the slots and marks the list initialized; edits made before this only touch the
        // item collection and are drawn here.
        SetupList();
    }

    private Vector3 lastDragPos = Vector3.zero;
    private bool draggingItem = false;
    private float dragDepth;

    /// <summary>
    /// Unity update.
    /// </summary>
    protected new void Update()
    {
        base.Update();

        // While an item drag is active, the first touch is followed every frame and reported only
        // when its world position changes.
        if (this.draggingItem)
        {
            Touch[] touches = Input.touches;
            if (touches.Length > 0)
            {
                Vector3 screenPos = new Vector3(touches[0].position.x, touches[0].position.y, 0.0f);
                Vector3 worldPos = this.draggingCamera.ScreenToWorldPoint(screenPos);
                // Keeps the depth captured at drag start so the dragged position stays on one
                // plane whatever the camera returns for z.
                worldPos.z = this.dragDepth;

                if (worldPos != this.lastDragPos)
                {
                    OnItemDragUpdate(worldPos);
                    this.lastDragPos = worldPos;
                }
            }
        }
    }

    /// <summary>
    /// Gets an item within this list.
    /// </summary>
    /// <param name="index">
    /// The index of the item to get.
    /// </param>
    /// <returns>
    /// The item.
    /// </returns>
    public ListItem GetItem(int index)
    {
        if (index < 0 || index >= this.items.Count)
            throw new ArgumentOutOfRangeException("index", index, "The index is out of range of this list.");

        return this.items[index];
    }

    /// <summary>
    /// Adds a new item to the list.
    /// </summary>
    /// <param name="item">
    /// The new item.
    /// </param>
    public void AddItem(ListItem item)
    {
        // The back-reference lets the item's SetEnabled/SetChecked helpers redraw this list.
        if (item != null)
            item.list = this;

        this.items.Add(item);

        // Before initialization the grid does not exist yet, so only the collection is changed.
        if (this.isInitialized)
        {
            if (this.sorted)
                Sort();
            else
                OnItemsUpdated();
        }
    }

    /// <summary>
    /// Replaces an existing item with a new one at a given position within this list.
    /// </summary>
    /// <param name="index">
    /// The index of the item to set.
    /// </param>
    /// <param name="item">
    /// The new item.
    /// </param>
    public void SetItem(int index, ListItem item)
    {
        if (index < 0 || index >= this.items.Count)
            throw new ArgumentOutOfRangeException("index", index, "The index is out of range of this list.");

        if (item != null)
            item.list = this;

        this.items[index] = item;

        if (this.isInitialized)
        {
            if (this.sorted)
                Sort();
            else
                OnItemsUpdated();
        }
    }

    /// <summary>
    /// Removes an item from this list located at a given position.
    /// </summary>
    /// <param name="index">
    /// The index of the item to remove.
    /// </param>
    public void RemoveItemAt(int index)
    {
        if (index < 0 || index >= this.items.Count)
            throw new ArgumentOutOfRangeException("index", index, "The index is out of range of this list.");

        ListItem selected = SelectedItem;
        this.items.RemoveAt(index);
        // The selection follows its item, and ends with it.
        this.selectedIndex = (selected != null) ? this.items.IndexOf(selected) : -1;

        if (this.isInitialized)
        {
            if (this.sorted)
                Sort();
            else
                OnItemsUpdated();
        }
    }

    /// <summary>
    /// Removes a range of items from this list.
    /// </summary>
    /// <param name="index">
    /// Start position within this list.
    /// </param>
    /// <param name="count">
    /// Number of items to remove.
    /// </param>
    public void RemoveItemRange(int index, int count)
    {
        if (index < 0 || index >= this.items.Count)
            throw new ArgumentOutOfRangeException("index", index, "The index is out of range of this list.");

        if (count < 0 || (index + count) > this.items.Count)
            throw new ArgumentOutOfRangeException("count", count, "There is less elements left in this list than you tried to remove.");

        // Zero is checked after the range tests, so a zero count with an index outside the list
        // still throws.
        if (count == 0)
            return;

        ListItem selected = SelectedItem;
        this.items.RemoveRange(index, count);
        this.selectedIndex = (selected != null) ? this.items.IndexOf(selected) : -1;

        if (this.isInitialized)
        {
            if (this.sorted)
                Sort();
            else
                OnItemsUpdated();
        }
    }

    /// <summary>
    /// Removes an item from this list.
    /// </summary>
    /// <param name="item">
    /// The item to remove.
    /// </param>
    /// <returns>
    /// True if the item was removed, false if it was not found.
    /// </returns>
    public bool RemoveItem(ListItem item)
    {
        ListItem selected = SelectedItem;
        if (this.items.Remove(item))
        {
            this.selectedIndex = (selected != null) ? this.items.IndexOf(selected) : -1;
            if (this.isInitialized)
            {
                if (this.sorted)
                    Sort();
                else
                    OnItemsUpdated();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes an item from this list with a given tag.
    /// </summary>
    /// <param name="tag">
    /// The tag to look for.
    /// </param>
    /// <returns>
    /// True if an item with this tag was removed, false if it was not found.
    /// </returns>
    public bool RemoveItemWithTag(object tag)
    {
        // A null tag never matches, even against items whose tag is null.
        if (tag == null)
            return false;

        for (int i = 0; i < items.Count; i++)
        {
            // Only the first match is removed. Null entries in the list are skipped.
            if (items[i] != null && tag.Equals(items[i].tag))
            {
                this.RemoveItemAt(i);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears all items.
    /// </summary>
    public void ClearItems()
    {
        // The redraw runs before the page is reset; it already clamps the page to 1 for an empty
        // list.
        this.items.Clear();
        this.selectedIndex = -1;

        if (isInitialized)
            OnItemsUpdated();

        this.currentPage = 1;
    }

    /// <summary>
    /// Changes the current page if other pages are available.
    /// </summary>
    public void NextPage()
    {
        var pageCount = this.PageCount;
        if (this.currentPage < pageCount)
        {
            this.currentPage++;
            OnItemsUpdated();
        }
    }

    /// <summary>
    /// Changes the current page if not already pointing to the first one.
    /// </summary>
    public void PreviousPage()
    {
        if (this.currentPage > 1)
        {
            this.currentPage--;
            OnItemsUpdated();
        }
    }

    /// <summary>
    /// Sorts the items on this list.
    /// </summary>
    public void Sort()
    {
        if (items.Count < 1)
        {
            OnItemsUpdated();
            return;
        }
        
        // Direction is flipped by negating the comparison. List.Sort is not stable, so items that
        // compare equal may change order; the default CompareTo returns 0 for every pair. Null
        // entries sort after all others.
        ListItem selected = SelectedItem;
        items.Sort(delegate (ListItem x, ListItem y) { if (x == null || y == null) return (x == null ? 1 : 0) - (y == null ? 1 : 0); return x.CompareTo(y) * (this.sortAscending ? 1 : -1); });
        this.selectedIndex = (selected != null) ? this.items.IndexOf(selected) : -1;
        OnItemsUpdated();
    }

    private void SetupList()
    {
        // Slot count is fixed here; changing itemsPerRow or itemsPerColumn later takes effect only
        // through RebuildList.
        this.ItemsPerPage = itemsPerRow * itemsPerColumn;
        itemSpots = new GameObject[this.ItemsPerPage];
        icons = new SpriteRenderer[this.ItemsPerPage];
        focusedIcons = new SpriteRenderer[this.ItemsPerPage];
        textMeshes = new TextMesh[this.ItemsPerPage];
        renderers = new Renderer[this.ItemsPerPage];
        secondRenderers = new Renderer[this.ItemsPerPage];
        selectedBackgrounds = new GameObject[this.ItemsPerPage];
        checkedObjects = new GameObject[this.ItemsPerPage];

        for (int i = 0; i < this.ItemsPerPage; i++)
        {
            int x, y;
            CalculateRowCol(i, out x, out y);
            var slotPosition = CalculateItemPosition(x, y);

            itemSpots[i] = (GameObject)GameObject.Instantiate(this.itemSpotPrefab, Vector3.zero, Quaternion.identity);
            itemSpots[i].transform.parent = this.placeItemsUnder;
            itemSpots[i].transform.localPosition = slotPosition;
            itemSpots[i].transform.localScale = itemSpotScale;

            var btn = itemSpots[i].GetComponent<Button>();
            if (btn != null)
            {
                // Each slot's button reports to this object with its slot index as text;
                // OnButtonPress parses that text back into the slot position.
                btn.eventReceivers = new GameObject[] { gameObject };
                btn.eventMessage = "OnButtonPress";
                btn.buttonData = i.ToString();
            }

            renderers[i] = itemSpots[i].GetComponent<MeshRenderer>();
            textMeshes[i] = itemSpots[i].GetComponentInChildren<TextMesh>();
            icons[i] = itemSpots[i].GetComponent<SpriteRenderer>();

            // A slot without its own SpriteRenderer falls back to the button's normal and pressed
            // state sprites.
            if ((icons[i] == null) && (btn != null) && (btn.noNormalState == false))
            {
                icons[i] = btn.stateNormal.GetComponent<SpriteRenderer>();
                focusedIcons[i] = btn.stateOn.GetComponent<SpriteRenderer>();
            }

            var selectedBg = itemSpots[i].transform.Search("selected");
            selectedBackgrounds[i] = (selectedBg != null) ? selectedBg.gameObject : null;

            var checkedObj = itemSpots[i].transform.Search("checked");
            checkedObjects[i] = (checkedObj != null) ? checkedObj.gameObject : null;

            OnSlotCreated(itemSpots[i]);
        }

        if (initialItems != null && initialItems.Length > 0)
        {
            this.items.AddRange(initialItems);
            // Initial items are added once; clearing the field stops a rebuild from adding them
            // again.
            initialItems = null;
        }
        
        if (this.sorted)
            Sort();
        else
            OnItemsUpdated();

        // Set last, so the Sort/OnItemsUpdated calls above do not count as post-initialization
        // edits.
        this.isInitialized = true;
    }

    private void UpdateItemSpots()
    {
        int firstIndex = (this.currentPage - 1) * this.ItemsPerPage;
        // Slots to fill on this page: 17 items, 16 per page, page 2 gives min(16, 17-16) = 1.
        int end = Mathf.Min(this.ItemsPerPage, items.Count - firstIndex);
        if (end < 0) // Just in case someone messes with the list from another thread AFTER the initial check
            end = 0;

        for (int i = 0; i < end; i++)
        {
            if (itemSpots[i].activeSelf == false)
                itemSpots[i].SetActive(true);

            int itemIndex = firstIndex + i;
            ListItem item = items[itemIndex];

            if (item != null)
            {
                if (!customItemFilling)
                {
                    if (icons[i] != null)
                    {
                        if (item.sprite != null)
                        {
                            icons[i].sprite = item.sprite;
                            // When the slot has both icon sprites, the grey shader target becomes
                            // the icon's own renderer instead of the slot's.
                            if (focusedIcons[i] != null)
                                renderers[i] = icons[i].GetComponent<Renderer>();
                        }
                        else if (this.notFoundSprite != null)
                        {
                            icons[i].sprite = this.notFoundSprite;
                            Debug.LogWarning("Sprite not set for an item in the list. Using unknown icon.");
                        }
                        else
                        {
                            Debug.LogWarning("Sprite not set for an item in the list. Unknown icon is not availabe.");
                        }
                    }

                    if (focusedIcons[i] != null)
                    {
                        if (item.focusedSprite != null)
                        {
                            focusedIcons[i].sprite = item.focusedSprite;
                            if (icons[i] != null)
                                secondRenderers[i] = focusedIcons[i].GetComponent<Renderer>();
                        }
                        else if (item.sprite != null)
                        {
                            // With no focused sprite, the pressed state shows the normal sprite.
                            focusedIcons[i].sprite = item.sprite;
                        }
                        else if (this.notFoundSprite != null)
                        {
                            focusedIcons[i].sprite = this.notFoundSprite;
                            Debug.LogWarning("Focused sprite not set for an item in the list. Using unknown icon.");
                        }
                        else
                        {
                            Debug.LogWarning("Focused sprite not set for an item in the list. Unknown icon is not availabe.");
                        }
                    }

                    if (renderers[i] != null)
                    {
                        // Reading .material gives the renderer its own material copy, so greying
                        // one slot leaves the others unchanged.
                        Material iconMat = renderers[i].material;
                        if (iconMat != null && iconMat.HasProperty("_GreyAmount"))
                        {
                            iconMat.SetFloat("_GreyAmount", (item.enabled) ? (0.0f) : (1.0f));
                        }
                    }

                    if (secondRenderers[i] != null)
                    {
                        Material iconMat = secondRenderers[i].material;
                        if (iconMat != null && iconMat.HasProperty("_GreyAmount"))
                        {
                            iconMat.SetFloat("_GreyAmount", (item.enabled) ? (0.0f) : (1.0f));
                        }
                    }

                    if (textMeshes[i] != null)
                    {
                        // Disabled takes priority over selected.
                        Color newColor = this.defaultItemColor;
                        if (!item.enabled)
                            newColor = this.disabledItemColor;
                        else if (selectedIndex == itemIndex)
                            newColor = this.selectedItemColor;

                        textMeshes[i].text = item.text;
                        textMeshes[i].GetComponent<Renderer>().material.color = newColor;
                    }

                    if (selectedBackgrounds[i] != null)
                        selectedBackgrounds[i].SetActive(this.selectedIndex == itemIndex);

                    if (checkedObjects[i] != null)
                        checkedObjects[i].SetActive(item.isChecked);

                }

                // Runs even with customItemFilling set; it is the only fill step in that mode.
                item.OnItemFill(itemSpots[i]);
            }
        }

        // Hides slots past the last item, including every slot when the list is empty.
        for (int i = end; i < this.ItemsPerPage; i++)
        {
            if (itemSpots[i].activeSelf == true)
                itemSpots[i].SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the whole list. Call this if you change itemsPerRow and itemsPerColumn.
    /// </summary>
    protected void RebuildList()
    {
        // Clears the slot objects and their lookup arrays before SetupList allocates them again at
        // the new size.
        for (int i = 0; i < itemSpots.Length; i++)
        {
            Destroy(itemSpots[i]);
            itemSpots[i] = null;
        }

        itemSpots = null;
        icons = null;
        focusedIcons = null;
        textMeshes = null;
        renderers = null;
        selectedBackgrounds = null;
        checkedObjects = null;

        this.SetupList();
    }

    /// <summary>
    /// Calculates the column and row of the item spot with a given index.
    /// </summary>
    /// <param name="index">
    /// The index of an item.
    /// </param>
    /// <param name="x">
    /// The position on the current row in this list (from left to right, starting with 0).
    /// </param>
    /// <param name="y">
    /// The position on the current column in this list (from top to bottom, starting with 0).
    /// </param>
    protected virtual void CalculateRowCol(int index, out int x, out int y)
    {
        // Row-major order: with 4 per row, index 6 gives x=2, y=1.
        x = index % this.itemsPerRow;
        y = index / this.itemsPerRow;
    }

    /// <summary>
    /// Calculates the position of an item spot on the screen.
    /// </summary>
    /// <param name="x">
    /// The position on the current row in this list (from left to right, starting with 0).
    /// </param>
    /// <param name="y">
    /// The position on the current column in this list (from top to bottom, starting with 0).
    /// </param>
    /// <returns>
    /// A position relative to the list.
    /// </returns>
    protected virtual Vector3 CalculateItemPosition(int x, int y)
    {
        // Rows grow downward, so y is negated.
        return new Vector3(x * offsetBetweenItem.x, -y * offsetBetweenItem.y, 0);
    }

    /// <summary>
    /// Called when this object registers a swipe motion (selects next or previous page of items).
    /// </summary>
    /// <param name="swipe">
    /// The motion.
    /// </param>
    protected override void OnSwipeMotion(SwipeControl.SwipeData swipe)
    {
        // A left swipe moves forward a page, the usual content-follows-finger direction.
        if (swipe.swipeType == SwipeType.Left)
            NextPage();
        else if (swipe.swipeType == SwipeType.Right)
            PreviousPage();
    }

    /// <summary>
    /// Forcefully calls the update for this list.
    /// </summary>
    protected void OnItemsUpdated()
    {
        // Get/Set the page count
        var pc = PageCount;
        // An empty list still shows as page 1 of 1.
        if (pc < 1)
            pc = 1;

        if (this.currentPage > pc)
            this.currentPage = pc;

        // Clamp the current page
        if (this.currentPage < 1)
            this.currentPage = 1;

        if (this.pageNumberText != null)
            this.pageNumberText.text = this.currentPage + " / " + pc;

        if (this.previousPageButton != null)
            this.previousPageButton.SetActive(this.currentPage > 1);

        if (this.nextPageButton != null)
            this.nextPageButton.SetActive(this.currentPage < pc);

        UpdateItemSpots();
    }
    
    /// <summary>
    /// Call this method when our selected item has been changed.
    /// </summary>
    protected virtual void OnSelectionChanged()
    {
        UpdateItemSpots();
    }

    /// <summary>
    /// Called when an item in the list has been pressed (or touched).
    /// </summary>
    /// <param name="ev">
    /// Touchscreen event.
    /// </param>
    private void OnButtonPress(Button.Event ev)
    {
        // A tap ends any drag that is still active before the tap is handled as a click.
        if (ev.touch.tap)
        {
            if(draggingItem)
            {
                OnItemDragEnd();
                draggingItem = false;
            }

            int itemSpotIndex;
            if (Int32.TryParse(ev.data, out itemSpotIndex))
            {
                if (itemSpotIndex >= 0 && itemSpotIndex < ItemsPerPage)
                {
                    // Converts the slot position on this page into an index in the whole list.
                    int firstIndex = (this.currentPage - 1) * this.ItemsPerPage;
                    int index = firstIndex + itemSpotIndex;
                    if (index >= 0 && index < items.Count)
                    {
                        ListItem item = items[index];

                        if (item != null)
                        {
                            if (canClickOnDisabledItems || item.enabled)
                            {
                                // Selection changes before the item's own callback and the
                                // list-wide callback fire, so both see the new SelectedIndex.
                                OnItemPressed(index);
                                            
                                if (item.onClick != null)
                                    item.onClick();
                                if (onClickItem != null)
                                    onClickItem(index, item);
                            }
                        }
                    }
                }
            }
        }
        else if (this.allowItemDragging)
        {
            if (ev.touch.beginTouch)
            {
                int itemSpotIndex;
                if (Int32.TryParse(ev.data, out itemSpotIndex))
                {
                    if (itemSpotIndex >= 0 && itemSpotIndex < ItemsPerPage)
                    {
                        int firstIndex = (this.currentPage - 1) * this.ItemsPerPage;
                        int index = firstIndex + itemSpotIndex;
                        if (index >= 0 && index < items.Count)
                        {
                            ListItem item = items[index];

                            if (item != null)
                            {
                                if (canClickOnDisabledItems || item.enabled)
                                {
                                    draggingItem = true;
                                    OnItemDragStart(index, ev.touch.position);

                                    this.lastDragPos = ev.touch.position;
                                    // The world z where the touch began becomes the fixed depth
                                    // for the rest of the drag.
                                    this.dragDepth = this.lastDragPos.z;
                                }
                            }
                        }
                    }
                }
            }
            else if (ev.touch.endTouch)
            {
                // Ends the drag on any touch release, even when no drag was started.
                OnItemDragEnd();
                draggingItem = false;
                this.lastDragPos = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Called when an item in the list has been pressed (or touched).
    /// </summary>
    /// <param name="itemIndex">
    /// The index of the item within the list.
    /// </param>
    protected virtual void OnItemPressed(int itemIndex)
    {
        SelectedIndex = itemIndex;
    }

    protected virtual void OnItemDragStart(int itemIndex, Vector3 position)
    {}

    protected virtual void OnItemDragUpdate(Vector3 position)
    {}

    protected virtual void OnItemDragEnd()
    {}


    protected virtual void OnSlotCreated(GameObject slot)
    {}

    [Serializable]
    public class ListItem : IComparable<ListItem>, IComparable
    {
        internal ListGUI list;
        public string text = string.Empty;
        public Sprite sprite;
        public Sprite focusedSprite;
        public bool enabled = true;
        public bool isChecked = false;
        public object tag;
        [HideInInspector]
        public ListItemClickDelegate onClick;

        public ListItem() { }

        public ListItem(string text, Sprite sprite)
        {
            this.text = text;
            this.sprite = sprite;
        }

        public ListItem(string text, Sprite sprite, ListItemClickDelegate onClick)
        {
            this.text = text;
            this.sprite = sprite;
            this.onClick = onClick;
        }

        public void SetEnabled(bool state)
        {
            this.enabled = state;
            if (this.list != null)
                this.list.OnItemsUpdated();
        }

        public void ToggleEnabled()
        {
            this.enabled = !this.enabled;
            if (this.list != null)
                this.list.OnItemsUpdated();
        }

        public void SetChecked(bool state)
        {
            this.isChecked = state;
            if (this.list != null)
                this.list.OnItemsUpdated();
        }

        public void ToggleCheck()
        {
            this.isChecked = !this.isChecked;
            if (this.list != null)
                this.list.OnItemsUpdated();
        }

        public virtual void OnItemFill(GameObject itemSlot)
        {}

        #region IComparable implementation

        public int CompareTo(object other)
        {
            // Non-ListItem values and null compare as equal rather than throwing.
            if (other is ListItem) //this will automatically "fail" for null casts
                return CompareTo(other as ListItem);
            else
                return 0;
        }

        public virtual int CompareTo(ListItem other)
        {
            return 0;
        }

        #endregion
    }
}
