using UnityEngine;

/// <summary>
/// Destroys its game object once destroyTime seconds have passed.
/// </summary>
public class GameObjectDeleteAfterTime : MonoBehaviour
{
    public float destroyTime = 45.0f;
    private float aliveTimer = 0.0f;

  // Use this for initialization
  void Start () 
  {
    this.aliveTimer = 0.0f;
  }
	
  // Update is called once per frame
  void Update () 
  {
    this.aliveTimer += Time.deltaTime;
    // With a destroyTime of zero or less the object goes on the first Update.
    if(this.aliveTimer >= this.destroyTime)
    {
      Destroy(this.gameObject);
    }
  }
}
