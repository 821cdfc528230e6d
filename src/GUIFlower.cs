using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a ring of leaf sprites and shows a chosen run of them.
/// </summary>
public class GUIFlower : MonoBehaviour
{
  public Sprite leafSprite;
  public int leafCount = 10;
  public float distance = 10.0f;
  public float extraAngle = 0.0f;
  private List<GameObject> leaves = new List<GameObject>();

	// Use this for initialization
	void Start ()
  {
    //Create all the leaves at start
    for(int i = 0; i < this.leafCount; i++)
    {
      // Leaves sit evenly around the circle; with 10 leaves, leaf 3 is at 108 degrees.
      float angle = Mathf.PI * 2.0f * ((float)i / (float)this.leafCount);
      Vector3 position = new Vector3(Mathf.Cos(angle) * this.distance, Mathf.Sin(angle) * this.distance, 0.0f);

      GameObject leaf = new GameObject("flowerLeaf" + i, typeof(SpriteRenderer));
      this.leaves.Add(leaf);
      leaf.layer = this.gameObject.layer;
      leaf.transform.parent = this.transform;
      leaf.transform.localPosition = position;
      // Each leaf points outward along its angle, plus extraAngle degrees.
      leaf.transform.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg + this.extraAngle);
      leaf.transform.localScale = Vector3.one;

      SpriteRenderer sprite = leaf.GetComponent<SpriteRenderer>();
      sprite.sprite = this.leafSprite;
    }
	}

  /// <summary>
  /// Just some helper method so you don't need to worry about the leaf indexing.
  /// You can choose how many leaves are visible, and where in the circle they should
  /// start. Then you can also choose if you count forward round the circle, otherwise
  /// it will count backwards.
  /// </summary>
  public void SetVisibleLeaves(int startIndex, int count, bool countForward)
  {
    // Shows count leaves starting at startIndex and hides the rest, going forward or backward with
    // wrap.
    if(countForward)
    {
      for(int i = 0; i < startIndex; i++)
      {
        if(this.leaves[i].activeSelf)
        {
          this.leaves[i].SetActive(false);
        }
      }

      for(int i = 0; i < count; i++)
      {
        // Wraps past the end, so start 8 count 4 of 10 shows 8, 9, 0, 1.
        int index = (i + startIndex) % this.leaves.Count;
        if(!this.leaves[index].activeSelf)
        {
          this.leaves[index].SetActive(true);
        }
      }
      
      // Hides only the leaves after the run; wrapped leaves at the front were hidden by the first
      // loop and shown again by the second.
      for(int i = startIndex + count; i < this.leaves.Count; i++)
      {
        if(this.leaves[i].activeSelf)
        {
          this.leaves[i].SetActive(false);
        }
      }
    }
    else
    {
      for(int i = 0; i <= startIndex - count; i++)
      {
        if(this.leaves[i].activeSelf)
        {
          this.leaves[i].SetActive(false);
        }
      }
      
      for(int i = 0; i < count; i++)
      {
        // Counts back from startIndex, wrapping under zero to the end of the list.
        int index = startIndex - i;
        if(index < 0)
        {
          index += this.leaves.Count;
        }
        if(!this.leaves[index].activeSelf)
        {
          this.leaves[index].SetActive(true);
        }
      }
      
      // When the run wraps below zero, the end moves in so the wrapped leaves at the end stay
      // shown; start 1 count 3 of 10 keeps leaf 9.
      for(int i = startIndex + 1, end = this.leaves.Count + Mathf.Min(0, startIndex - count + 1); i < end; i++)
      {
        if(this.leaves[i].activeSelf)
        {
          this.leaves[i].SetActive(false);
        }
      }
    }
  }
}
