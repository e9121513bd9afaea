/*
 * Drives the in-game interface for a World: HUD counters for lives, score, money, nuts, clock and
 * shop timer; the pause, game-over, shop, round-over and upgrade screens; sound and music toggles;
 * achievement pop-ups; and gamepad navigation. Awake caches settings and transforms. Configure
 * then stores the world, configures shop and upgrade, registers for achievements, shows or hides
 * the money and round parts by mode, and closes every screen. Button handlers pass requests to
 * World, which changes its State; the navigation code reads that State. Pulses run as coroutines
 * here, and the upgrade flash and achievement card each keep a handle so a new run replaces the
 * running one.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

public class GameUI : MonoBehaviour, IAchievementHandler
{
    [Header("Components")]
    public ShopUI shop;
    public RoundOverUI roundOver;
    public UpgradeUI upgrade;
    public Image fadeImage;

    [Header("HUD")]
    public GameObject hud;
    public TextMeshProUGUI livesText;
    public Image[] lifeImages;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI moneyText;
    public TextMeshProUGUI modeText;
    public TextMeshProUGUI roundText;
    public Image shopTimer;
    public Image upgradeImage;

    [Header("Nuts")]
    public Image currentNutImage;
    public Image nextNutImage;
    public TextMeshProUGUI currentNutText;
    public TextMeshProUGUI nextNutText;
    public Sprite[] nutSprites;

    [Header("Clock")]
    public Image clockImage;
    public Sprite[] clockSprites;

    [Header("Pause")]
    public GameObject pauseUI;
    public TextMeshProUGUI disconnectText;
    public ButtonUI resumeButton;
    public ButtonUI restartButton;
    public ButtonUI menuButton;
    public ButtonUI upgradesButton;
    public ButtonUI upgradesBackButton;

    [Header("Over")]
    public GameObject overUI;
    public TextMeshProUGUI overScoreText;
    public TextMeshProUGUI overNutsText;
    public TextMeshProUGUI overTimeText;
    public TextMeshProUGUI overRankText;
    public ButtonUI overRestartButton;
    public ButtonUI overMenuButton;
    public ScoreUI overScoreUI;

    [Header("Round Over")]
    public ButtonUI continueButton;

    [Header("Sound")]
    public ButtonUI soundButton;
    public ButtonUI musicButton;
    public Image soundIcon;
    public Image musicIcon;
    public TextMeshProUGUI soundText;
    public TextMeshProUGUI musicText;
    public Sprite[] soundSprites;
    public Sprite[] musicSprites;

    [Header("Achievement")]
    public Card achievementCard;
    public float achievementTime;

    [Header("Animation")]
    public PulseFrame[] pulseFrames;
    public PulseFrame[] upgradeFrames;

    /// <summary>
    /// Set by Configure. Navigation, buttons and the over screen read its State and CurrentMode, so
    /// they must not run before Configure.
    /// </summary>
    private World _world;
    private Settings _settings;
    private RectTransform _livesTransform;
    private RectTransform _scoreTransform;
    private RectTransform _moneyTransform;
    private RectTransform _nutTransform;
    private Coroutine _upgradeCoroutine;
    private Coroutine _achievementCoroutine;
    /// <summary>
    /// -1 until SetGameStats stores a ranking; ToggleOverUI passes it to the local score list.
    /// </summary>
    private int _ranking;

    public void Configure(World world)
    {
        _world = world;
        shop.Configure(world);
        upgrade.Configure(world);
        // Registers this object so completed achievements arrive through AchievementCompleted.
        Platform.SetAchievementHandler(this);

        var mode = world.CurrentMode;
        moneyText.gameObject.SetActive(mode.enableMoney);
        shopTimer.gameObject.SetActive(mode.enableMoney);
        upgradesButton.gameObject.SetActive(mode.enableMoney);
        roundText.gameObject.SetActive(mode.enableRounds);
        disconnectText.text = "Controller disconnected";
        UpdateSoundButtons();

        hud.SetActive(true);
        upgradeImage.gameObject.SetActive(false);
        achievementCard.gameObject.SetActive(false);
        pauseUI.SetActive(false);
        overUI.SetActive(false);
        upgrade.gameObject.SetActive(false);
        // Shop and round-over start closed, without animation.
        ToggleShopUI(false, false);
        ToggleRoundOverUI(false, false);
    }

    // HUD.
    public void SetLives(int lives)
    {
        livesText.SetText("{0}", lives);
        for (int i = 0; i < lifeImages.Length; i++) {
            // Icon i shows while i < lives: 3 lives with 5 icons shows icons 0 to 2. Above the
            // icon count all icons show, and only the text gives the exact number.
            lifeImages[i].gameObject.SetActive(i < lives);
        }
    }

    public void UpdateLives(int previous, int lives, bool animate, bool pulse)
    {
        SetLives(lives);
        if (pulse) {
            StartCoroutine(SelectionUtils.AnimatePulse(_livesTransform, pulseFrames));
        }
        if (animate) {
            // Only newly gained lives pulse: going from 2 to 4 pulses icons 2 and 3. A loss runs
            // no loop, and the lifeImages bound keeps the index in range.
            for (int i = previous; i < lives && i < lifeImages.Length; i++) {
                PulseLife(i);
            }
        }
    }

    public void PulseLife(int index)
    {
        StartCoroutine(SelectionUtils.AnimatePulse(lifeImages[index].GetComponent<RectTransform>(), pulseFrames));
    }

    public void UpdateScore(int score, bool pulse)
    {
        scoreText.SetText("{0}", score);
        if (pulse) {
            StartCoroutine(SelectionUtils.AnimatePulse(_scoreTransform, pulseFrames));
        }
    }

    public void UpdateMoney(int money, bool pulse)
    {
        moneyText.SetText("${0}", money);
        if (pulse) {
            StartCoroutine(SelectionUtils.AnimatePulse(_moneyTransform, pulseFrames));
        }
    }

    public void UpdateMode(GameMode mode, int round)
    {
        modeText.text = mode.label;
        // The round text only changes in round modes; Configure hides it in the others.
        if (mode.enableRounds) {
            roundText.SetText("Round {0}", round);
        }
    }

    public void UpdateNuts(NutType current, NutType next, bool animate)
    {
        // Sprites are indexed by NutType's integer value, so nutSprites must follow NutType order;
        // clockSprites likewise follows TimeStopType.
        currentNutImage.sprite = nutSprites[(int)current];
        nextNutImage.sprite = nutSprites[(int)next];
        currentNutText.text = current.ToString();
        nextNutText.text = next.ToString();
        if (animate) {
            StartCoroutine(SelectionUtils.AnimatePulse(_nutTransform, pulseFrames));
        }
    }

    public void ConfigureClock(TimeStopType type)
    {
        clockImage.sprite = clockSprites[(int)type];
    }

    public void UpdateClock(bool show, float fill)
    {
        clockImage.gameObject.SetActive(show);
        clockImage.fillAmount = fill;
    }

    public void UpdateShopTimer(float fill)
    {
        shopTimer.fillAmount = fill;
    }

    public void PulseUpgrade(Sprite effect)
    {
        // The running flash is stopped first so two alpha animations never drive the image at
        // once; a new effect restarts the flash.
        if (_upgradeCoroutine != null) {
            StopCoroutine(_upgradeCoroutine);
        }
        upgradeImage.sprite = effect;
        _upgradeCoroutine = StartCoroutine(SelectionUtils.AnimateAlpha(upgradeImage, upgradeFrames));
    }

    // Screens.
    public void ToggleGameUI(bool show)
    {
        hud.SetActive(show);
    }

    public void TogglePauseUI(bool show, bool disconnect)
    {
        pauseUI.SetActive(show);
        disconnectText.gameObject.SetActive(disconnect);
        if (show) {
            Select(resumeButton);
        }
    }

    public void ToggleOverUI(bool show)
    {
        overUI.SetActive(show);
        if (show) {
            // Global scores need both score sharing and an authenticated account; otherwise the
            // local list gets the ranking stored by SetGameStats, so that call should come first.
            if (_settings.ShareScores && Platform.CurrentAccount().Authenticated) {
                overScoreUI.FillScoresGlobal(_world.CurrentMode.name, GlobalScorePosition.Initial, 0);
            }
            else {
                overScoreUI.FillScoresLocal(_world.CurrentMode.name, _ranking);
            }
            Select(overRestartButton);
        }
    }

    public void ToggleShopUI(bool show, bool animated)
    {
        shop.Show(show, animated);
    }

    public void ToggleRoundOverUI(bool show, bool animated)
    {
        roundOver.Show(show, animated);
        if (show) {
            Select(continueButton);
        }
    }

    public void ToggleUpgradeUI(bool show)
    {
        // The upgrade screen replaces the pause screen; on close, focus returns to the upgrades
        // button.
        pauseUI.SetActive(!show);
        upgrade.gameObject.SetActive(show);
        if (show) {
            upgrade.Reset();
        }
        else {
            Select(upgradesButton);
        }
    }

    public void SetGameStats(int score, int nuts, float time, int ranking)
    {
        _ranking = ranking;
        // Time is truncated to whole seconds and minutes are not capped: 125.7 shows "02:05", 3725
        // shows "62:05".
        int seconds = (int)time;
        overScoreText.SetText("{0}", score);
        overNutsText.SetText("{0}", nuts);
        overTimeText.text = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
        // A negative ranking means no place and shows "--"; otherwise the zero-based ranking is
        // shown one-based.
        if (ranking < 0) {
            overRankText.text = "--";
        }
        else {
            overRankText.SetText("{0}", ranking + 1);
        }
    }

    // Achievements.
    public void AchievementCompleted(Achievement achievement)
    {
        // A new achievement replaces the card at once and restarts its timer.
        if (_achievementCoroutine != null) {
            StopCoroutine(_achievementCoroutine);
        }
        _achievementCoroutine = StartCoroutine(ShowAchievement(achievement));
    }

    // Navigation.
    public void OnNavigateAction(Vector2 direction)
    {
        // On the upgrade screen every direction goes to the upgrade screen, before the selection
        // check.
        if (_world.State == WorldState.Upgrade) {
            upgrade.Navigate(direction);
            return;
        }

        var selected = EventSystem.current.currentSelectedGameObject;
        // While a visible object has focus, the event system moves the selection. Only with
        // nothing active selected does this pick a default per state, and the shop chooses its
        // side from direction.x < 0.
        if (selected != null && selected.activeInHierarchy) {
            return;
        }

        switch (_world.State) {
            case WorldState.Shop:
                shop.SelectAndClear(direction.x < 0.0f);
                break;
            case WorldState.RoundOver:
                continueButton.SelectAndClear(true);
                break;
            case WorldState.Paused:
                resumeButton.SelectAndClear(true);
                break;
            case WorldState.Over:
                overRestartButton.SelectAndClear(true);
                break;
        }
    }

    public void OnPageLeftAction()
    {
        if (_world.State == WorldState.Upgrade) {
            upgrade.Navigate(Vector2.left);
        }
    }

    public void OnPageRightAction()
    {
        if (_world.State == WorldState.Upgrade) {
            upgrade.Navigate(Vector2.right);
        }
    }

    public void OnMenuSecondaryAction()
    {
        // Reroll works only while the shop shows its reroll button; Animate gives press feedback.
        if (_world.State == WorldState.Shop && shop.rerollButton.gameObject.activeInHierarchy) {
            shop.ButtonReroll();
            shop.rerollButton.Animate(true, false);
        }
    }

    public void OnMenuTertiaryAction()
    {
        // Matches Configure, which hides the upgrades button in modes without money.
        if (_world.State == WorldState.Paused && _world.CurrentMode.enableMoney) {
            ButtonUpgrades();
        }
    }

    // Buttons.
    public void ButtonResume()
    {
        _world.Resume();
    }

    public void ButtonRestart()
    {
        _world.Restart();
    }

    public void ButtonMainMenu()
    {
        // The last argument is true unless the world is over.
        StartCoroutine(_world.ChangeScene("MainMenu", fadeImage, SaveData.Instance.world.mode, _world.State != WorldState.Over));
    }

    public void ButtonUpgrades()
    {
        _world.ToggleShopUpgrades(true);
    }

    public void ButtonUpgradesBack()
    {
        _world.ToggleShopUpgrades(false);
    }

    public void ButtonContinue()
    {
        // The world switches to shopping first; then round-over closes without animation and the
        // shop opens animated.
        _world.SetShopping();
        ToggleRoundOverUI(false, false);
        ToggleShopUI(true, true);
    }

    public void ButtonSound()
    {
        // Steps through SoundLevel up to Full and wraps: if Full were 2, the levels go 0, 1, 2, 0.
        _settings.Sound = (SoundLevel)(((int)_settings.Sound + 1) % ((int)SoundLevel.Full + 1));
        _settings.Save();
        UpdateSoundButtons();
    }

    public void ButtonMusic()
    {
        _settings.SoundMusic = !_settings.SoundMusic;
        _settings.Save();
        // The music is reconfigured so the new setting applies now.
        _world.music.Configure(false);
        UpdateSoundButtons();
    }

    private void UpdateSoundButtons()
    {
        // soundSprites follows SoundLevel order; musicSprites uses 0 for off and 1 for on.
        soundIcon.sprite = soundSprites[(int)_settings.Sound];
        soundText.text = "Sound: " + _settings.Sound;
        musicIcon.sprite = musicSprites[_settings.SoundMusic ? 1 : 0];
        musicText.text = _settings.SoundMusic ? "Music: On" : "Music: Off";
    }

    private void Select(ButtonUI button)
    {
        // With gamepad input a button gets focus; otherwise the selection is cleared.
        if (Platform.HasGamepadInput) {
            button.SelectAndClear(true);
        }
        else {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    private IEnumerator ShowAchievement(Achievement achievement)
    {
        achievementCard.title.text = achievement.Title;
        achievementCard.description.text = achievement.Description;
        achievementCard.cover.sprite = achievement.Image;
        achievementCard.gameObject.SetActive(true);
        yield return new WaitForSeconds(achievementTime);
        achievementCard.gameObject.SetActive(false);
        // The handle is cleared when the card hides, so AchievementCompleted only stops a card
        // that is still running.
        _achievementCoroutine = null;
    }

    private void Awake()
    {
        _settings = Settings.Instance;
        // Cached once for the pulse animations, so HUD updates after Configure need no lookups.
        _livesTransform = livesText.GetComponent<RectTransform>();
        _scoreTransform = scoreText.GetComponent<RectTransform>();
        _moneyTransform = moneyText.GetComponent<RectTransform>();
        _nutTransform = currentNutImage.GetComponent<RectTransform>();
        _upgradeCoroutine = null;
        _achievementCoroutine = null;
        _ranking = -1;
    }
}
