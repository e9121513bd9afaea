/*
 * Makes one game-mode tile on the play page react to being selected or hovered by swapping its
 * colours, title material, preview sprite and scale. Every colour array, materialTitle, scale and
 * the mode's previews are read at index 0 for the normal look and 1 for the highlighted look, so
 * each needs at least two entries. EventSystem selection, mostly from keyboard or gamepad, sets
 * _selected, while pointer hover highlights without setting it; this lets hover be undone on exit
 * without dropping a real selection. SetGameMode must be called before the first SetSelected,
 * since that reads _mode.previews.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

public class PlayUITile : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [Header("Components")]
    public Image cover;
    public Image titleFrame;
    public Image descriptionFrame;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;
    public Image[] borders;
    public Image shadow;

    [Header("Colors")]
    public Color[] colorTitleFrame;
    public Color[] colorDescriptionFrame;
    public Color[] colorCover;
    public Color[] colorBorder;
    public Color[] colorTitle;
    public Color[] colorDescription;
    public Color[] colorShadow;
    public Material[] materialTitle;

    [Header("Animation")]
    public float[] scale;
    public float[] animationAngles;
    public float animationTime;

    [Header("Navigation")]
    public ActionType action;
    public Image indicator;
    public Image prompt;
    public ButtonUIPrompt showPrompt;

    private AudioSource _source;
    private Coroutine _coroutine;
    private RectTransform _transform;
    private Settings _settings;
    private GameMode _mode;
    /// <summary>
    /// True while the EventSystem has this tile selected; pointer hover never sets it.
    /// </summary>
    private bool _selected;

    public void SetGameMode(GameMode mode)
    {
        _mode = mode;
        titleText.text = mode.label;
        descriptionText.text = mode.description;
    }

    /// <summary>
    /// Does nothing without gamepad input. Always forces the prompt visible; any mode other than
    /// Never swaps in the sprite for the active controller, keeping the old sprite when the lookup
    /// returns null.
    /// </summary>
    public void RefreshPrompt()
    {
        if (Platform.HasGamepadInput == false) {
            return;
        }
        if (showPrompt == ButtonUIPrompt.Always) {
            prompt.gameObject.SetActive(true);
        }
        if (showPrompt != ButtonUIPrompt.Never) {
            var sprite = SteamManager.GetPrompt(Platform.ActiveControllerType, action, false);
            if (sprite != null) {
                prompt.sprite = sprite;
            }
        }
    }

    public void OnSelect(BaseEventData data)
    {
        SetSelected(true, SelectionUtils.ShouldAnimate);
        // Resets the shared flag after reading it, so a cleared flag mutes just one selection.
        SelectionUtils.ShouldAnimate = true;
        _selected = true;
    }

    public void OnDeselect(BaseEventData data)
    {
        SetSelected(false, false);
        _selected = false;
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (_selected) {
            return;
        }
        // Clearing another object's selection fires its OnDeselect, so only the hovered tile stays
        // highlighted.
        if (EventSystem.current.currentSelectedGameObject != gameObject) {
            EventSystem.current.SetSelectedGameObject(null);
        }
        SetSelected(true, true);
    }

    public void OnPointerExit(PointerEventData data)
    {
        // Hover is undone only when the tile is not truly selected.
        if (_selected == false) {
            SetSelected(false, false);
        }
    }

    private void SetSelected(bool selected, bool animated)
    {
        // Without selection input the highlighted style is always used, so every tile looks
        // selected.
        int i = (selected) ? 1 : 0;
        if (Platform.HasSelectionInput() == false) {
            i = 1;
        }

        for (int j = 0; j < borders.Length; j++) {
            borders[j].color = colorBorder[i];
        }
        titleFrame.color = colorTitleFrame[i];
        titleText.color = colorTitle[i];
        titleText.fontSharedMaterial  = materialTitle[i];
        descriptionFrame.color = colorDescriptionFrame[i];
        descriptionText.color = colorDescription[i];
        cover.sprite = _mode.previews[i];
        cover.color = colorCover[i];
        shadow.color = colorShadow[i];

        // The indicator, and the prompt in Indicator mode, show only for a selected tile while a
        // gamepad is in use.
        bool active = selected && Platform.HasGamepadInput;
        if (indicator != null) {
            indicator.gameObject.SetActive(active);
        }
        if (prompt != null) {
            if (showPrompt == ButtonUIPrompt.Indicator) {
                prompt.gameObject.SetActive(active);
            }
            RefreshPrompt();
        }

        if (animated) {
            // Stops the previous wiggle first so two coroutines never fight over the rotation.
            if (_coroutine != null) {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(SelectionUtils.AnimateAngles(_transform, animationAngles, animationTime));
            if (_source != null && _settings.Sound == SoundLevel.Full) {
                _source.Play();
            }
        }

        // Scale is set on every call, animated or not; the angle coroutine touches rotation only.
        _transform.localScale = scale[i] * Vector3.one;
    }

    private void OnEnable()
    {
        // Matches the look to the EventSystem's current selection without animation or sound,
        // replacing the value Awake set.
        _selected = (EventSystem.current.currentSelectedGameObject == gameObject);
        if (_selected) {
            SetSelected(true, false);
        }
        else {
            SetSelected(false, false);
        }
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _transform = GetComponent<RectTransform>();
        _settings = Settings.Instance;
        _selected = true;
    }
}
