/*
 * Bobs an object up and down around its stored local position, using a sine of global time.
 */
using UnityEngine;

public class FloatingTransformEffect : MonoBehaviour
{
  public float size = 0.5f;
  public float speed = 0.3f;
  private Vector3 basePosition = Vector3.zero;

  private void Start()
  {
    this.UpdateBasePosition();
  }

  /// <summary>
  /// Call after moving the object, or the next Update snaps it back to the old base.
  /// </summary>
  public void UpdateBasePosition()
  {
    this.basePosition = this.transform.localPosition;
  }

  private void Update()
  {
    Vector3 p = this.basePosition;
    float f = Mathf.Sin(Time.time * this.speed) * this.size;
    this.transform.localPosition = new Vector3(p.x, p.y + f, p.z);
  }
}
