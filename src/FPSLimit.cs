/*
 * Sets the engine's target frame rate once, when the component wakes.
 */
using UnityEngine;

public class FPSLimit : MonoBehaviour
{
  public int mobileFrameRate = 30;
  public int standaloneFrameRate = 60;
  
  void Awake()
  {
      Application.targetFrameRate = this.mobileFrameRate;
  }
}
