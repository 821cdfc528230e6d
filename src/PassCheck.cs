/*
 * Shows one of three status objects (okay, failed, loading) by switching their active flags, and
 * reads those same flags back to report the current status.
 */
using UnityEngine;

public class PassCheck : MonoBehaviour
{
    public GameObject okayState;
    public GameObject failedState;
    public GameObject loadingState;

    public bool IsNone
    {
        // True only when no state object is active, as after SetNone; activeSelf ignores whether a
        // parent is hidden.
        get { return (!this.IsOkay && !this.IsFailed && !this.IsLoading); }
    }

    public bool IsOkay
    {
        get { return this.okayState.activeSelf; }
    }

    public bool IsFailed
    {
        get { return this.failedState.activeSelf; }
    }

    public bool IsLoading
    {
        get { return this.loadingState.activeSelf; }
    }

    /// <summary>
    /// Each setter writes all three objects, so whatever the earlier state, at most one stays
    /// active afterwards.
    /// </summary>
    public void SetNone()
    {
        this.okayState.SetActive(false);
        this.failedState.SetActive(false);
        this.loadingState.SetActive(false);
    }

    public void SetOkay()
    {
        this.okayState.SetActive(true);
        this.failedState.SetActive(false);
        this.loadingState.SetActive(false);
    }

    public void SetFailed()
    {
        this.okayState.SetActive(false);
        this.failedState.SetActive(true);
        this.loadingState.SetActive(false);
    }

    public void SetLoading()
    {
        this.okayState.SetActive(false);
        this.failedState.SetActive(false);
        this.loadingState.SetActive(true);
    }
}
