using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using Storytime;

/// <summary>
/// This is the general initialization for all game scenes. It should be on the empty game objects at the very beggining
/// of the scene. The GameObjects that get initialized include: General manager, GUI stuff.
/// </summary>
public class GeneralInitialization : MonoBehaviour
{
  /// <summary>
  /// Each scene here is loaded additively so the GUI sits on top of the current scene.
  /// </summary>
  [Tooltip("The Level to load separately with all the GUI objects")]
  public string[] GUILevels;

  [Tooltip("What groundmask will be used during the game")]
  public LayerMask GroundMask = -1;  

  private bool loaded = false;
    [SerializeField] private ExitDialogue exitMenu = null;

  void Awake()
  {
    if(this.loaded)
    {
      //Note: This should never happen because of how this is made. however this could
      //be safe-guarded by calling it up here from a 3rd party plugin independent of
      //unity.
      return;
    }
    
    // Set before the work so a second Awake on this component returns at once.
    this.loaded = true;

    for(int i = 0; i < this.GUILevels.Length; i++)
    {
      // Loads start without waiting, so the GUI scenes may not be ready when Awake ends.
      SceneManager.LoadSceneAsync(this.GUILevels[i], LoadSceneMode.Additive);
    }

    GameSettings.GroundMask = this.GroundMask;
    // Set after the ground mask so the stored settings load with the level's mask already in
    // place.
    GameSettings.Reload();

    CalmStore.StorageHelper.CreateHelper();
        this.StartCoroutine(this.LoadProgression());
    }
    
    private IEnumerator LoadProgression ()
    {
      Storage.Synchronize();
      // Progression is read only after storage finishes synchronizing, so it loads the synced
      // data.
      while(Storage.IsSynchronizing)
      {
        yield return null;
      }

      PlayerProgression.LoadProgression();
    }
    
    // Update is called once per frame
    void Update () {
    
    // The back key closes the top GUI window if it allows that, and opens the exit dialog only
    // when no window is open.
    if(Input.GetKeyDown(KeyCode.Escape))
    {
      if(GUIWindow.OpenWindowCount() > 0)
      {
        if(GUIWindow.TopWindowClosedByBack())
        {
          GUIWindow.CloseTopWindow();
        }
      }
      else if(this.exitMenu != null)
      {
        this.exitMenu.DisplayDialog(false);
      }
    }
  }
}
