/*
 * At start, sets the renderer's sorting layer by ID when it is non-negative, otherwise by name
 * when one is given, then always sets the sorting order.
 */
using UnityEngine;

public class SetRendererSorting : MonoBehaviour
{
    public string sortingLayerName;
    public int sortingOrder;
    public int sortingLayerID = -1;
	
    void Start ()
    {
        if (sortingLayerID >= 0)
        {
            GetComponent<Renderer>().sortingLayerID = sortingLayerID;
        }
        else if (!string.IsNullOrEmpty(sortingLayerName))
        {
            GetComponent<Renderer>().sortingLayerName = sortingLayerName;
        }

        GetComponent<Renderer>().sortingOrder = sortingOrder;
	}
}
