/*
 * Runs the progress page, whose three tabs are achievements (0), local stats with local scores
 * (1), and the global leaderboard (2). A dropdown picks the game mode for the score and stats
 * tabs; its options are built from world.modes in order, so the dropdown index equals the mode
 * index. Mode or orientation changes redraw through SetPage or UpdateSizes, and the gamepad
 * actions open the dropdown or scroll the leaderboard depending on the current page.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

using TMPro;

public partial class ProgressUI : PageUI
{
    [Header("Components")]
    public AchievementUI achievements;
    public ScoreUI scores;
    public StatsUI stats;
    public RectTransform modeFrame;
    public GameObject modeLabel;
    public UnityEngine.UI.Image modePrompt;
    public TMP_Dropdown mode;
    public World world;

    [Header("Score Frame")]
    public RectTransform scoreFrame;
    public Vector2[] localSizeMin;
    public Vector2[] localSizeMax;
    public Vector2[] globalSizeMin;
    public Vector2[] globalSizeMax;
    public Vector2[] localMode;
    public Vector2[] globalMode;

    private List<TMP_Dropdown.OptionData> _modeOptions;
    private AudioSource _source;
    private Settings _settings;
    private int _page;
    private int _mode;
    private bool _vertical;

    public void ButtonAchievements()
    {
        SetPage(0, false);
    }

    public void ButtonStats()
    {
        SetPage(1, false);
    }

    public void ButtonLeaderboard()
    {
        SetPage(2, false);
    }

    public void MenuMode()
    {
        // Out-of-range dropdown values are ignored; a valid one reloads the current tab with the
        // new mode.
        if (mode.value < 0 || mode.value >= world.modes.Length) {
            return;
        }
        _mode = mode.value;
        SetPage(_page, false);
    }

    public override bool SetPage(int page, bool navigation)
    {
        if (_settings.Sound == SoundLevel.Full) {
            _source.Play();
        }

        tabs.SetPage(page, navigation);

        achievements.gameObject.SetActive(page == 0);
        // The scores panel serves tabs 1 and 2, loading local or global data; stats appear only on
        // tab 1.
        scores.gameObject.SetActive(page != 0);
        stats.gameObject.SetActive(page == 1);

        if (page == 0) {
            achievements.UpdateAchievements();
        }
        if (page == 1) {
            scores.FillScoresLocal(world.modes[_mode].name);
            stats.FillStats(world.modes[_mode].name);
        }
        else if (page == 2) {
            // The global list is requested at its home position with offset 0.
            scores.FillScoresGlobal(world.modes[_mode].name, GlobalScorePosition.Home, 0);
        }
        // _page is stored only after the fill calls, which read _mode rather than _page.
        _page = page;

        UpdateSizes();
        return true;
    }

    public override void UpdatePage(int amount, bool navigation)
    {
        int page = _page + amount;
        // Steps wrap around the three tabs: 0 with -1 gives 2, and 2 with +1 gives 0.
        if (page < 0) {
            page = 2;
        }
        else if (page > 2) {
            page = 0;
        }
        SetPage(page, navigation);
    }

    public override void Submit()
    {
    }

    public override void SecondaryAction()
    {
        // The achievements tab has no mode, so the dropdown opens only on tabs 1 and 2.
        if (_page != 0) {
            mode.Show();
        }
    }

    public override void TertiaryAction()
    {
        if (_page == 2) {
            scores.ScrollHome();
        }
    }

    public override bool RootNavigation()
    {
        // Returns false on the achievements tab or while the dropdown list is open, true
        // otherwise.
        if (_page == 0) {
            return false;
        }
        else if (mode.IsExpanded == true) {
            return false;
        }
        return true;
    }

    public override bool UpdateOrientation(bool vertical)
    {
        _vertical = vertical;
        UpdateSizes();
        return true;
    }

    private void Start()
    {
        // Options are assigned here, after Awake has built the list.
        mode.options = _modeOptions;
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _vertical = false;
        _mode = 0;

        _modeOptions = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < world.modes.Length; i++) {
            var option = new TMP_Dropdown.OptionData(world.modes[i].label);
            _modeOptions.Add(option);
        }
    }
}
