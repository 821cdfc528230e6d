/*
 * Drives a three-tab about panel in which the title, the content and the scrolling text at the
 * same index in the three arrays belong to one tab. Awake shows content 0 and pushes titles 1 and
 * 2 back one unit in z, so the shown tab's title sits one unit in front of the others. Each tab
 * button finds the shown content, hides it, pushes its title back, pulls its own title forward and
 * shows its own content. The arrow buttons shift a text transform by 50 units, and MoveText clamps
 * the move to that content's TouchScroll range.
 */
using UnityEngine;

public class IAPAboutStoryTime : MonoBehaviour
{
    public GUIWindow aboutWindow;

    public GameObject[] aboutTitles;

    public GameObject[] aboutContents;

    public Transform[] aboutText;

    private void Awake()
    {
        // The tab handlers find the shown tab by activeSelf, so exactly one content object must
        // stay active from here on; with none active FindIndex gives -1.
        this.aboutContents[0].SetActive(true);
        this.aboutContents[1].SetActive(false);
        this.aboutContents[2].SetActive(false);
        this.MoveBackTitle(1);
        this.MoveBackTitle(2);
    }

    private void OnClickEducationButton(Button.Event ev)
    {
        int shownIndex = System.Array.FindIndex<GameObject>(this.aboutContents, (GameObject e) => e.activeSelf == true);
        int clickedIndex;
        // If ev.data does not parse, clickedIndex stays 0, so clicking the first tab is treated as already
        // showing tab 0.
        int.TryParse(ev.data, out clickedIndex);
        // The parsed button data only decides whether to skip the click; the fixed index below
        // chooses which tab is shown.
        if (clickedIndex == shownIndex)
        {
            return;
        }
        // Hiding must come before activating the new content, because HideContent hides the first
        // active content it finds.
        this.HideContent();
        this.MoveBackTitle(shownIndex);
        this.MoveFrontTitle(0);
        this.aboutContents[0].SetActive(true);
    }

    private void OnClickHowToPlayButton(Button.Event ev)
    {
        int shownIndex = System.Array.FindIndex<GameObject>(this.aboutContents, (GameObject e) => e.activeSelf == true);
        int clickedIndex;
        int.TryParse(ev.data, out clickedIndex);
        if (clickedIndex == shownIndex)
        {
            return;
        }
        this.HideContent();
        this.MoveBackTitle(shownIndex);
        this.MoveFrontTitle(1);
        this.aboutContents[1].SetActive(true);
    }

    private void OnClickLearningTipsButton(Button.Event ev)
    {
        int shownIndex = System.Array.FindIndex<GameObject>(this.aboutContents, (GameObject e) => e.activeSelf == true);
        int clickedIndex;
        int.TryParse(ev.data, out clickedIndex);
        if (clickedIndex == shownIndex)
        {
            return;
        }
        this.HideContent();
        this.MoveBackTitle(shownIndex);
        this.MoveFrontTitle(2);
        this.aboutContents[2].SetActive(true);
    }

    private void OnClickCloseButton(Button.Event ev)
    {
        this.aboutWindow.Hide(true);
    }

    private void HideContent()
    {
        this.aboutContents[System.Array.FindIndex<GameObject>(this.aboutContents, (GameObject e) => e.activeSelf == true)].SetActive(false);
    }

    private void MoveBackTitle(int index)
    {
        // Paired with MoveFrontTitle so a title returns to its start: z 0 goes back to 1, then
        // forward to 0 again.
        Vector3 vector = this.aboutTitles[index].transform.localPosition;
        vector.z += 1f;
        this.aboutTitles[index].transform.localPosition = vector;
    }

    private void MoveFrontTitle(int index)
    {
        Vector3 vector = this.aboutTitles[index].transform.localPosition;
        vector.z -= 1f;
        this.aboutTitles[index].transform.localPosition = vector;
    }

    private void OnArrowUp(Button.Event ev)
    {
        int textIndex;
        int.TryParse(ev.data, out textIndex);
        Vector3 position = this.aboutText[textIndex].position;
        // Up lowers y by 50: a text at y 120 moves to 70 before MoveText clamps it.
        position.y -= 50f;
        this.MoveText(textIndex, position);
    }

    private void OnArrowDown(Button.Event ev)
    {
        int textIndex;
        int.TryParse(ev.data, out textIndex);
        Vector3 position = this.aboutText[textIndex].position;
        position.y += 50f;
        this.MoveText(textIndex, position);
    }

    private void MoveText(int index, Vector3 pos)
    {
        // The world y is clamped into the min and max of the TouchScroll on the content at the
        // same index; with min 0, max 300 and y -20 the text lands at 0.
        if (this.aboutContents[index].GetComponent<TouchScroll>().min > pos.y)
        {
            pos.y = this.aboutContents[index].GetComponent<TouchScroll>().min;
        }
        else if (this.aboutContents[index].GetComponent<TouchScroll>().max < pos.y)
        {
            pos.y = this.aboutContents[index].GetComponent<TouchScroll>().max;
        }
        this.aboutText[index].position = pos;
    }
}
