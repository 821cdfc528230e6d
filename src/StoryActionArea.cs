/*
 * Runs a story area as an ordered list of stages, each holding story actions and conditions, and
 * adds a finalize stage that plays out when the player leaves. While the player is inside, Update
 * ticks the current stage through UpdateStage. When every blocking action is done, it finalizes
 * that stage and advances. Past the last stage it marks the area done, unlocks one reward, and
 * records completion once. Entering initializes all stages and shows the stage and actor objects;
 * exiting either waits for the finalize stage or fast-forwards behind a screen fade, then
 * deinitializes. ResetValues snapshots configured transforms in Awake so ResetArea can restore
 * them, and it carries animator state across each hide and show of the actors; static registries
 * track enabled areas and spawned agents by ID.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class StoryActionArea : PlayerActionArea
{
  /// <summary>
  /// Tracks a word letter by letter: a completion flag per position, plus two character lists that
  /// act as multisets of finished and unfinished letters. A letter moves between the lists only
  /// when its flag goes from false to true. List.Remove drops the first equal character, so in
  /// "BOOK" completing one O moves just one of the two O entries.
  /// </summary>
  public class StageWord
  {
    char[] letters;
    bool[] letterState;

    List<char> complete = new List<char>();
    List<char> incomplete = new List<char>();

    public StageWord(string word)
    {
      this.SetWord(word);
    }

    public char[] Letters
    {
      get { return this.letters; }
      internal set { this.letters = value; }
    }

    public List<char> UnfinishedLetters
    {
      get { return this.incomplete; }
    }

    public List<char> FinishedLetters
    {
      get { return this.complete; }
    }

    public bool[] LetterState
    {
      get { return this.letterState; }
    }

    /// <summary>
    /// Counts only the completed letters at the start of the word and stops at the first gap; flags
    /// [true, true, false, true] give 2.
    /// </summary>
    public int Progress
    {
      get
      {
        int result = 0;
        for (int i = 0; i < this.letterState.Length; i++)
        {
          if (this.letterState[i])
            result++;
          else
            break;
        }
        return result;
      }
      // The setter marks the first value letters as complete and moves them from the unfinished
      // list to the finished one; letters already complete stay where they are.
      internal set
      {
        // A value of zero or less changes nothing; positions already set are skipped, so neither
        // list gets a second copy of their character.
        for (int i = 0; i < value; i++)
        {
          if (this.letterState[i])
            continue;
          this.letterState[i] = true;
          this.complete.Add(this.letters[i]);
          this.incomplete.Remove(this.letters[i]);
        }
      }
    }

    // index [0;MaxProgress), -1 for none prompted.
    public int CurrentPromptedLetter { get; set; }

    /// <summary>
    /// Every position starts incomplete, and the unfinished list receives every character including
    /// repeats; this runs only from the constructor, so both lists start empty.
    /// </summary>
    private void SetWord(string word)
    {
      this.letters = word.ToCharArray();
      this.letterState = new bool[this.letters.Length];
      for (int i = 0; i < this.letters.Length; i++)
      {
        this.letterState[i] = false;
      }
      this.complete.Clear();
      this.incomplete.AddRange(this.letters);
    }

    /// <summary>
    /// Comparison ignores case and returns the first matching position. With onlyNotCompleted,
    /// completed positions are passed over: in "APPLE" with position 1 done, searching 'p' yields
    /// 2. index is 0 when nothing matches, so callers must check the return value.
    /// </summary>
    public bool ContainsLetter(char letter, bool onlyNotCompleted, out int index)
    {
      index = 0;
      letter = char.ToUpper(letter);
      for (int i = 0; i < this.letters.Length; i++)
      {
        if (char.ToUpper(this.letters[i]) == letter)
        {
          if ((!this.letterState[i] && onlyNotCompleted) || !onlyNotCompleted)
          {
            index = i;
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// A word with no letters counts as completed.
    /// </summary>
    public bool IsWordCompleted()
    {
      for (int i = 0; i < this.letterState.Length; i++)
      {
        if (!this.letterState[i])
          return false;
      }
      return true;
    }

    public bool IsLetterCompleted(int index)
    {
      return this.letterState[index];
    }

    /// <summary>
    /// An out-of-range position returns false and changes nothing. The lists are updated only on
    /// the first correct guess at a position, so repeating a correct guess adds no duplicate. The
    /// |= means a wrong guess never clears a completed flag.
    /// </summary>
    public bool GuessLetter(char letter, int position)
    {
      if (position < 0 || position >= this.letters.Length)
        return false;

      var correct = char.ToUpper(letter) == char.ToUpper(this.letters[position]);
      if (correct && correct != this.letterState[position])
      {
        this.complete.Add(this.letters[position]);
        this.incomplete.Remove(this.letters[position]);
      }
      this.letterState[position] |= correct;
      return correct;
    }

    public override string ToString()
    {
      return new string(this.letters);
    }
  }

  /// <summary>
  /// Inspector entry pairing one character with a spawner object; Letter reads only the first
  /// character of the string, and Awake warns when the string has any other length. The internal
  /// fields are component caches filled at runtime.
  /// </summary>
  [System.Serializable]
  public class LetterSpawnObject
  {
    public string character;
    public GameObject spawner;

    // Runtime vars
    internal InteractableActivateCondition iac;
    internal ParticleSystem particleSystem;
    internal ColorFadeInOut colorFadeInOut;

    public char Letter
    {
      get { return this.character[0]; }
      set { this.character = value.ToString(); }
    }
  }

  /// <summary>
  /// A stage is complete when its blocking actions are done; null entries in either list are
  /// skipped by every method here.
  /// </summary>
  [System.Serializable]
  public class StoryStage
  {
    public bool hideAreaControlButtons = false;

    public List<StoryAction> stageActions = new List<StoryAction>();
    public List<StoryCondition> stageConditions = new List<StoryCondition>();

    public bool allowPlayerInteraction = true;
    public bool defaultPlayerInteraction = true;

    /// <summary>
    /// Binds each action and condition to this area, the stage index and the group, then
    /// initializes it; repeated is passed only to actions.
    /// </summary>
    public void Initialize(StoryActionArea parentArea, int stageIndex, StoryGroupAction parentGroup, bool repeated)
    {
      for (int i = 0; i < this.stageActions.Count; i++)
      {
        if (this.stageActions[i] == null)
          continue;

        this.stageActions[i].SetParentActionArea(parentArea, stageIndex, parentGroup);
        this.stageActions[i].InitializeAction(repeated);
      }
      for (int i = 0; i < this.stageConditions.Count; i++)
      {
        if (this.stageConditions[i] == null)
          continue;

        this.stageConditions[i].SetParentActionArea(parentArea, stageIndex, parentGroup);
        this.stageConditions[i].InitializeCondition();
      }
    }

    public void Deinitialize()
    {
      for (int i = 0; i < this.stageActions.Count; i++)
      {
        if (this.stageActions[i] == null)
          continue;

        this.stageActions[i].DeinitializeAction(false);
        this.stageActions[i].SetParentActionArea(null, -1, null);
      }
      for (int i = 0; i < this.stageConditions.Count; i++)
      {
        if (this.stageConditions[i] == null)
          continue;

        this.stageConditions[i].SetParentActionArea(null, -1, null);
        this.stageConditions[i].DeinitializeCondition();
      }
    }

    /// <summary>
    /// Finalizes every action with the forced flag and resets every condition so it can be
    /// evaluated again if the stage is entered anew.
    /// </summary>
    public void FinalizeActions(bool forced = false)
    {
      for (int i = 0; i < this.stageActions.Count; i++)
      {
        if (this.stageActions[i] == null)
          continue;

        this.stageActions[i].FinalizeAction(forced);
      }
      for (int i = 0; i < this.stageConditions.Count; i++)
      {
        if (this.stageConditions[i] == null)
          continue;

        this.stageConditions[i].ResetCondition();
      }
    }

    /// <summary>
    /// Only blocking actions count; non-blocking ones are ignored, and a stage with no actions is
    /// complete. Unlike UpdateStage, this does not look at repeatable reset frames.
    /// </summary>
    public bool IsStageCompleted()
    {
      bool completed = true;
      for (int i = 0; i < this.stageActions.Count; i++)
      {
        if (this.stageActions[i] == null)
          continue;

        if (!this.stageActions[i].IsActionDone() && this.stageActions[i].ActionBlocking)
        {
          completed = false;
          break;
        }
      }
      return completed;
    }
  }

  /// <summary>
  /// resetParams names animator bool parameters whose values are captured in Awake and written back
  /// on reset.
  /// </summary>
  [System.Serializable]
  public class ResetTransform
  {
    public Transform transform;
    public string[] resetParams;
  }

  /// <summary>
  /// Snapshot of one transform taken at construction: its active flag, local position, rotation and
  /// scale, its parent, the enabled flag of every Behaviour beneath it, the chosen animator bools,
  /// and its SpawnObject components. It also holds a pending animator state that is captured before
  /// the actors are hidden and replayed after they are shown.
  /// </summary>
  class ResetValues
  {
    Transform transform;
    bool wasActive;
    Vector3 resetPosition;
    Quaternion resetRotation;
    Vector3 resetScale;
    Transform resetParent;

    SpawnObject[] spawnObjects;

    /// <summary>
    /// Keyed by component; a destroyed component compares equal to null in Unity, which Reset uses
    /// to skip it.
    /// </summary>
    Dictionary<Behaviour, bool> scripts = new Dictionary<Behaviour, bool>();

    Animator animator;
    /// <summary>
    /// Used only when no Animator existed at construction; looked up lazily in SaveTemporaryState
    /// and kept once found.
    /// </summary>
    Animator runtimeAnimator;
    AnimParams runtimeAnimParams;
    Dictionary<string, bool> animParams = new Dictionary<string, bool>();
    /// <summary>
    /// Pending state for RestoreTemporaryState; null means there is nothing to replay.
    /// </summary>
    Dictionary<string, bool> tmpAnimParams = null;
    AnimatorStateInfo[] layerStates = null;

    public ResetValues(Transform transform, string[] resetParams)
    {
      this.transform = transform;
      this.wasActive = transform.gameObject.activeSelf;
      this.resetPosition = transform.localPosition;
      this.resetRotation = transform.localRotation;
      this.resetScale = transform.localScale;
      this.resetParent = transform.parent;

      // Passing true includes components on inactive children, so scripts disabled at load are
      // recorded too.
      Behaviour[] scriptsArray = transform.GetComponentsInChildren<Behaviour>(true);
      for (int i = 0; i < scriptsArray.Length; i++)
      {
        this.scripts.Add(scriptsArray[i], scriptsArray[i].enabled);
      }

      // Only the first Animator found is tracked, and the parameter names are read only when one
      // exists; a name listed twice makes Dictionary.Add throw.
      this.animator = transform.GetComponentInChildren<Animator>(true);
      if (this.animator != null)
      {
        for (int i = 0; i < resetParams.Length; i++)
        {
          bool state = this.animator.GetBool(resetParams[i]);
          this.animParams.Add(resetParams[i], state);
        }
      }

      this.spawnObjects = transform.GetComponentsInChildren<SpawnObject>(true);
    }

    /// <summary>
    /// Restores the active flag first, then calls ResetScript on every IResetable component,
    /// including inactive ones. The parent is set before the local values because reparenting keeps
    /// the world position and rewrites the local values; writing them afterwards makes them
    /// relative to the original parent again. After that come the enabled flags, the animator bools
    /// and the spawn objects. Nothing runs if the transform was destroyed.
    /// </summary>
    public void Reset()
    {
      if (this.transform != null)
      {
        if (this.transform.gameObject.activeSelf != this.wasActive)
          this.transform.gameObject.SetActive(this.wasActive);

        var scripts = this.transform.GetComponentsInChildren<Component>(true);
        for (int i = 0; i < scripts.Length; i++)
        {
          var resetable = scripts[i] as IResetable;
          if (resetable != null)
            resetable.ResetScript();
        }

        this.transform.parent = this.resetParent;
        this.transform.localPosition = this.resetPosition;
        this.transform.localRotation = this.resetRotation;
        this.transform.localScale = this.resetScale;

        foreach (var script in this.scripts)
        {
          // Skip scripts that were destroyed.
          if (script.Key == null)
            continue;

          script.Key.enabled = script.Value;
        }

        if (this.animator != null)
        {
          // Warning logging is turned off only around the SetBool writes and then put back to its
          // earlier setting.
          bool logWarnings = this.animator.logWarnings;
          // Disable warning outputs.
          this.animator.logWarnings = false;

          foreach (var param in this.animParams)
          {
            this.animator.SetBool(param.Key, param.Value);
          }

          this.animator.logWarnings = logWarnings;

          // An animator switched off with its actors ignores these writes, so the reset bools
          // replace the pose saved when the actors were switched off, to be replayed on return.
          this.tmpAnimParams = new Dictionary<string, bool>(this.animParams);
          this.layerStates = null;
        }

        if (this.spawnObjects != null)
        {
          for (int i = 0; i < this.spawnObjects.Length; i++)
          {
            if (this.spawnObjects[i] != null)
              this.spawnObjects[i].ResetObject();
          }
        }
      }
    }

    /// <summary>
    /// Called just before the actors are hidden. It prefers the animator recorded at construction;
    /// otherwise it looks once for an active Animator. If that animator's object has AnimParams,
    /// every bool listed there is saved; otherwise only the reset parameter names are saved. For
    /// each layer it saves the next state when a transition is running, so restoring jumps to the
    /// destination. With no animator, or one that is inactive in the hierarchy, the earlier pending
    /// values, such as those left by Reset, are kept.
    /// </summary>
    public void SaveTemporaryState()
    {
      // Figure out the animator to use for state saving.
      if (this.animator == null && this.runtimeAnimator == null)
      {
        // Lookup runtime animator.
        this.runtimeAnimator = this.transform.GetComponentInChildren<Animator>();
        if (this.runtimeAnimator != null)
        {
          this.runtimeAnimParams = this.runtimeAnimator.transform.GetComponent<AnimParams>();
        }
      }

      Animator anim = this.animator != null ? this.animator : this.runtimeAnimator;
      if (anim != null && anim.gameObject.activeInHierarchy)
      {
        if (this.runtimeAnimParams != null)
        {
          // Save ALL bool params.
          string[] runtimeBoolParams = this.runtimeAnimParams.boolParams;
          this.tmpAnimParams = new Dictionary<string, bool>(runtimeBoolParams.Length);
          for (int i = 0; i < runtimeBoolParams.Length; i++)
          {
            this.tmpAnimParams.Add(runtimeBoolParams[i], anim.GetBool(runtimeBoolParams[i]));
          }
        }
        else
        {
          // Save bool params.
          this.tmpAnimParams = new Dictionary<string, bool>(this.animParams.Count);
          foreach (var animParam in this.animParams.Keys)
          {
            this.tmpAnimParams.Add(animParam, anim.GetBool(animParam));
          }
        }

        var runtimeAnimLayers = anim.layerCount;
        this.layerStates = new AnimatorStateInfo[runtimeAnimLayers];
        for (int i = 0; i < runtimeAnimLayers; i++)
        {
          if (anim.IsInTransition(i))
          {
            this.layerStates[i] = anim.GetNextAnimatorStateInfo(i);
          }
          else
          {
            this.layerStates[i] = anim.GetCurrentAnimatorStateInfo(i);
          }
        }
      }
    }

    /// <summary>
    /// Called right after the actors are shown. It writes the saved bools, then plays each layer at
    /// the saved state hash and normalized time, covering the smaller of the saved and current
    /// layer counts; 3 saved layers on an animator that now has 2 plays layers 0 and 1. The pending
    /// state is cleared even when nothing could be applied, so it is replayed at most once.
    /// </summary>
    public void RestoreTemporaryState()
    {
      // Figure out the animator to use for state restoration.
      Animator anim = this.animator != null ? this.animator : this.runtimeAnimator;
      if (anim != null && anim.gameObject.activeInHierarchy)
      {
        if (this.tmpAnimParams != null)
        {
          foreach (var prop in this.tmpAnimParams)
          {
            anim.SetBool(prop.Key, prop.Value);
          }
        }
        if (this.layerStates != null)
        {
          var runtimeAnimLayers = Mathf.Min(this.layerStates.Length, anim.layerCount);
          for (int i = 0; i < runtimeAnimLayers; i++)
          {
            var state = this.layerStates[i];
            anim.Play(state.fullPathHash, i, state.normalizedTime);
          }
        }
      }

      this.tmpAnimParams = null;
      this.layerStates = null;
    }
  }

  // List of objects present in the area
  public static Dictionary<string, GameObject> spawnedAgents = new Dictionary<string, GameObject>();

  // List of all story areas for easier cleanup.
  static List<StoryActionArea> storyAreaList = new List<StoryActionArea>();

  public List<StoryAgent> storyAgents = new List<StoryAgent>();
  public StoryStage[] storyStages;
  public StoryStage finalizeStage;
  public LetterSpawnObject[] letterSpawnObjects;

  /// <summary>
  /// Index into storyStages. Advancing past the end leaves it on the last stage; OnExitArea sets it
  /// to storyStages.Length once playerInArea is already false, so Update never indexes with that
  /// value.
  /// </summary>
  int currentStoryStage;
  bool isFinalizing;
  bool isLeaving;
  bool areaDone;
  /// <summary>
  /// Cleared on each entry; it makes sure only one reward is unlocked per visit.
  /// </summary>
  bool rewardUnlocked;
  /// <summary>
  /// Set once and never cleared in this class, so completion is saved and reported at most once per
  /// instance.
  /// </summary>
  bool savedProgress;

  // If true, story area will try force out the player.
  public bool autoLeaveArea = false;
  // If this area has an automatic end, and is basically a transition point into the next.
  public bool canAutoForward = false;

  // Camera point, if any.
  public Transform cameraPoint;
  public Transform cameraTarget;

  // These transform and values will be reset when story area
  // restart called.
  public ResetTransform[] resetTransforms;
  /// <summary>
  /// Parallel to resetTransforms; an entry stays null where the inspector entry or its transform
  /// was missing.
  /// </summary>
  private ResetValues[] resetValues;

  // These variables will be restored to their original state.
  public StoryVariable[] resetVariables;
  /// <summary>
  /// Parallel to resetVariables and captured by GetValue in Awake; the 0 stored for a null variable
  /// is never written back, because ResetArea skips null variables.
  /// </summary>
  private object[] resetVarValues;

  // Story reward unlocks if finished.
  public string[] unlockableRewards;

  // Is player in the area right now?
  private bool playerInArea = false;

  // Temporary objects will be cleaned up when the area is reset.
  List<GameObject> spawnedObjects = new List<GameObject>();

  // Gets toggled when reset is called to prevent multiple resets happening before area unloads.
  private bool isReset = true;

  /// <summary>
  /// Actor root, stage objects indexed by their number, and the StageFinal object, all located in
  /// Awake; any of them may be null, and EnableActors and EnableStage then do nothing for that
  /// slot.
  /// </summary>
  GameObject actorsParentObject;
  GameObject[] stagesObjects;
  GameObject finalizeStageObject;

  public StoryStage CurrentStage
  {
    get { return this.storyStages[this.currentStoryStage]; }
  }

  public int CurrentStageIndex
  {
    get { return this.currentStoryStage; }
  }

  public bool IsFinalizing
  {
    get { return this.isFinalizing; }
  }

  public bool IsTransitionArea
  {
    get { return this.canAutoForward; }
  }

  public bool AreaDone
  {
    get { return this.areaDone; }
  }

  /// <summary>
  /// Because the reset snapshots are taken here, ResetArea returns objects and variables to their
  /// state when the scene loaded, not when the area was entered. The spawner checks only log
  /// warnings; a spawner without an object gets no cached components.
  /// </summary>
  void Awake()
  {
    for (int i = 0; i < this.letterSpawnObjects.Length; i++)
    {
      if (this.letterSpawnObjects[i].character.Length == 0)
      {
        Debug.LogWarning("Letter spawn object at index " + i + " has no character set.", this);
      }
      else if (this.letterSpawnObjects[i].character.Length > 1)
      {
        Debug.LogWarning("Letter spawn object at index " + i + " has too many characters set.", this);
      }

      if (this.letterSpawnObjects[i].spawner == null)
      {
        Debug.LogWarning("Letter spawn object at index " + i + " has no spawner object set.", this);
      }

      // Do early lookups
      if (this.letterSpawnObjects[i].spawner != null)
      {
        GameObject spawner = this.letterSpawnObjects[i].spawner;
        this.letterSpawnObjects[i].iac = spawner.GetComponent<InteractableActivateCondition>();
        this.letterSpawnObjects[i].particleSystem = spawner.GetComponentInChildren<ParticleSystem>();
        this.letterSpawnObjects[i].colorFadeInOut = spawner.GetComponentInChildren<ColorFadeInOut>();
      }
    }

    this.resetValues = new ResetValues[this.resetTransforms.Length];
    for (int i = 0; i < this.resetTransforms.Length; i++)
    {
      if (this.resetTransforms[i] != null && this.resetTransforms[i].transform != null)
      {
        this.resetValues[i] = new ResetValues(this.resetTransforms[i].transform, this.resetTransforms[i].resetParams);
      }
      else
      {
        this.resetValues[i] = null;
        Debug.LogWarning("Reset transform at index " + i + " is set to null!", this);
      }
    }

    this.resetVarValues = new object[this.resetVariables.Length];
    for (int i = 0; i < this.resetVariables.Length; i++)
    {
      if (this.resetVariables[i] != null)
      {
        this.resetVarValues[i] = this.resetVariables[i].GetValue();
      }
      else
      {
        this.resetVarValues[i] = 0;
        Debug.LogWarning("Reset variable at index " + i + " is set to null!", this);
      }
    }

    CollectStageObjects();
    CollectActorsParent();
  }

  /// <summary>
  /// Hides every stage object and the actors until the area is entered; hiding the actors also
  /// saves their animator state first.
  /// </summary>
  void Start()
  {
    EnableAllStages(false);
    EnableActors(false);
  }

  /// <summary>
  /// Stage objects are children named "Stage" plus a number, optionally followed by a space and any
  /// text. "Stage2 Intro" drops its first five characters to leave "2 Intro", is cut at the space
  /// to "2", and fills slot 2. "StageFinal" is tested first because it also starts with "Stage".
  /// Names whose number does not parse are ignored, and slots with no matching child stay null.
  /// </summary>
  void CollectStageObjects()
  {
    this.stagesObjects = new GameObject[this.storyStages.Length];
    this.finalizeStageObject = null;

    Transform storyActionsTransform = this.transform.Search(LookupOption.AtChildren, "StoryActions");
    if (storyActionsTransform != null)
    {
      int storyActionsChildCnt = storyActionsTransform.childCount;
      for (int i = 0; i < storyActionsChildCnt; i++)
      {
        Transform child = storyActionsTransform.GetChild(i);
        if (child.name == "StageFinal")
        {
          this.finalizeStageObject = child.gameObject;
        }
        else if (child.name.StartsWith("Stage"))
        {
          string stageIndexStr = child.name.Substring(5);
          int spaceIdx = stageIndexStr.IndexOf(' ');
          if (spaceIdx >= 0)
          {
            stageIndexStr = stageIndexStr.Substring(0, spaceIdx);
          }
          int stageIndex;
          if (int.TryParse(stageIndexStr, out stageIndex))
          {
            this.stagesObjects[stageIndex] = child.gameObject;
          }
        }
      }
    }
  }

  /// <summary>
  /// A missing "Actors" child leaves the field null, which turns EnableActors into a no-op.
  /// </summary>
  void CollectActorsParent()
  {
    Transform actorsTransform = this.transform.Search(LookupOption.AtDirectChildren, "Actors");
    if (actorsTransform != null)
    {
      this.actorsParentObject = actorsTransform.gameObject;
    }
    else
    {
      this.actorsParentObject = null;
    }
  }

  // Register for our existence!
  void OnEnable()
  {
    // The static list holds only enabled areas, so ResetAllAreas reaches exactly those.
    storyAreaList.Add(this);
  }

  void OnDisable()
  {
    storyAreaList.Remove(this);
  }

  /// <summary>
  /// Jumps straight to a stage and notifies agents with SetStoryStage, with no bounds check;
  /// AdvanceStoryStage uses StageAdvanced instead and handles running past the end.
  /// </summary>
  void SetStoryStage(int storyStage)
  {
    this.currentStoryStage = storyStage;
    for (int i = 0; i < this.storyAgents.Count; i++)
    {
      this.storyAgents[i].SetStoryStage(this.currentStoryStage);
    }
  }

  void AdvanceStoryStage(int storyStage)
  {
    if (storyStage < this.storyStages.Length)
    {
      this.currentStoryStage = storyStage;
      for (int i = 0; i < this.storyAgents.Count; i++)
      {
        this.storyAgents[i].StageAdvanced(this.currentStoryStage);
      }
    }
    else
    {
      // UnlockNextReward runs only on the first transition to done after entering, so advancing
      // past the last stage again does not grant a second reward.
      if (!this.rewardUnlocked)
      {
        this.rewardUnlocked = true;
        this.UnlockNextReward();
      }
      this.areaDone = true;
    }
  }

  /// <summary>
  /// Among the listed rewards that are found and not fully unlocked, it unlocks one step of the one
  /// with the lowest unlocked count, then saves and shows the popup. Ties go to the earliest in
  /// unlockableRewards. With counts [2, 0, 1] the minimum is 0 and the second reward is unlocked.
  /// The first pass, at the minimum, always finds the item that set it. Nothing happens when no
  /// reward qualifies or the minimum is 256 or more.
  /// </summary>
  void UnlockNextReward()
  {
    var unlockables = GlobalFarmManagers.instance.unlockables;

    var unlockableItems = new List<Unlockables.Unlockable>();
    int minUnlockCount = int.MaxValue;
    for (int i = 0; i < this.unlockableRewards.Length; i++)
    {
      var unlockItem = unlockables.GetUnlockableItem(this.unlockableRewards[i]);
      if (unlockItem != null && !unlockItem.isFullUnlocked)
      {
        if (unlockItem.unlockedCount < minUnlockCount)
          minUnlockCount = unlockItem.unlockedCount;
        unlockableItems.Add(unlockItem);
      }
    }

    if (unlockableItems.Count > 0)
    {
      bool unlocked = false;
      for (int tryIdx = minUnlockCount; tryIdx < 256; tryIdx++)
      {
        for (int i = 0; i < unlockableItems.Count; i++)
        {
          var unlockItem = unlockableItems[i];
          if (unlockItem.unlockedCount == tryIdx)
          {
            unlockables.UnlockItem(unlockItem.nameID, 1);
            unlockables.SaveUnlockData();

            FarmGUIController.instance.UnlockPopup.UnlockedReward(unlockItem);

            unlocked = true;
            break;
          }
        }

        if (unlocked) break;
      }
    }
  }

  protected void Update()
  {
    if (this.playerInArea)
    {
      // The current stage is ticked only while the player is inside; once the area is done it
      // keeps ticking the last stage.
      var currentStage = this.storyStages[this.currentStoryStage];

      // UpdateStage ticks the actions and handles repeatable resets; IsStageCompleted is then
      // checked again before anything advances.
      bool stageCompleted = StoryActionArea.UpdateStage(currentStage);
      if (stageCompleted)
      {
        if (currentStage.IsStageCompleted())
        {
          this.AddNfcListener();

          currentStage.FinalizeActions(false);
          this.AdvanceStoryStage(this.currentStoryStage + 1);
        }
      }
      else
      {
        // areaDone is recomputed every frame: any frame in which the current stage reports
        // incomplete, for example a repeatable action counting down its reset frames, clears it
        // again.
        this.areaDone = false;
      }

      if (this.areaDone && !this.savedProgress)
      {
        this.savedProgress = true;

        // Progress is written only if this story is not yet recorded, and the analytics "Complete"
        // event carries the area key; both are skipped when the area ID is empty.
        if(!this.areaID.Empty)
        {
          if (!PlayerProgression.HasCompletedStory(this.areaID.storyBook, this.areaID.ID))
          {
            PlayerProgression.SetStoryCompleted(this.areaID.storyBook, this.areaID.ID);
            PlayerProgression.SaveProgression();
          }

          Analytics.AnalyticsEventData eventData = Analytics.AnalyticsAPI.GetEvent();
          eventData.Add("event", "Complete");
          eventData.Add("key", this.areaID.key);
          Analytics.AnalyticsAPI.SendEvent(AnalyticsActionAreaId, eventData);
        }
      }

      // The stages can control the visibility of the buttons.
      var hideButtons = currentStage.hideAreaControlButtons;
      var unlockablePopupVisible = FarmGUIController.instance.UnlockPopup.unlockablePopup.isVisible;

      // Reset is offered only when the area is done, the stage does not hide the buttons, and the
      // unlock popup is not visible.
      AreaControlsGUIController.instance.resetButtonAvailable = this.areaDone && !hideButtons && !unlockablePopupVisible;

      // Only display on auto forward or when area completed (completed and including non-forwarding area).
      AreaControlsGUIController.instance.rightArrowAvailable = (this.canAutoForward || this.areaDone) && !hideButtons;
      if (this.autoLeaveArea && this.areaDone)
      {
        EnterNextArea(false);
      }
    }
    else
    {
      // After the player leaves, OnExitArea sets isFinalizing, and the finalize stage is ticked
      // here. Clearing isFinalizing and isBusy releases the wait loop in OnExitArea.
      if (this.isFinalizing)
      {
        bool finalized = StoryActionArea.UpdateStage(this.finalizeStage);
        if (finalized)
        {
          this.RemoveNfcListener();
          this.isFinalizing = false;
          this.isBusy = false;
        }
      }
    }
  }

  /// <summary>
  /// Static, so it drives both regular stages and the finalize stage. The first pass ticks every
  /// action by the frame time; the second decides completion. An unfinished blocking action holds
  /// the stage, while an unfinished non-blocking one does not. A done, still-active repeatable
  /// action counts WaitResetFrames down by one per frame and holds the stage; at zero it is
  /// deactivated and ResetExecute lets it fire again. With 2 frames it holds for two frames (2 to
  /// 1, 1 to 0) and resets on the third. A done non-repeatable action is only deactivated.
  /// </summary>
  public static bool UpdateStage(StoryStage stage)
  {
    for (int i = 0; i < stage.stageActions.Count; i++)
    {
      if (stage.stageActions[i] == null)
        continue;

      stage.stageActions[i].WaitForExecute(Time.deltaTime);
    }

    bool stageCompleted = true;
    for (int i = 0; i < stage.stageActions.Count; i++)
    {
      if (stage.stageActions[i] == null)
        continue;

      if (!stage.stageActions[i].IsActionDone())
      {
        if (stage.stageActions[i].ActionBlocking)
        {
          stageCompleted = false;
        }
      }
      else
      {
        if (stage.stageActions[i].ActionActive)
        {
          if (stage.stageActions[i].isRepeatable)
          {
            if (stage.stageActions[i].WaitResetFrames <= 0)
            {
              stage.stageActions[i].ActionActive = false;
              stage.stageActions[i].ResetExecute();
            }
            else
            {
              stage.stageActions[i].WaitResetFrames--;
              stageCompleted = false;
            }
          }
          else
          {
            stage.stageActions[i].ActionActive = false;
          }
        }
      }
    }

    return stageCompleted;
  }

  // Does not wait - instead completes the action as soon as possible.
  public static void PushThroughStage(StoryStage stage)
  {
    for (int i = 0; i < stage.stageActions.Count; i++)
    {
      if (stage.stageActions[i] == null)
        continue;

      stage.stageActions[i].ExecuteAction();
    }
  }

  /// <summary>
  /// Switches the camera to zone mode with cameraPoint as its only control node and cameraTarget as
  /// its only target, at weight 1.0.
  /// </summary>
  void InitializeCamera()
  {
    var farmCamera = GlobalFarmManagers.instance.farmCamera;
    GameSettings.CameraSetting = GameSettings.CameraMode.ZONES;
    farmCamera.CameraControlNodes = new Transform[1];
    farmCamera.CameraControlNodes[0] = this.cameraPoint;
    farmCamera.OverrideControlNodes = false;

    farmCamera.Targets = new FarmCamera.CameraTarget[1];
    farmCamera.Targets[0] = new FarmCamera.CameraTarget(this.cameraTarget, 1.0f);
  }

  /// <summary>
  /// Smoothing is always reset. The camera is placed only when cameraPoint is set, and it is turned
  /// toward cameraTarget only when that is set too.
  /// </summary>
  void SnapCameraInstant()
  {
    var farmCamera = GlobalFarmManagers.instance.farmCamera;
    farmCamera.ResetSmoothingParameters();

    if (this.cameraPoint != null)
    {
      farmCamera.transform.position = this.cameraPoint.transform.position;
      if (this.cameraTarget != null)
      {
        farmCamera.transform.rotation = Quaternion.LookRotation(this.cameraTarget.position - this.cameraPoint.position);
      }
    }
  }

  public override void EnterArea(bool teleported)
  {
    base.EnterArea(teleported);
    if(teleported)
      SnapCameraInstant();
  }

  public override void PrepareArea()
  {
    EnableActors(true);
  }

  public override void UnloadArea()
  {
    EnableActors(false);
  }

  /// <summary>
  /// Actor and stage objects are shown before the stages are initialized. Regular stages receive
  /// their own index and the finalize stage receives -1. playerInArea is set last, so Update starts
  /// ticking only once every stage is initialized and stage 0 is set.
  /// </summary>
  protected override void OnEnterArea(bool fromPrevious, bool fastForward)
  {
    EnableActors(true);
    EnableAllStages(true);
    
    InitializeCamera();
    if (fastForward)
      SnapCameraInstant();

    for (int i = 0; i < this.storyStages.Length; i++)
    {
      this.storyStages[i].Initialize(this, i, null, false);
    }

    this.finalizeStage.Initialize(this, -1, null, false);

    this.areaDone = false;
    this.rewardUnlocked = false;
    SetStoryStage(0);

    this.playerInArea = true;
    this.isReset = false;
  }

  /// <summary>
  /// Coroutine run on exit. When a forced leave is in progress (isLeaving), it skips finalizing and
  /// deinitializes at once; otherwise it keeps isBusy set until the finalize stage finishes. An
  /// unfinished auto-forward area is fast-forwarded behind a fade: the current stage is
  /// force-finalized, the area is marked done, a fade-in is scheduled, and the player character is
  /// set back to idle.
  /// </summary>
  protected override IEnumerator OnExitArea(bool toNext)
  {
    AreaControlsGUIController.instance.rightArrowAvailable = true;
    AreaControlsGUIController.instance.leftArrowAvailable = true;
    AreaControlsGUIController.instance.resetButtonAvailable = false;

    WordPromptController.instance.RemoveGUI();
    this.playerInArea = false;
    this.isBusy = false;
    this.isFinalizing = false;

    if (!this.isLeaving)
    {
      this.isBusy = true;
      if (!this.areaDone && this.canAutoForward)
      {
        // Player was advancing by himself.

        this.isFinalizing = false;

        // Wait for fade out.
        while (!ScreenFade.FadeOut(1.0f))
        {
          // FadeOut is retried each frame until it returns true; the coroutine then waits until
          // the screen reports it is faded.
          yield return null;
        }
        while (!ScreenFade.IsFaded)
        {
          yield return null;
        }

        // Go through rest of the actions without waiting for completion (they won't be visible anyway).
        if (this.currentStoryStage < this.storyStages.Length)
        {
          this.storyStages[this.currentStoryStage].FinalizeActions(true);
        }
        // Marks every stage as passed; CurrentStage must not be read after this, which holds
        // because playerInArea is already false.
        this.currentStoryStage = this.storyStages.Length;
        this.areaDone = true;
        ScreenFade.FadeInAfterTime(1.0f, 1.0f);
        this.isFinalizing = true;

        // Transform current player character into ordinary one.
        var playerManager = GlobalFarmManagers.instance.playerManager;
        var spawnedCharacter = playerManager.GetCurrentActiveCharacter();
        if (spawnedCharacter != null)
        {
          spawnedCharacter.characterObject.transform.parent = null;

          FarmPlayer player = spawnedCharacter.characterObject.GetComponent<FarmPlayer>();
          player.stateMachine.SetNewState(new FarmPlayerIdle(null));
          player.animationController.StopSitting();
          player.animationController.StopFlying();
          player.animationController.Idle();
        }
      }
      else
      {
        // Play the final actions for this area - we need the last bits.
        this.isFinalizing = true;
      }

      // Complete the final actions before exiting the area.
      while (this.isFinalizing)
        yield return null;
    }

    // Deinitialization and hiding of the stage objects run on both paths, after the finalize stage
    // has finished or been skipped.
    for (int i = 0; i < this.storyStages.Length; i++)
    {
      this.storyStages[i].Deinitialize();
    }

    this.finalizeStage.Deinitialize();

    EnableAllStages(false);
  }

  /// <summary>
  /// Waits for finalizing to end, then for Map.CurrentArea to stop being this area, then for
  /// waitTime seconds, and only then fades in over one second.
  /// </summary>
  IEnumerator FadeInScreen(float waitTime)
  {
    while (this.isFinalizing)
      yield return null;

    while (Map.CurrentArea == this)
      yield return null;

    yield return new WaitForSeconds(waitTime);

    ScreenFade.FadeIn(1.0f);
  }

  /// <summary>
  /// isLeaving is true only for the length of this call, and OnExitArea checks it to skip the
  /// finalize wait. The finalize stage is pushed through at once unless this is an auto-forward
  /// area, a reset was requested, or the stage has no actions.
  /// </summary>
  protected override void OnForceLeaveArea(bool toNext, bool reset)
  {
    this.isLeaving = true;

    // Go through rest of the actions without waiting for completion (they won't be visible anyway).
    if (!this.canAutoForward && !reset && this.finalizeStage.stageActions.Count > 0)
    {
      StoryActionArea.PushThroughStage(this.finalizeStage);
    }

    EnableActors(false);
    base.ProcessExitArea();

    if (reset)
    {
      ResetArea();
    }

    this.isLeaving = false;
  }

  // Call to reset area objects state and prepare it for having the area loaded again.
  public void ResetArea()
  {
    if (!this.isReset)
    {
      this.isReset = true;

      for (int i = 0; i < this.resetValues.Length; i++)
      {
        if (this.resetValues[i] != null)
        {
          this.resetValues[i].Reset();
        }
      }

      for (int i = 0; i < this.resetVariables.Length; i++)
      {
        if (this.resetVariables[i] != null)
        {
          this.resetVariables[i].SetValue(this.resetVarValues[i]);
        }
      }

      for (int i = 0; i < this.spawnedObjects.Count; i++)
      {
        if (this.spawnedObjects[i] != null)
          GameObject.Destroy(this.spawnedObjects[i]);
      }
      this.spawnedObjects.Clear();
    }

    EnableActors(false);
  }

  // Adds story agent to the list of controlled agents by area.
  public void AddStoryAgent(StoryAgent agent)
  {
    if (agent == null)
      return;

    // Make sure its unique
    if (!this.storyAgents.Contains(agent))
    {
      agent.SetStoryStage(this.currentStoryStage);
      this.storyAgents.Add(agent);
    }
  }

  public void RemoveStoryAgent(StoryAgent agent)
  {
    if (agent == null)
      return;

    if (this.storyAgents.Contains(agent))
    {
      this.storyAgents.Remove(agent);
    }
  }

  /// <summary>
  /// Registered objects are destroyed by the next ResetArea.
  /// </summary>
  public void AddSpawnedObject(GameObject obj)
  {
    if (obj == null)
      return;

    // Make sure its unique
    if (!this.spawnedObjects.Contains(obj))
    {
      this.spawnedObjects.Add(obj);
    }
  }

  /// <summary>
  /// Matching ignores case. With no matches it returns an empty array; it returns null only when no
  /// spawner list is set.
  /// </summary>
  public GameObject[] GetSpawnerObjects(char letter)
  {
    if (this.letterSpawnObjects == null)
      return null;

    letter = char.ToLower(letter);
    var list = new List<GameObject>();
    for (int i = 0; i < this.letterSpawnObjects.Length; i++)
    {
      if (char.ToLower(this.letterSpawnObjects[i].Letter) == letter)
      {
        list.Add(this.letterSpawnObjects[i].spawner);
      }
    }

    return list.ToArray();
  }

  public GameObject GetFirstSpawnerObject(char letter)
  {
    if (this.letterSpawnObjects == null)
      return null;

    letter = char.ToLower(letter);
    for (int i = 0; i < this.letterSpawnObjects.Length; i++)
    {
      if (char.ToLower(this.letterSpawnObjects[i].Letter) == letter)
      {
        return this.letterSpawnObjects[i].spawner;
      }
    }

    return null;
  }

  // Returns a spawner that is nearest to the camera and is within camera frustum.
  public GameObject GetBestSpawnerObject(char letter)
  {
    var objs = GetSpawnerObjects(letter);
    if (objs.Length > 1)
    {
      var mainCamera = GlobalFarmManagers.instance.farmCamera.camera;
      var frustumPlanes = GeometryUtility.CalculateFrustumPlanes(mainCamera);

      GameObject result = null;
      float closestDist = 0.0f;

      for (int i = 0; i < objs.Length; i++)
      {
        if (GeometryUtility.TestPlanesAABB(frustumPlanes, objs[i].GetComponent<Collider>().bounds))
        {
          float dist = (mainCamera.transform.position - objs[i].transform.position).sqrMagnitude;
          if (result == null || dist < closestDist)
          {
            result = objs[i];
            closestDist = dist;
          }
        }
      }

      if (result == null)
      {
        Debug.LogWarning("Unable to find any nemie spawner object for letter '" + letter + "' inside the main camera frustum, picking the first one.");
        result = objs[0];
      }

      return result;
    }
    else if (objs.Length == 1)
    {
      return objs[0];
    }

    return null;
  }

  /// <summary>
  /// Returns null when no spawner matches or the chosen one has no InteractableActivateCondition.
  /// </summary>
  public InteractableActivateCondition GetSpawnerActivator(char letter)
  {
    var obj = GetBestSpawnerObject(letter);
    if (obj != null)
      return obj.GetComponent<InteractableActivateCondition>();

    return null;
  }

  /// <summary>
  /// Fills only the missing cached components; iac is set only in Awake and is not looked up again
  /// here.
  /// </summary>
  void FetchSpawnObjectComponents(LetterSpawnObject lso)
  {
    // Only lookup if missing.
    if (lso.particleSystem == null)
    {
      lso.particleSystem = lso.spawner.GetComponentInChildren<ParticleSystem>();
    }
    if (lso.colorFadeInOut == null)
    {
      lso.colorFadeInOut = lso.spawner.GetComponentInChildren<ColorFadeInOut>();
    }
  }

  // Disables/Enables all nemie spawners that have the letter assigned to indicate acceptance.
  public void PromptSpawnersForLetter(char letter)
  {
    if (this.letterSpawnObjects == null)
      return;

    for (int i = 0; i < this.letterSpawnObjects.Length; i++)
    {
      var lso = this.letterSpawnObjects[i];

      FetchSpawnObjectComponents(lso);

      var iac = lso.iac;
      if (iac != null)
      {
        if (char.ToLower(this.letterSpawnObjects[i].Letter) == char.ToLower(letter))
        {
          if (iac.requirements.Length > 0)
          {
            iac.requirements[0].variable.SetValue(1);
          }

          var particleSys = lso.particleSystem;
          if (particleSys != null && !particleSys.isPlaying)
            particleSys.Play(true);

          var fadeInOut = lso.colorFadeInOut;
          if (fadeInOut != null)
            fadeInOut.FadeIn();
        }
        else
        {
          if (iac.requirements.Length > 0)
          {
            iac.requirements[0].variable.SetValue(0);
          }

          var particleSys = lso.particleSystem;
          if (particleSys != null && !particleSys.isStopped)
            particleSys.Stop(true);

          var fadeInOut = lso.colorFadeInOut;
          if (fadeInOut != null)
            fadeInOut.FadeOut();
        }
      }
    }
  }

  /// <summary>
  /// Puts every spawner in the not-prompted state; it does not fetch missing components, so it uses
  /// whatever Awake or an earlier prompt cached.
  /// </summary>
  public void StopPromptingForLetter()
  {
    if (this.letterSpawnObjects == null)
      return;

    for (int i = 0; i < this.letterSpawnObjects.Length; i++)
    {
      var lso = this.letterSpawnObjects[i];
      var iac = lso.iac;
      if (iac != null)
      {
        if (iac.requirements.Length > 0)
        {
          iac.requirements[0].variable.SetValue(0);
        }

        var particleSys = lso.particleSystem;
        if (particleSys != null && !particleSys.isStopped)
          particleSys.Stop(true);

        var fadeInOut = lso.colorFadeInOut;
        if (fadeInOut != null)
          fadeInOut.FadeOut();
      }
    }
  }

  public static void ResetAllAreas()
  {
    foreach(var area in storyAreaList)
    {
      area.ResetArea();
    }
  }

  // Saves the states of actors state, if it's open.
  void SaveActorStates()
  {
    for (int i = 0; i < this.resetValues.Length; i++)
    {
      if (this.resetValues[i] != null)
        this.resetValues[i].SaveTemporaryState();
    }
  }

  void RestoreActorStates()
  {
    for (int i = 0; i < this.resetValues.Length; i++)
    {
      if (this.resetValues[i] != null)
        this.resetValues[i].RestoreTemporaryState();
    }
  }

  /// <summary>
  /// Acts only on a real change, so save and restore run once per toggle. State is saved while the
  /// actors are still active and restored after they are shown, because both steps skip an animator
  /// that is inactive in the hierarchy.
  /// </summary>
  void EnableActors(bool state)
  {
    if (this.actorsParentObject != null && this.actorsParentObject.activeSelf != state)
    {
      if (!state)
      {
        SaveActorStates();
      }
      this.actorsParentObject.SetActive(state);
      if (state)
      {
        RestoreActorStates();
      }
    }
  }

  /// <summary>
  /// The loop includes index storyStages.Length, which EnableStage maps to the StageFinal object;
  /// with 3 stages, indices 0 to 2 are the stage objects and 3 is the finalize object.
  /// </summary>
  void EnableAllStages(bool state)
  {
    for (int i = 0; i <= this.stagesObjects.Length; i++)
    {
      EnableStage(i, state);
    }
  }

  /// <summary>
  /// Negative indices and indices above the finalize slot are ignored; SetActive is called only
  /// when the state actually changes.
  /// </summary>
  void EnableStage(int stageIndex, bool state)
  {
    if (stageIndex >= 0)
    {
      if (stageIndex < this.stagesObjects.Length)
      {
        if (this.stagesObjects[stageIndex] != null && this.stagesObjects[stageIndex].activeSelf != state)
        {
          this.stagesObjects[stageIndex].SetActive(state);
        }
      }
      else if (stageIndex == this.stagesObjects.Length)
      {
        if (this.finalizeStageObject != null && this.finalizeStageObject.activeSelf != state)
        {
          this.finalizeStageObject.SetActive(state);
        }
      }
    }
  }

  void EnableFinalizeStage(bool state)
  {
    EnableStage(stagesObjects.Length, state);
  }

  /// <summary>
  /// The first registration under an ID wins; a later one returns false and does not replace it.
  /// </summary>
  public static bool ObjectSpawned(string objectID, GameObject obj)
  {
    if (!spawnedAgents.ContainsKey(objectID))
    {
      spawnedAgents.Add(objectID, obj);
      return true;
    }
    return false;
  }

  public static bool IsObjectSpawned(string objectID)
  {
    return spawnedAgents.ContainsKey(objectID);
  }

  /// <summary>
  /// An unknown ID is ignored.
  /// </summary>
  public static void ObjectDespawned(string objectID)
  {
    if(spawnedAgents.ContainsKey(objectID))
    {
      spawnedAgents.Remove(objectID);
    }
  }

  /// <summary>
  /// Returns null when the ID is not registered.
  /// </summary>
  public static GameObject FindObject(string objectID)
  {
    if (spawnedAgents.ContainsKey(objectID))
    {
      return spawnedAgents[objectID];
    }
    return null;
  }
}
