using UnityEngine;


public delegate void ListItemClickDelegate();
/// <summary>
/// Gives the index of the clicked item together with the item.
/// </summary>
public delegate void ListItemIndexClickDelegate(int itemIndex, ListGUI.ListItem item);
