/*
 * Shared selection-flag and coroutine helpers that tween a RectTransform's rotation or scale, or
 * an Image's alpha, through keyframes. Each segment eases from the previous value to the next key
 * over its duration, one step per frame; a key with zero or negative time skips its loop.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SelectionUtils
{
    /// <summary>
    /// One-shot mute for the next OnSelect animation; as a static bool it starts false, so the
    /// first selection is not animated.
    /// </summary>
    public static bool ShouldAnimate;

    /// <summary>
    /// Every key uses the same duration, and the rotation snaps back to zero at the end. For angles
    /// {5, -5} and time 0.1 it goes 0→5 in 0.1 s, 5→-5 in 0.1 s, then snaps to 0.
    /// </summary>
    public static IEnumerator AnimateAngles(RectTransform transform, float[] angles, float time)
    {
        var angle = Vector3.zero;
        float last = 0f;
        for (int i = 0; i < angles.Length; i++) {
            float t = 0f;
            while (t < time) {
                angle.z = Mathf.Lerp(last, angles[i], t / time);
                transform.localEulerAngles = angle;
                t += Time.deltaTime;
                yield return null;
            }
            last = angles[i];
        }
        transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Each frame has its own duration; its scale field is used as a z angle, each key is set
    /// exactly, and the last angle is kept.
    /// </summary>
    public static IEnumerator AnimateTwitch(RectTransform transform, PulseFrame[] frames)
    {
        var euler = Vector3.zero;
        float last_angle = 0f;
        for (int i = 0; i < frames.Length; i++) {
            var angle = frames[i].scale;
            float time = 0f;
            while (time < frames[i].time) {
                euler.z = Mathf.Lerp(last_angle, angle, time / frames[i].time);
                transform.localEulerAngles = euler;
                time += Time.deltaTime;
                yield return null;
            }
            euler.z = angle;
            last_angle = angle;
            transform.localEulerAngles = euler;
        }
    }

    public static IEnumerator AnimatePulse(RectTransform transform, PulseFrame[] frames)
    {
        // Scale starts from 1 and is reset to 1 after the last frame.
        float last_scale = 1f;
        for (int i = 0; i < frames.Length; i++) {
            var scale = frames[i].scale;
            float time = 0f;
            while (time < frames[i].time) {
                transform.localScale = Vector3.one * Mathf.Lerp(last_scale, scale, time / frames[i].time);
                time += Time.deltaTime;
                yield return null;
            }
            last_scale = scale;
        }
        transform.localScale = Vector3.one;
    }

    public static IEnumerator AnimateAlpha(Image image, PulseFrame[] frames)
    {
        // Colour is reset to white, so the image's own RGB is replaced; alpha starts at 0.
        var color = Color.white;
        float last_alpha = 0f;
        // The image is shown for the tween and hidden once all frames finish.
        image.gameObject.SetActive(true);
        for (int i = 0; i < frames.Length; i++) {
            var alpha = frames[i].scale;
            float time = 0f;
            while (time < frames[i].time) {
                color.a = Mathf.Lerp(last_alpha, alpha, time / frames[i].time);
                image.color = color;
                time += Time.deltaTime;
                yield return null;
            }
            last_alpha = alpha;
        }
        image.gameObject.SetActive(false);
    }
}
