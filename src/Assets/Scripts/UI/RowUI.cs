/*
 * Shows a list row's selection highlight, indicator and gamepad prompt while the EventSystem has
 * it selected, and wiggles the highlight through SelectionUtils. All visuals change only when a
 * gamepad is in use; otherwise only _selected is recorded. Animate can also be called on its own
 * to replay the wiggle or sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RowUI : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [Header("Components")]
    public Image selection;
    public Image indicator;
    public Image prompt;
    public float[] animationAngles;
    public float animationTime;

    private AudioSource _source;
    private RectTransform _transform;
    private Coroutine _coroutine;
    private Settings _settings;
    private bool _selected;

    public void RefreshPrompt()
    {
        if (Platform.HasGamepadInput == false) {
            return;
        }
        var sprite = SteamManager.GetPrompt(Platform.ActiveControllerType, ActionType.MenuSelect, false);
        if (sprite != null) {
            prompt.sprite = sprite;
        }
    }

    public void OnSelect(BaseEventData data)
    {
        // A cleared ShouldAnimate mutes this selection; the flag is then set back to true.
        SetSelected(true, SelectionUtils.ShouldAnimate);
        SelectionUtils.ShouldAnimate = true;
    }

    public void OnDeselect(BaseEventData data)
    {
        SetSelected(false, false);
    }

    /// <summary>
    /// Restarts the wiggle from the start if one is running, and plays the sound only at full sound
    /// level.
    /// </summary>
    public void Animate(bool play_anim, bool play_sound)
    {
        if (play_anim) {
            if (_coroutine != null) {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(SelectionUtils.AnimateAngles(_transform, animationAngles, animationTime));
        }
        if (play_sound && _source != null && _settings.Sound == SoundLevel.Full) {
            _source.Play();
        }
    }

    void SetSelected(bool selected, bool animate)
    {
        _selected = selected;

        // Without gamepad input _selected is still updated, but the highlight, indicator and
        // prompt keep their current state.
        if (Platform.HasGamepadInput == false) {
            return;
        }
        if (indicator != null) {
            indicator.gameObject.SetActive(selected);
        }
        if (prompt != null) {
            prompt.gameObject.SetActive(selected);
            RefreshPrompt();
        }
        if (selection != null) {
            selection.gameObject.SetActive(selected);
        }

        if (_selected && animate) {
            Animate(true, true);
        }
    }

    private void OnEnable()
    {
        if (prompt != null) {
            // The prompt is hidden first, so it stays hidden when SetSelected returns early
            // without a gamepad.
            prompt.gameObject.SetActive(false);
        }
        SetSelected((EventSystem.current.currentSelectedGameObject == gameObject), false);
    }

    private void Awake()
    {
        _coroutine = null;
        _source = GetComponent<AudioSource>();
        // The wiggle rotates the selection image, not the row; selection must be assigned because
        // Awake reads it.
        _transform = selection.GetComponent<RectTransform>();
        _settings = Settings.Instance;
        _selected = false;
    }
}
