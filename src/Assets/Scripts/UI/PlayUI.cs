/*
 * Drives the play page of the main menu, which shows either a resume panel for a saved game or a
 * row of game-mode tiles for a new one. SetPage checks the saved data to pick the panel; the
 * button handlers then start a scene change through the world's coroutine. Awake pairs each tile
 * with the world mode at the same index, so tile order and mode order must match.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

public class PlayUI : PageUI
{
    [Header("Components")]
    public World world;
    public MainMenuUI mainMenu;
    public PlayUITile[] tiles;
    public GameObject resume;
    public ButtonUI resumeButton;
    public TextMeshProUGUI mode;
    public TextMeshProUGUI score;
    public TextMeshProUGUI lives;
    public TextMeshProUGUI coins;
    public Image coinsIcon;
    public Image cover;
    public Image fadeImage;

    private AudioSource _source;
    private Settings _settings;

    public override bool SetPage(int page, bool navigation)
    {
        if (_settings.Sound == SoundLevel.Full) {
            _source.Play();
        }
        // With a valid save the resume panel is shown first and SetPage returns false; otherwise
        // the tiles are shown and it returns true.
        if (SaveData.Instance.valid) {
            ShowResume();
            // Clearing the flag makes the next OnSelect handler that reads it, as PlayUITile and
            // RowUI do, skip its wiggle and sound for this programmatic selection.
            SelectionUtils.ShouldAnimate = false;
            EventSystem.current.SetSelectedGameObject(resumeButton.gameObject);
            return false;
        }
        ShowNewGame();
        return true;
    }

    public override void UpdatePage(int amount, bool navigation)
    {
    }

    public override bool Navigate(Vector2 direction)
    {
        return false;
    }

    public override void Submit()
    {
    }

    public override void SecondaryAction()
    {
    }

    public override void TertiaryAction()
    {
    }

    public override bool RootNavigation()
    {
        return false;
    }

    public override bool UpdateOrientation(bool vertical)
    {
        return false;
    }

    public void ButtonEndless()
    {
        ChangeScene(GameModeType.Endless);
    }

    public void ButtonScavenger()
    {
        ChangeScene(GameModeType.Scavenger);
    }

    public void ButtonResume()
    {
        // Resumes in the saved mode and passes true, where both new-game paths pass false.
        StartCoroutine(world.ChangeScene("Game", fadeImage, SaveData.Instance.world.mode, true));
    }

    public void ButtonNewGame()
    {
        if (_settings.Sound == SoundLevel.Full) {
            _source.Play();
        }
        ShowNewGame();
        EventSystem.current.SetSelectedGameObject(tiles[0].gameObject);
    }

    /// <summary>
    /// Casts the saved mode enum to an index into world.modes, so enum values must line up with the
    /// array order.
    /// </summary>
    private void ShowResume()
    {
        SaveData data = SaveData.Instance;
        int mode_id = (int)data.world.mode;
        var mode = world.modes[mode_id];

        for (int i = 0; i < tiles.Length; i++) {
            tiles[i].gameObject.SetActive(false);
        }
        resume.gameObject.SetActive(true);

        this.mode.text = mode.label;
        // Preview index 1 is the same sprite a tile uses in its selected state.
        cover.sprite = mode.previews[1];
        mainMenu.subTitleText.text = "Resume Game";

        score.SetText("{0}", data.world.score);
        lives.SetText("{0}", data.world.lives);

        // The coin count and icon are shown only for modes with money enabled; otherwise both are
        // hidden and the text is left as it was.
        if (mode.enableMoney) {
            coins.SetText("{0}", data.world.money);
        }
        coins.gameObject.SetActive(mode.enableMoney);
        coinsIcon.gameObject.SetActive(mode.enableMoney);
    }

    private void ShowNewGame()
    {
        for (int i = 0; i < tiles.Length; i++) {
            tiles[i].gameObject.SetActive(true);
        }
        resume.gameObject.SetActive(false);

        mainMenu.subTitleText.text = "New Game";
    }

    private void ChangeScene(GameModeType mode)
    {
        // Until the tutorial has been seen, either mode button opens the Tutorial scene in Endless
        // mode, and the chosen mode is dropped.
        if (_settings.TutorialSeen == true) {
            StartCoroutine(world.ChangeScene("Game", fadeImage, mode, false));
        }
        else {
            StartCoroutine(world.ChangeScene("Tutorial", fadeImage, GameModeType.Endless, false));
        }
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;

        // Tile i gets world.modes[i], so world.modes needs at least as many entries as there are
        // tiles.
        for (int i = 0; i < tiles.Length; i++) {
            tiles[i].SetGameMode(world.modes[i]);
        }
    }
}
