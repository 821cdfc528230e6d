/*
 * Fades the screen to a color and back by driving the color of its own renderer over time with an
 * animation curve. The one enabled instance is reached through static methods, and each refuses to
 * start while a fade out or fade in is running and returns whether it started. The renderer is
 * hidden on enable, shown when a fade out starts and hidden again when a fade in ends; isFaded
 * covers the time between.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScreenFade : MonoBehaviour
{
    public static bool IsFadingOut
    {
        get { return instance != null ? instance.isFadingOut : false; }
    }

    public static bool IsFadingIn
    {
        get { return instance != null ? instance.isFadingIn : false; }
    }

    public static bool IsFaded
    {
        get { return instance != null ? instance.isFaded : false; }
    }

    /// <summary>
    /// Being fully faded does not count as busy, so FadeIn or FadeOut can start after a fade out
    /// has finished.
    /// </summary>
    public static bool IsBusy
    {
        get { return IsFadingOut || IsFadingIn; }
    }

    public AnimationCurve fadeOutCurve;
    public AnimationCurve fadeInCurve;
    public Color fadeColor;

    bool isFadingIn = false;
    bool isFadingOut = false;
    bool isFaded = false;

    /// <summary>
    /// Set by the enabled component and cleared on disable; every static call does nothing and
    /// returns false while it is null.
    /// </summary>
    static ScreenFade instance = null;

    void OnEnable()
    {
        instance = this;
        // Hidden until a fade out starts.
        GetComponent<Renderer>().enabled = false;
    }

    void OnDisable()
    {
        instance = null;
    }

    /// <summary>
    /// Fades out, holds, then fades in; returns false without an instance or while busy.
    /// </summary>
    public static bool Fade(float fadeOutTime, float fadedTime, float fadeInTime)
    {
        if (instance != null && !IsBusy)
        {
            instance.StartCoroutine(instance.FadeRoutine(fadeOutTime, fadedTime, fadeInTime, null));
            return true;
        }

        return false;
    }

    /// <summary>
    /// onFaded runs once the screen is fully covered, before the hold.
    /// </summary>
    public static bool Fade(float fadeOutTime, float fadedTime, float fadeInTime, System.Action onFaded)
    {
        if (instance != null && !IsBusy)
        {
            instance.StartCoroutine(instance.FadeRoutine(fadeOutTime, fadedTime, fadeInTime, onFaded));
            return true;
        }

        return false;
    }

    public static bool FadeOut(float fadeOutTime)
    {
        if (instance != null && !IsBusy)
        {
            instance.StartCoroutine(instance.FadeOutRoutine(fadeOutTime));
            return true;
        }
        return false;
    }

    public static bool FadeIn(float fadeInTime)
    {
        if (instance != null && !IsBusy)
        {
            instance.StartCoroutine(instance.FadeInRoutine(fadeInTime));
            return true;
        }
        return false;
    }

    /// <summary>
    /// The wait sets no busy flag, so another fade can start during it; the later FadeIn is refused
    /// if that fade is still running.
    /// </summary>
    public static bool FadeInAfterTime(float time, float fadeInTime)
    {
        if (instance != null && !IsBusy)
        {
            instance.StartCoroutine(instance.TimedFadeIn(time, fadeInTime));
            return true;
        }
        return false;
    }

    IEnumerator FadeRoutine(float fadeOutTime, float fadedTime, float fadeInTime, System.Action onFaded)
    {
        yield return StartCoroutine(FadeOutRoutine(fadeOutTime));

        if (onFaded != null)
            onFaded();

        yield return new WaitForSeconds(fadedTime);

        yield return null;

        yield return StartCoroutine(FadeInRoutine(fadeInTime));
    }

    /// <summary>
    /// t runs from 0 toward 1: after 0.5 s of a 2 s fade it is 0.25. Multiplying the color by alpha
    /// scales all four channels, so the tint darkens as it grows transparent. A time of zero skips
    /// the loop and sets the full color at once.
    /// </summary>
    IEnumerator FadeOutRoutine(float fadeOutTime)
    {
        isFadingOut = true;

        SpriteRenderer spriteRenderer = GetComponent<Renderer>() as SpriteRenderer;

        GetComponent<Renderer>().enabled = true;

        float time = 0f;

        while (time < fadeOutTime)
        {
            float t = time / fadeOutTime;
            float alpha = fadeOutCurve.Evaluate(t);

            if (spriteRenderer != null)
            {
                spriteRenderer.color = fadeColor * alpha;
            }
            else
            {
                GetComponent<Renderer>().material.color = fadeColor * alpha;
            }

            time += Time.deltaTime;
            yield return null;
        }

        // The loop stops before t reaches 1, so the full color is set here.
        if (spriteRenderer != null)
        {
            spriteRenderer.color = fadeColor;
        }
        else
        {
            GetComponent<Renderer>().material.color = fadeColor;
        }

        isFadingOut = false;
        isFaded = true;
    }

    IEnumerator TimedFadeIn(float time, float fadeInTime)
    {
        yield return new WaitForSeconds(time);
        FadeIn(fadeInTime);
    }

    /// <summary>
    /// Samples fadeOutCurve at 1 - t, playing it backwards: t 0.25 reads the curve at 0.75. Ends by
    /// hiding the renderer rather than setting a final color.
    /// </summary>
    IEnumerator FadeInRoutine(float fadeInTime)
    {
        isFaded = false;
        isFadingIn = true;

        SpriteRenderer spriteRenderer = GetComponent<Renderer>() as SpriteRenderer;

        float time = 0f;

        while (time < fadeInTime)
        {
            float t = time / fadeInTime;
            float alpha = fadeOutCurve.Evaluate(1f - t);

            if (spriteRenderer != null)
            {
                spriteRenderer.color = fadeColor * alpha;
            }
            else
            {
                GetComponent<Renderer>().material.color = fadeColor * alpha;
            }

            time += Time.deltaTime;
            yield return null;
        }

        GetComponent<Renderer>().enabled = false;

        isFadingIn = false;
    }
}
