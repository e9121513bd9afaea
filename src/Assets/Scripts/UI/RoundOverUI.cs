/*
 * Shows the end-of-round summary with collected, bonus and total money, and can reveal its rows
 * one at a time. Rows whose index has a matching entry in animateValues pulse that value with a
 * random coin sound and then pause; any later rows, such as a final total, twitch in rotation with
 * a general sound. SetRound fills the text, and Show either starts the reveal or sets every row to
 * its finished state at once.
 */
using System.Collections;

using UnityEngine;

using TMPro;

public class RoundOverUI : MonoBehaviour
{
    [Header("Components")]
    public TextMeshProUGUI title;
    public TextMeshProUGUI collectedText;
    public TextMeshProUGUI bonusText;
    public TextMeshProUGUI totalText;

    [Header("Animation")]
    public RectTransform[] animateRows;
    public RectTransform[] animateValues;
    public PulseFrame[] animationFrames;
    public PulseFrame[] animationTwitch;
    public float animateRowDelay;
    
    [Header("Sounds")]
    public AudioClip[] coinSounds;
    public AudioClip generalSound;

    private AudioSource _source;
    private Settings _settings;

    public void SetRound(int round, int collected, int bonus)
    {
        title.SetText("Round {0}", round);
        collectedText.SetText("${0}", collected);
        bonusText.SetText("${0}", bonus);
        // The total is the sum of the two shown values, for example 120 collected plus 30 bonus
        // shows $150.
        totalText.SetText("${0}", collected + bonus);
    }

    public void Show(bool show, bool animated)
    {
        // Deactivating the object also stops a running reveal, since Unity halts coroutines on
        // inactive objects.
        gameObject.SetActive(show);

        if (show) {
            if (animated) {
                // Rows are hidden first so AnimateRows can switch each one on in turn.
                for (int i = 0; i < animateRows.Length; i++) {
                    animateRows[i].gameObject.SetActive(false);
                }
                if (animated) {
                    StartCoroutine(AnimateRows());
                }
            }
            else {
                // Without animation every row is shown and any rotation or scale left by an
                // earlier reveal is cleared.
                for (int i = 0; i < animateRows.Length; i++) {
                    animateRows[i].gameObject.SetActive(true);
                    animateRows[i].localEulerAngles = Vector3.zero;
                }
                for (int i = 0; i < animateValues.Length; i++) {
                    animateValues[i].localScale = Vector3.one;
                }
            }
        }
    }

    private IEnumerator AnimateRows()
    {
        for (int i = 0; i < animateRows.Length; i++) {
            animateRows[i].gameObject.SetActive(true);

            // With 3 rows and 2 values, rows 0 and 1 pulse their values and row 2 twitches.
            if (i >= animateValues.Length) {
                if (_settings.Sound == SoundLevel.Full) {
                    _source.PlayOneShot(generalSound, 0.35f);
                }

                var euler = Vector3.zero;
                var last_angle = 0f;
                for (int j = 0; j < animationTwitch.Length; j++) {
                    // A twitch frame's scale is used as a z angle in degrees, starting from 0; the
                    // row keeps the last frame's angle when done.
                    var angle = animationTwitch[j].scale;
                    float time = 0f;
                    while (time < animationTwitch[j].time) {
                        euler.z = Mathf.Lerp(last_angle, angle, time / animationTwitch[j].time);
                        animateRows[i].localEulerAngles = euler;
                        time += Time.deltaTime;
                        yield return null;
                    }
                    euler.z = angle;
                    last_angle = angle;
                    animateRows[i].localEulerAngles = euler;
                }
            }
            else {
                if (_settings.Sound == SoundLevel.Full) {
                    // Random.Range with ints excludes the upper bound, so any clip index can be
                    // picked.
                    _source.PlayOneShot(coinSounds[Random.Range(0, coinSounds.Length)], 0.35f);
                }

                float last_scale = 1f;
                for (int j = 0; j < animationFrames.Length; j++) {
                    var scale = animationFrames[j].scale;
                    float time = 0f;
                    while (time < animationFrames[j].time) {
                        // Each frame eases from the previous scale, starting at 1, to its own
                        // scale over its time; the value is forced back to 1 after the last frame.
                        animateValues[i].localScale = Vector3.one * Mathf.Lerp(last_scale, scale, time / animationFrames[j].time);
                        time += Time.deltaTime;
                        yield return null;
                    }
                    last_scale = scale;
                }
                animateValues[i].localScale = Vector3.one;
                // The pause between rows follows only value rows, not twitch rows.
                float delay = animateRowDelay;
                while (delay > 0f) {
                    delay -= Time.deltaTime;
                    yield return null;
                }
            }
        }
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
    }
}
