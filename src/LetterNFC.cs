/*
 * Routes an NFC toy scan by the current map area. During an active word prompt outside a party
 * area, a letter toy makes that letter's Nemie interact or fakes a press on the area's spawner for
 * it, and the action disc tells the prompt to auto-catch one. In a party area, letters go to
 * LetterScanned and the ALL disc goes to JokerDiskScanned. In an idle story area, the action disc
 * presses the right arrow or triggers a random ready action-button condition. The letter is the
 * first character after the LETTER_ prefix in the toy type's name.
 */
using UnityEngine;

public class LetterNFC : RalvonexNFC
{
    private static string LetterPrefix = "LETTER_";

    protected override void OnNFCInput(Toys.ToyType toyType)
    {
        PlayerActionArea currentArea = Map.CurrentArea;
        if (WordPromptStoryAction.IsAnyActive && !(currentArea is PartyActionArea))
        {
            StoryActionArea.StageWord activeWord = WordPromptStoryAction.ActiveWord;
            // A missing or already completed word ignores the scan.
            if (activeWord == null || activeWord.IsWordCompleted())
            {
                return;
            }

            // '!' is the fallback when the toy names no letter, such as None; a type named
            // LETTER_B would give 'B'.
            char letter = '!';
            switch (toyType)
            {
                default:
                    if (toyType == Toys.ToyType.NFC_Action_Disc)
                    {
                        if (!activeWord.IsWordCompleted() && WordPromptStoryAction.ActiveWordPrompt != null)
                        {
                            WordPromptStoryAction.ActiveWordPrompt.AutoCatchOne = true;
                        }
                        return;
                    }

                    string toyName = toyType.ToString();
                    if (toyName.Contains(LetterPrefix))
                    {
                        // Substring drops the prefix's length from the front of the name and keeps
                        // only its first character.
                        string letterName = toyName.Substring(LetterPrefix.Length);
                        if (letterName.Length > 0)
                        {
                            letter = letterName[0];
                        }
                    }
                    break;
                case Toys.ToyType.None:
                    break;
            }

            int index = 0;
            // Only letters contained in the active word go on.
            if (activeWord.ContainsLetter(letter, true, out index))
            {
                char activePromptLetter = WordPromptStoryAction.ActivePromptLetter;
                Nemie nemie = Nemie.GetNemie(letter, true, null);
                // When a Nemie exists for the letter and that letter is not the one currently
                // prompted, the Nemie interacts and the spawner is not pressed.
                if (nemie != null && activePromptLetter != letter)
                {
                    nemie.DoInteract(true);
                    return;
                }

                StoryActionArea storyActionArea = Map.CurrentArea as StoryActionArea;
                if (storyActionArea != null)
                {
                    InteractableActivateCondition spawnerActivator = storyActionArea.GetSpawnerActivator(letter);
                    if (spawnerActivator != null)
                    {
                        // Faking the interaction runs the spawner's full gate and activation path,
                        // but sends no analytics.
                        spawnerActivator.FakeInteraction();
                    }
                }
            }
        }
        else if (currentArea is PartyActionArea)
        {
            PartyActionArea partyArea = currentArea.GetComponent<PartyActionArea>();
            char letter = '!';
            string toyName = toyType.ToString();
            if (toyType != Toys.ToyType.None && toyName.Contains(LetterPrefix))
            {
                string letterName = toyName.Substring(LetterPrefix.Length);
                if (letterName.Length > 0)
                {
                    // ALL stands for the joker disc and returns before any letter is taken.
                    if (letterName == "ALL")
                    {
                        partyArea.JokerDiskScanned();
                        return;
                    }
                    letter = letterName[0];
                }
            }

            // LetterScanned still runs with '!' when the toy names no letter.
            partyArea.LetterScanned(letter);
        }
        else if (currentArea is StoryActionArea && !currentArea.IsBusy)
        {
            // In an idle story area only the action disc has any effect.
            if (toyType != Toys.ToyType.NFC_Action_Disc)
            {
                return;
            }

            AreaControlsGUIController areaControls = AreaControlsGUIController.instance;
            // Continuing the story comes first: an available right arrow or pending extra
            // continues take the scan.
            if (areaControls != null && (areaControls.rightArrowAvailable || areaControls.extraContinueCount > 0))
            {
                areaControls.rightArrow.SimulateClick();
                return;
            }

            bool isAnyActive = WordPromptStoryAction.IsAnyActive;
            FarmGUIController farmGui = FarmGUIController.instance;
            ChoicesHudGUIController choicesHudGUIController = (farmGui != null) ? farmGui.ChoicesHud : null;
            bool isChoicesOpen = choicesHudGUIController != null && choicesHudGUIController.choicesWindow.isOpen;
            // A running word prompt or an open choices window blocks the disc here.
            if (isAnyActive || isChoicesOpen)
            {
                return;
            }

            ActionButtonStoryCondition[] activeAndReadyConditions = StoryCondition.GetActiveAndReadyConditions<ActionButtonStoryCondition>();
            if (activeAndReadyConditions.Length <= 0)
            {
                return;
            }

            // One ready condition is picked at random and triggered.
            ActionButtonStoryCondition actionButtonStoryCondition = Utility.Random<ActionButtonStoryCondition>(activeAndReadyConditions);
            if (actionButtonStoryCondition != null)
            {
                actionButtonStoryCondition.Trigger();
            }
        }
    }

    private FarmPlayer GetPlayer()
    {
        // Returns null when no character is active; otherwise returns that character's FarmPlayer
        // component.
        PlayerManager.SpawnedCharacterInfo currentActiveCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (currentActiveCharacter == null)
        {
            return null;
        }
        return currentActiveCharacter.characterObject.GetComponent<FarmPlayer>();
    }
}
