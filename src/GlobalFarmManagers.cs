/*
 * Holds references to the level's managers behind a static instance and decides when the game is
 * ready. Awake claims the instance if none is set and clears IsGameReady. Start runs as a
 * coroutine: it asks the RuntimeSceneManager to load the required scene groups, waits for its
 * callback, waits until startActionArea is set, then waits a further half second before setting
 * IsGameReady. Without a scene manager the game is ready as soon as Start runs. Destroying the
 * component clears the flag again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is just a helper class to store all the global managers for a level.
/// This should be on some empty gameobject within the level and ensure that 
/// all the managers are set
/// </summary>
public class GlobalFarmManagers : MonoBehaviour
{
  //Store all the specific types of managers for easy access.
  public static GlobalFarmManagers instance = null;
  public FarmCamera farmCamera = null;
  public PlayerManager playerManager = null;
  public Map map = null;
  public GameObject menuEventReceiver = null;

  public ActionButtonNFC actionButtonNFC = null;
  public Unlockables unlockables = null;
  public BackgroundMusic backgroundMusic = null;

  public ActionAreaDatabase actionAreaDB = null;
  [SerializeField] private List<string> startRequiredGroups = null;
  [SerializeField] private PlayerActionArea startActionArea = null;
    public RuntimeSceneManager sceneManager = null;

    private bool waitingForSceneLoading = false;

    public static bool IsGameReady { get; set; } = false;

  void Awake()
  {
    // The first instance wins; a later one keeps its own references but is not reachable through
    // instance.
    if(GlobalFarmManagers.instance == null)
    {
      GlobalFarmManagers.instance = this;
    }
        this.sceneManager = GameObject.FindObjectOfType<RuntimeSceneManager>();

        // Cleared here so a reloaded level is not reported ready before its own Start finishes.
        GlobalFarmManagers.IsGameReady = false;
    }

    private IEnumerator Start()
    {
        if(this.sceneManager != null)
        {
            this.waitingForSceneLoading = true;
            this.sceneManager.UpdateAndLoadGroups(
                delegate ()
                {
                    // The callback only flips the flag; the loop below checks it once per frame.
                    this.waitingForSceneLoading = false;
                },
                this.startRequiredGroups
            );

            while (this.waitingForSceneLoading)
            {
                yield return null;
            }

            // Checks once per frame until the field is non-null; readiness is never reached while
            // it stays null.
            while(this.startActionArea == null)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);
        }

        GlobalFarmManagers.IsGameReady = true;
    }

    private void OnDestroy()
    {
        GlobalFarmManagers.IsGameReady = false;
    }

    private void OnApplicationPause(bool pause)
    {
     
    }

    private void OnApplicationQuit()
    {
    
    }
    
    /// <summary>
    /// Lets code that is not a MonoBehaviour start coroutines on the shared instance; throws if no
    /// instance exists.
    /// </summary>
    public static Coroutine RunCoroutine(IEnumerator routine)
    {
        if(GlobalFarmManagers.instance != null)
        {
            return instance.StartCoroutine(routine);
        }
        else
        {
            throw new System.NullReferenceException("Found no instance of GlobalFarmManagers.");
        }
    }
}
