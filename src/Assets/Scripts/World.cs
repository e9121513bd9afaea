/*
 * Runs one game scene: it applies the chosen theme to the scene and its child components, keeps
 * the run's score, money, lives, round and time-stop data, and sends input to either the main menu
 * or the in-game UI. Start picks the theme and mode and runs Configure. It then calls Reload to
 * restore a saved run from its stored seed, or Reset to begin a new one. Update advances time
 * stops, the talisman timer and the round countdown that opens the shop. _state is the live state,
 * including Paused, Modal, Upgrade and Over, while _data.state only ever holds Playing, Shop or
 * RoundOver, so Resume and Reload know where to return.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class World : MonoBehaviour {
  // Components.
  [Header("Components")]
  public Backdrop backdrop;
  public Clouds clouds;
  public Critters critters;
  public Grass flowers;
  public Grass grass;
  public Obstacles obstacles;
  public Powerups powerups;
  public Slingshot slingshot;
  public MeshRenderer ground;
  public MeshFilter stump;
  public Music music;
  public Tutorial tutorial;
  public Light sun;
  public Volume volume;
  public GameUI gameUI;
  public MainMenuUI mainMenuUI;

  // Constants.
  [Header("Constants")]
  public WorldType type;
  public int size;
  public int maxLives;
  /// <summary>
  /// Lives a run starts with; Reset copies this into _data.lives.
  /// </summary>
  public int startingLives;
  /// <summary>
  /// Extra drain speed per second added to a time stop while nothing is active on screen; see the
  /// time-stop block in Update.
  /// </summary>
  public float timeStopAcceleration;

  // Materials.
  [Header("Materials")]
  public Material groundMaterial;

  // Modes.
  [Header("Modes")]
  public GameMode[] modes;

  // Upgrades.
  [Header("Upgrades")]
  public Upgrade[] upgrades;
  /// <summary>
  /// Rarity weights passed to Upgrades.Generate for regular shops; starterProbabilities below is
  /// used only for the starter shop that Reset opens.
  /// </summary>
  public float[] upgradeProbabilities;
  public float[] starterProbabilities;
  /// <summary>
  /// Reroll cost table indexed by how many rerolls have been bought: entry 0 is the first cost, and
  /// once the index runs past the end each further reroll costs 2 more than the last.
  /// </summary>
  public int[] upgradeRerolls;
  /// <summary>
  /// Coins granted when a round ends, indexed by round - 1; rounds beyond the table reuse its last
  /// entry.
  /// </summary>
  public int[] upgradeBonus;
  /// <summary>
  /// Seconds a round lasts before the shop opens; Update also divides the remaining time by this to
  /// fill the shop timer bar.
  /// </summary>
  public float upgradeTimeout;

  // Themes.
  [Header("Themes")]
  public Theme[] themes;
  public ParticleSystem flowerWeather;
  public ParticleSystem rainWeather;
  public ParticleSystem snowWeather;

  // Sounds.
  [Header("Sounds")]
  public AudioClip startSound;
  /// <summary>
  /// Index 0 plays when a life is lost and index 1 when one is gained, so this needs at least two
  /// clips.
  /// </summary>
  public AudioClip[] lifeSounds;
  /// <summary>
  /// One clip is picked at random for each successful purchase.
  /// </summary>
  public AudioClip[] upgradeSound;
  public AudioClip killSound;
  public AudioClip timeStopSound;
  public AudioClip moneySound;
  public AudioClip declineSound;

  // Scene change.
  [Header("SceneChange")]
  public Color fadeColor;
  /// <summary>
  /// Alpha that ChangeScene fades the overlay image up to.
  /// </summary>
  public float fadeAlpha;
  /// <summary>
  /// Length of the scene fade in seconds; ChangeScene also uses the remaining seconds as the music
  /// volume scale.
  /// </summary>
  public float fadeTime;


  // Fields.
  private int _number;

  /// <summary>
  /// Live state that Update and the input handlers branch on; Pause and ToggleShopUpgrades change
  /// it without touching _data.state.
  /// </summary>
  private WorldState _state;
  /// <summary>
  /// Run data that Reset fills in and Reload reads back; in regular worlds Start takes it from
  /// SaveData.Instance.world.
  /// </summary>
  private WorldData _data;
  private Theme _theme;
  private GameMode _mode;

  /// <summary>
  /// Owns the active upgrades, the shop cards and their prices; created in Awake so that Configure
  /// can use it from Start.
  /// </summary>
  private Upgrades _upgrades;

  private AudioSource _source;
  private Material _groundMaterial;
  /// <summary>
  /// Weather system that is currently playing, or null when none is. Time stops pause it, and
  /// Reset, Reload and the end of a time stop play it again.
  /// </summary>
  private ParticleSystem _particles;

  private Settings _settings;
  private Stats _stats;

  /// <summary>
  /// Event objects reused each frame to send submit and move events built from SteamManager input;
  /// created in Start against EventSystem.current.
  /// </summary>
  private BaseEventData _baseEvent;
  private AxisEventData _axisEvent;

  /// <summary>
  /// Stays null when there is no volume or its profile has no Bloom override, and ConfigureBloom
  /// then does nothing.
  /// </summary>
  private Bloom _bloom;

  /// <summary>
  /// Shader property IDs for the ground's two colours, looked up once in Awake and written on every
  /// Configure.
  /// </summary>
  private int _varBottom;
  private int _varTop;

  /// <summary>
  /// Whether UI counters pulse when they change; Configure turns it off on mobile at low render
  /// quality, except in the tutorial.
  /// </summary>
  private bool _pulseUI;
  private bool _manualBackPolling;


  // Properties.
  public Upgrade[] ActiveUpgrades => _upgrades.Active;
  public int NumActiveUpgrades => _upgrades.NumActive;
  public int[] UpgradeCategories => _upgrades.Categories;

  public Theme CurrentTheme => _theme;
  public GameMode CurrentMode => _mode;
  public WorldState State => _state;
  /// <summary>
  /// True from StopTime until Update drains timeStopRemaining below zero and sets the type back to
  /// None.
  /// </summary>
  public bool TimeStopped => _data.timeStopType != TimeStopType.None;

  /// <summary>
  /// Goes up by one on each Reset and Reload, so it counts how many times the world has been built
  /// since Awake.
  /// </summary>
  public int Number => _number;
  public int Score => _data.score;
  public int Money => _data.money;
  public int Round => _data.round;


  // Interface.
  public void SetTheme(ThemeType theme_type) {
    // Only a matching theme triggers a rebuild; an unknown type leaves the world unchanged.
    // Configure(true) and Reset(true) rebuild in place, which keeps the current critters because
    // critters.Reset is skipped.
    for (int i = 0; i < themes.Length; ++i) {
      if (themes[i].type == theme_type) {
        _theme = themes[i];
        Configure(true);
        Reset(true);
        break;
      }
    }
  }

  /// <summary>
  /// Static, so the value outlives SceneManager.LoadScene; the next scene's World reads it in Start
  /// to choose its mode.
  /// </summary>
  static GameModeType _GameMode;

  /// <summary>
  /// Coroutine, so it must be run through StartCoroutine. It fades the overlay from clear to
  /// fadeAlpha over fadeTime, lowers the music as it goes, then clears platform handlers, stores
  /// the mode and loads the scene.
  /// </summary>
  public IEnumerator ChangeScene(string scene, Image fade_image, GameModeType mode, bool load_save) {
    Color color = fadeColor;
    color.a = 0.0f;

    fade_image.gameObject.SetActive(true);
    fade_image.color = color;

    var time = 0.0f;
    // time is clamped to fadeTime, so the last frame lands exactly on fadeAlpha and a volume scale
    // of 0.
    while (time < fadeTime) {
      time += Time.deltaTime;
      if (time >= fadeTime) {
        time = fadeTime;
      }

      color.a = Mathf.Lerp(0.0f, fadeAlpha, time / fadeTime);
      fade_image.color = color;
      // Volume scale equals the seconds left: with fadeTime 0.5, the scale is 0.3 after 0.2
      // seconds.
      music.SetVolumeScale(fadeTime - time);
      yield return null;
    }

    color.a = fadeAlpha;
    fade_image.color = color;
    music.Configure(true);

    Platform.ClearHandlers();

    _GameMode = mode;
    // The &= keeps an existing valid save only when load_save is true; it can never turn an
    // invalid save into a valid one.
    SaveData.Instance.valid &= load_save;
    SceneManager.LoadScene(scene);
  }


  public bool HasUpgrade(UpgradeType type) {
    return _upgrades.HasUpgrade(type);
  }

  /// <summary>
  /// Extra seconds added to PillBottle time stops: the count returned by critters.CountActive(true)
  /// when PocketWatch is owned, otherwise 0.
  /// </summary>
  public int ClockBonus() {
    if (!_upgrades.HasUpgrade(UpgradeType.PocketWatch)) {
      return 0;
    }
    return critters.CountActive(true);
  }


  /// <summary>
  /// Charges coins or lives for the card in the given slot, adds the upgrade, applies its one-off
  /// lives, coins and points, and refreshes the shop labels. It returns Unknown outside money modes
  /// or for a bad index, and Coins or Lives when the player cannot pay.
  /// </summary>
  public PurchaseResult PurchaseUpgrade(int index) {
    if (!_mode.enableMoney) {
      return PurchaseResult.Unknown;
    }
    if (index < 0 || index >= UpgradesData.ShopSize) {
      return PurchaseResult.Unknown;
    }

    // The upgrades array is indexed by the UpgradeType value, so its order must match that enum.
    var upgrade = upgrades[(int)_upgrades.ShopUpgrades[index]];
    var price = _upgrades.Prices[index];
    var money = false;
    var lives = false;

    // Coins are checked first, so a price that has both coins and lives charges only coins.
    if (price.coins > 0) {
      if (price.coins > _data.money) {
        if (_settings.Sound != SoundLevel.None) {
          _source.PlayOneShot(declineSound, 0.5f);
        }
        return PurchaseResult.Coins;
      }
      _data.money -= price.coins;
      money = true;
    }
    else if (price.lifes > 0) {
      // A purchase must leave at least one life: with 3 lives a price of 2 goes through and leaves
      // 1, while a price of 3 is declined.
      if (price.lifes >= _data.lives) {
        if (_settings.Sound != SoundLevel.None) {
          _source.PlayOneShot(declineSound, 0.5f);
        }
        return PurchaseResult.Lives;
      }
      // Passing shop = true keeps the UI from pulsing and stops Aspirin and PillBottle from
      // triggering on this loss.
      UpdateLives(-price.lifes, true);
      lives = true;
    }

    // When AddUpgrade returns true, every slot still on offer has its card price redrawn from
    // _upgrades.Prices; sold slots marked Invalid are skipped.
    if (_upgrades.AddUpgrade(upgrade, index)) {
      for (int i = 0; i < UpgradesData.ShopSize; ++i) {
        if (_upgrades.ShopUpgrades[i] != UpgradeType.Invalid) {
          gameUI.shop.SetCardPrice(i, _upgrades.Prices[i]);
        }
      }
    }

    if (upgrade.lives > 0) {
      UpdateLives(upgrade.lives, true);
      lives = true;
    }

    if (upgrade.coins > 0) {
      UpdateMoney(upgrade.coins, 0.5f);
      money = true;
    }

    if (upgrade.points > 0) {
      UpdateScore(upgrade.points);
    }

    if (upgrade.type == UpgradeType.LotteryTicket) {
      // Adds the current balance, after the price was paid, up to 30: 12 coins become 24, while 50
      // coins become 80.
      UpdateMoney(_data.money > 30 ? 30 : _data.money, 0.5f);
      money = true;
    }

    // Close shop if player is about to enter a round.
    if (_data.round == 1) {
      // Reset opens the starter shop at round 1, and Update raises the round before a regular shop
      // is used, so a purchase in the starter shop ends it after a single pick.
      CloseShopUpgrades();
    }

    // Only the shop labels whose values changed are refreshed and pulsed.
    if (money) {
      gameUI.shop.SetMoney(_data.money, true);
    }
    if (lives) {
      gameUI.shop.SetLives(_data.lives, true);
    }
    if (_settings.Sound != SoundLevel.None) {
      _source.PlayOneShot(upgradeSound[Random.Range(0, upgradeSound.Length)], 0.5f);
    }
    return PurchaseResult.Success;
  }

  /// <summary>
  /// Pays the current reroll cost, works out the next cost, and draws a fresh regular shop. It
  /// returns false outside money modes or when money is short.
  /// </summary>
  public bool RerollShopUpgrades() {
    if (!_mode.enableMoney) {
      return false;
    }
    if (_data.shopReroll > _data.money) {
      if (_settings.Sound != SoundLevel.None) {
        _source.PlayOneShot(declineSound, 0.5f);
      }
      return false;
    }

    // Allow for free reroll when shop is empty.
    if (_data.shopReroll > 0) {
      _data.money -= _data.shopReroll;
    }

    // With upgradeRerolls {1, 2, 4}, rerolls cost 1, 2, 4 and then 6, 8 and so on, because the
    // index passes the table's end and each step adds 2.
    _data.shopRerollIndex++;
    if (_data.shopRerollIndex < upgradeRerolls.Length) {
      _data.shopReroll = upgradeRerolls[_data.shopRerollIndex];
    }
    else {
      _data.shopReroll += 2;
    }

    // Every reroll draws a Regular shop with upgradeProbabilities, whatever kind of shop was open
    // before.
    _upgrades.Generate(ShopType.Regular, upgradeProbabilities);
    LoadShopUpgrades(true);

    gameUI.shop.SetReroll(_data.shopReroll);
    gameUI.shop.SetMoney(_data.money, true);

    return true;
  }

  /// <summary>
  /// Returns from a shop to play: it restores the in-game action set and status, swaps the shop UI
  /// for the game UI, and sets both the live and the saved state to Playing.
  /// </summary>
  public void CloseShopUpgrades() {
    if (Platform.HasSteamInput) {
      SteamManager.SetActionSet(ActionSetType.InGame);
    }
    SteamManager.SetStatusInGame(_theme.name, _mode.label, _data.round);

    gameUI.UpdateMode(_mode, _data.round);
    gameUI.ToggleGameUI(true);
    gameUI.ToggleShopUI(false, true);
    gameUI.UpdateMoney(_data.money, _pulseUI);

    _state = WorldState.Playing;
    _data.state = WorldState.Playing;
  }

  // Reset world.
  public bool Reset(bool rebuild_inplace) {
    // A fresh seed is drawn before InitState and kept in _data, so Reload can seed Random the same
    // way and rebuild the same scenery.
    _data.seed = Random.Range(0, 1000000);
    _state = WorldState.Playing;
    _data.state = WorldState.Playing;
    _data.lives = startingLives;
    _data.score = 0;
    _data.money = 0;
    _data.round = 1;
    _data.nuts = 0;
    _data.hits = 0;
    _data.parachuters = 0;
    _data.bounces = 0;
    _data.time = 0.0f;
    _data.timeStopType = TimeStopType.None;
    _data.timeStopRemaining = 0.0f;
    _data.timeStopVelocity = 1.0f;
    _data.timeStopDuration = 0.0f;
    _data.timeStopTotal = 0.0f;
    // Restarts the round countdown; the talisman's 7 seconds matches the value Update uses to
    // restart its timer.
    _data.shopRemaining = upgradeTimeout;
    _data.shopRerollIndex = 0;
    _data.shopReroll = upgradeRerolls[0];
    _data.talismanRemaining = 7.0f;

    if (_particles != null) {
      _particles.Play();
    }
    _number++;

    // Seeding before the component resets makes any Random use in them follow the saved seed.
    Random.InitState(_data.seed);
    backdrop.Reset();
    flowers.Reset(FoliageType.Flower);
    grass.Reset(FoliageType.Grass);
    _upgrades.Reset();
    obstacles.Reset();
    slingshot.Reset();
    // rebuild_inplace is true only when called from SetTheme, and then the current critters stay
    // in place.
    if (!rebuild_inplace) {
      critters.Reset();
    }

    if (type != WorldType.Menu) {
      if (Platform.HasSteamInput) {
        SteamManager.SetActionSet(ActionSetType.InGame);
      }
      if (Platform.HasGamepadInput) {
        Platform.HasGamepadDisconnected = false;
      }

      powerups.Reset();
      gameUI.SetLives(_data.lives);
      gameUI.UpdateScore(_data.score, false);
      gameUI.UpdateClock(false, 0.0f);
      gameUI.UpdateMode(_mode, _data.round);

      if (_mode.enableRounds) {
        SteamManager.SetStatusInGame(_theme.name, _mode.label, _data.round);
      }
      else {
        SteamManager.SetStatusInGame(_theme.name, _mode.label);
      }

      if (_settings.Sound != SoundLevel.None) {
        _source.PlayOneShot(startSound, 0.5f);
      }

      // Money modes open the starter shop and return false, so Restart does not show the game UI
      // over the shop.
      if (_mode.enableMoney) {
        gameUI.UpdateMoney(_data.money, false);
        OpenShopUpgrades(ShopType.Starter, starterProbabilities, 0);
        return false;
      }
    }
    else if (Platform.HasSteamInput) {
      SteamManager.SetActionSet(ActionSetType.MainMenu);
    }
    // True means play starts at once with no shop open.
    return true;
  }

  // Reload world with previously saved world data.
  public void Reload() {
    // Restores a saved run without drawing a new seed: the live state comes from _data.state, and
    // the components call Reload rather than Reset so they can restore their own saved parts.
    _state = _data.state;

    if (_particles != null) {
      _particles.Play();
    }
    _number++;

    Random.InitState(_data.seed);
    backdrop.Reset();
    flowers.Reset(FoliageType.Flower);
    grass.Reset(FoliageType.Grass);
    _upgrades.Reload();
    obstacles.Reload();
    slingshot.Reload();
    critters.Reload();

    if (Platform.HasGamepadInput) {
      Platform.HasGamepadDisconnected = false;
    }
    powerups.Reload();
    gameUI.SetLives(_data.lives);
    gameUI.UpdateScore(_data.score, false);
    gameUI.UpdateMode(_mode, _data.round);

    if (_data.timeStopType != TimeStopType.None) {
      gameUI.ConfigureClock(_data.timeStopType);
      // The clock shows the fraction left: 2 seconds left of a 5-second stop shows 0.4.
      gameUI.UpdateClock(true, _data.timeStopRemaining / _data.timeStopDuration);
    }
    else {
      gameUI.UpdateClock(false, 0.0f);
    }

    if (_mode.enableRounds) {
      SteamManager.SetStatusInGame(_theme.name, _mode.label, _data.round);
    }
    else {
      SteamManager.SetStatusInGame(_theme.name, _mode.label);
    }
    if (_settings.Sound != SoundLevel.None) {
      _source.PlayOneShot(startSound, 0.5f);
    }

    if (_mode.enableMoney) {
      gameUI.UpdateMoney(_data.money, false);
    }

    if (_state == WorldState.Playing) {
      if (Platform.HasSteamInput) {
        SteamManager.SetActionSet(ActionSetType.InGame);
      }
      gameUI.ToggleGameUI(true);
    }

    if (_state == WorldState.Shop) {
      if (Platform.HasSteamInput) {
        SteamManager.SetActionSet(ActionSetType.MainMenu);
      }
      LoadShopUpgrades(false);
      // Update raises the round right after opening a regular shop, so round - 1 gives the round
      // the shop was opened for.
      gameUI.shop.ConfigureShop(_data.round - 1, _data.shopType);

      if (_data.shopType == ShopType.Regular) {
        gameUI.shop.SetMoney(_data.money, false);
        gameUI.shop.SetLives(_data.lives, false);
        gameUI.shop.SetReroll(_data.shopReroll);
      }

      gameUI.ToggleShopUI(true, false);
    }

    if (_state == WorldState.RoundOver) {
      if (Platform.HasSteamInput) {
        SteamManager.SetActionSet(ActionSetType.MainMenu);
      }
      LoadShopUpgrades(false);
      gameUI.shop.ConfigureShop(_data.round - 1, _data.shopType);

      gameUI.shop.SetMoney(_data.money, false);
      gameUI.shop.SetLives(_data.lives, false);
      gameUI.shop.SetReroll(_data.shopReroll);
      // round - 1 and money - bonus undo the increments Update made after OpenShopUpgrades: round
      // 3, money 25 and bonus 10 show round 2 with 15 plus a 10 bonus, as the original screen did.
      gameUI.roundOver.SetRound(_data.round - 1, _data.money - _data.bonus, _data.bonus);

      gameUI.ToggleRoundOverUI(true, false);
    }
  }


  // Resume from previously paused state.
  public void Resume() {
    // Only Paused and Modal can be resumed; in any other state the call returns without changes.
    if (_state != WorldState.Paused && _state != WorldState.Modal) {
      return;
    }

    // Pause never writes _data.state, so it still holds the Playing, Shop or RoundOver state that
    // was active before the pause.
    _state = _data.state;
    // Tutorial worlds only restore the state; no UI is toggled for them.
    if (type == WorldType.Tutorial) {
      return;
    }
    gameUI.TogglePauseUI(false, false);

    if (_data.state == WorldState.Playing) {
      if (Platform.HasSteamInput) {
        SteamManager.SetActionSet(ActionSetType.InGame);
      }
      gameUI.ToggleGameUI(true);

      if (_data.timeStopType != TimeStopType.None) {
        gameUI.UpdateClock(true, _data.timeStopRemaining / _data.timeStopDuration);
      }
      else {
        gameUI.UpdateClock(false, 0.0f);
      }
    }
    else if (_data.state == WorldState.Shop) {
      if (Platform.HasSteamInput) {
        SteamManager.SetActionSet(ActionSetType.MainMenu);
      }
      gameUI.ToggleShopUI(true, true);
    }
    else if (_data.state == WorldState.RoundOver) {
      if (Platform.HasSteamInput) {
        SteamManager.SetActionSet(ActionSetType.MainMenu);
      }
      gameUI.ToggleRoundOverUI(true, false);
    }
  }

  // Pause game loop and display pause UI.
  public void Pause(WorldState state, bool disconnect) {
    // Only the live state changes, which lets Resume go back to _data.state. The UI and the save
    // only change in regular worlds.
    _state = state;
    if (Platform.HasSteamInput) {
      SteamManager.SetActionSet(ActionSetType.MainMenu);
    }

    if (type == WorldType.Regular) {
      if (_mode.enableMoney) {
        gameUI.ToggleShopUI(false, false);
        gameUI.ToggleRoundOverUI(false, false);
      }

      // A regular world saves on every pause, so quitting from the pause menu keeps the run.
      SaveData.Instance.Save();
      gameUI.ToggleGameUI(false);
      gameUI.TogglePauseUI(true, disconnect);
      gameUI.UpdateClock(false, 0.0f);
    }
  }

  /// <summary>
  /// Upgrade shows the list of owned upgrades; hiding it returns to Paused, the same step
  /// HandleBackPause takes from the Upgrade state.
  /// </summary>
  public void ToggleShopUpgrades(bool show) {
    if (show) {
      _state = WorldState.Upgrade;
    }
    else {
      _state = WorldState.Paused;
    }
    gameUI.ToggleUpgradeUI(show);
  }

  /// <summary>
  /// Invalid slots are drawn empty. Other slots show their upgrade with the theme's cover and
  /// price, and the reroll flag is passed through to SetCard.
  /// </summary>
  public void LoadShopUpgrades(bool reroll) {
    for (int i = 0; i < UpgradesData.ShopSize; ++i) {
      if (_upgrades.ShopUpgrades[i] == UpgradeType.Invalid) {
        gameUI.shop.SetEmpty(i);
        continue;
      }

      var upgrade = upgrades[(int)_upgrades.ShopUpgrades[i]];
      gameUI.shop.SetCard(i, upgrade, _theme.Cover(), _upgrades.Prices[i], reroll);
    }
  }

  /// <summary>
  /// Draws the cards and stores shopType so Reload can rebuild the same screen. A starter shop goes
  /// straight to the Shop state, while a regular shop first shows the round-over screen in the
  /// RoundOver state.
  /// </summary>
  public void OpenShopUpgrades(ShopType type, float[] rarities, int bonus) {
    _upgrades.Generate(type, rarities);
    _data.shopType = type;
    LoadShopUpgrades(false);

    if (Platform.HasSteamInput) {
      SteamManager.SetActionSet(ActionSetType.MainMenu);
    }

    gameUI.shop.ConfigureShop(_data.round, type);
    gameUI.ToggleGameUI(false);
    if (type == ShopType.Regular) {
      // The balance shown includes the bonus, because Update adds the bonus to _data.money only
      // after this call returns.
      gameUI.shop.SetMoney(_data.money + bonus, false);
      gameUI.shop.SetLives(_data.lives, false);
      gameUI.shop.SetReroll(_data.shopReroll);
    }

    if (type == ShopType.Starter) {
      gameUI.ToggleShopUI(true, true);
      _state = WorldState.Shop;
      _data.state = WorldState.Shop;
    }
    else {
      gameUI.roundOver.SetRound(_data.round, _data.money, bonus);
      gameUI.ToggleRoundOverUI(true, true);
      _state = WorldState.RoundOver;
      _data.state = WorldState.RoundOver;
    }
  }

  /// <summary>
  /// Moves both the live and the saved state to Shop; no UI is changed here.
  /// </summary>
  public void SetShopping() {
    _state = WorldState.Shop;
    _data.state = WorldState.Shop;
  }

  // Restart after player has been defeated or has paused.
  public void Restart() {
    // The game UI appears only when Reset starts play directly; in money modes the starter shop is
    // shown instead.
    gameUI.TogglePauseUI(false, false);
    gameUI.ToggleOverUI(false);
    if (Reset(false)) {
      gameUI.ToggleGameUI(true);
    }
  }

  // Updates.
  public void UpdateScore(int score) {
    // Menu worlds keep no score. Platform.ReportScore receives both the old and the new totals.
    if (type == WorldType.Menu) {
      return;
    }

    var score_prev = _data.score;
    _data.score += score;

    Platform.ReportScore(score_prev, _data.score);
    gameUI.UpdateScore(_data.score, _pulseUI);
  }

  /// <summary>
  /// Ignored unless the mode uses money or the world is the tutorial. The sound plays before the
  /// change, and the balance is not clamped.
  /// </summary>
  public void UpdateMoney(int money, float volume) {
    if (!_mode.enableMoney && type != WorldType.Tutorial) {
      return;
    }

    if (_settings.Sound != SoundLevel.None) {
      _source.PlayOneShot(moneySound, volume);
    }
    _data.money += money;
    gameUI.UpdateMoney(_data.money, _pulseUI);
  }

  /// <summary>
  /// Applies a change in lives with its sound, caps the total, refreshes the UI, fires the Aspirin
  /// and PillBottle effects on losses during a round, and ends the run when lives reach 0. shop =
  /// true marks changes made in the shop.
  /// </summary>
  public void UpdateLives(int change, bool shop) {
    if (type == WorldType.Menu) {
      return;
    }

    if (_settings.Sound != SoundLevel.None) {
      if (change < 0) {
        _source.PlayOneShot(lifeSounds[0], 0.5f);
      }
      else {
        _source.PlayOneShot(lifeSounds[1], 0.5f);
      }
    }

    // Tutorial purchase of dog treat will bring player to 0, which would
    // signal failure. This is a special case to only pulse that life.
    if (type == WorldType.Tutorial && _data.lives == 1 && change < 0) {
      gameUI.PulseLife(0);
      return;
    }

    var lives_prev = _data.lives;
    _data.lives += change;

    // The Robust check uses the raw sum, before the limits below are applied.
    if (lives_prev < 6 && _data.lives >= 6) {
      Platform.ReportAchievement(AchievementType.Robust, true);
    }

    if (_data.lives < 0) {
      _data.lives = 0;
    }
    else if (_data.lives > maxLives && !_upgrades.HasUpgrade(UpgradeType.Stethoscope)) {
      _data.lives = maxLives;
    }

    // The UI is only updated when the count really changed, so a gain that hits the cap does
    // nothing here.
    if (lives_prev != _data.lives) {
      gameUI.UpdateLives(lives_prev, _data.lives, true, _pulseUI && !shop);
    }

    // These effects fire only on losses during a round that leave the player alive. With
    // PocketWatch and 3 active critters, PillBottle stops time for 4 seconds.
    if (change < 0 && _data.lives > 0 && !shop) {
      if (_upgrades.HasUpgrade(UpgradeType.Aspirin)) {
        gameUI.PulseUpgrade(upgrades[(int)UpgradeType.Aspirin].effect);
        KillAll(0.25f);
      }
      if (_upgrades.HasUpgrade(UpgradeType.PillBottle)) {
        StopTime(1 + ClockBonus(), 0.25f, TimeStopType.Pills);
      }
    }

    // Game over: the save is marked invalid so the next regular Start calls Reset instead of
    // Reload. The game is then recorded in stats and reported, and the score is posted only when
    // sharing is on and the account is authenticated.
    if (_data.lives == 0) {
      _state = WorldState.Over;
      SaveData.Instance.valid = false;

      if (Platform.HasSteamInput) {
        SteamManager.SetActionSet(ActionSetType.MainMenu);
      }

      var account = Platform.CurrentAccount();
      var high_score = new HighScore(account.Name, _data.score);
      // The ranking returned by _stats.AddGame is passed to SetGameStats for the game-over screen.
      int ranking = _stats.AddGame(_mode.name, high_score, _data.nuts, _data.hits, _data.bounces, (int)_data.time);

      Platform.ReportGame(
        _data.nuts, _data.parachuters, _theme.type != ThemeType.Park,
        high_score, _mode.leaderboardNames[(int)account.Type], _settings.ShareScores);

      if (_settings.ShareScores && account.Authenticated) {
        // The running coroutine is handed to overScoreUI.PostScore.
        var coroutine = StartCoroutine(Scoreboard.PostScore(gameUI.overScoreUI, _mode.name, account.ID, high_score));
        gameUI.overScoreUI.PostScore(coroutine);
      }

      gameUI.SetGameStats(_data.score, _data.nuts, _data.time, ranking);
      gameUI.ToggleOverUI(true);
      gameUI.ToggleGameUI(false);
    }
  }

  public void UpdateNuts(int count) {
    _data.nuts += count;
  }

  public void UpdateBounces(int bounces) {
    // Keeps the best bounce count of the run, not a running total.
    _data.bounces = Mathf.Max(_data.bounces, bounces);
  }

  public void UpdateHits(bool parachuting) {
    _data.hits++;
    if (parachuting) {
      _data.parachuters++;
    }
  }

  /// <summary>
  /// Returns the result of critters.KillRandom, which the talisman code in Update uses to decide
  /// whether to restart its 7-second timer. BallCap also sets off every powerup, and Rosary passes
  /// 2 instead of 0.
  /// </summary>
  public bool KillRandom() {
    if (_upgrades.HasUpgrade(UpgradeType.BallCap)) {
      powerups.ActivateAll();
    }
    return critters.KillRandom(upgrades[(int)UpgradeType.Talisman].effect, _upgrades.HasUpgrade(UpgradeType.Rosary) ? 2 : 0);
  }

  /// <summary>
  /// Plays the kill sound at the given volume and returns the value from critters.KillAll; BallCap
  /// and Rosary act as they do in KillRandom.
  /// </summary>
  public int KillAll(float volume) {
    if (_settings.Sound != SoundLevel.None) {
      _source.PlayOneShot(killSound, volume);
    }

    if (_upgrades.HasUpgrade(UpgradeType.BallCap)) {
      powerups.ActivateAll();
    }

    return critters.KillAll(_upgrades.HasUpgrade(UpgradeType.Rosary) ? 2 : 0);
  }

  /// <summary>
  /// Stops stack: a 3-second stop with 2 seconds left, followed by a new 2-second stop, gives 4
  /// seconds remaining out of a 5-second duration, so the clock shows 0.8. The latest call sets the
  /// type.
  /// </summary>
  public void StopTime(int seconds, float volume, TimeStopType type) {
    // The sound plays only when no stop is already running.
    if (_data.timeStopRemaining <= 0.0f && _settings.Sound != SoundLevel.None) {
      _source.PlayOneShot(timeStopSound, volume);
    }

    _data.timeStopRemaining += seconds;
    _data.timeStopVelocity = 1.0f;
    _data.timeStopDuration += seconds;
    _data.timeStopType = type;

    if (_particles != null) {
      _particles.Pause();
    }

    gameUI.ConfigureClock(_data.timeStopType);
    gameUI.UpdateClock(true, 1.0f);
  }


  // Weather.
  public void ConfigureWeather() {
    // Weather is off in the tutorial and on mobile at low render quality, even when the setting is
    // on.
    bool weather = _settings.Weather;
    if (type == WorldType.Tutorial) {
      weather = false;
    }
    if (weather && Platform.IsMobilePlatform() && _settings.RenderQuality == QualityLevel.Low) {
      weather = false;
    }

    if (weather == false || _theme.weather == ThemeWeatherType.None) {
      flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      // With _particles null, Reset, Reload and StopTime skip pausing or playing any weather.
      _particles = null;
      return;
    }

    // Exactly one system plays for the theme's weather; the other two are stopped and cleared.
    if (_theme.weather == ThemeWeatherType.Rainy) {
      rainWeather.Play();
      _particles = rainWeather;
      flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
    else if (_theme.weather == ThemeWeatherType.Snowy) {
      snowWeather.Play();
      _particles = snowWeather;
      flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
    else if (_theme.weather == ThemeWeatherType.Flower) {
      flowerWeather.Play();
      _particles = flowerWeather;
      rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
  }


  // Action Events.
  public void OnNavigateAction(InputAction.CallbackContext context) {
    // Only the performed phase is handled, so one press does not also run on its started or
    // canceled callbacks.
    if (!context.performed) {
      return;
    }
    HandleNavigation(context.ReadValue<Vector2>());
  }

  public void OnSubmitAction(InputAction.CallbackContext context) {
    if (!context.performed) {
      return;
    }
    // A submit is sent as navigation with a zero vector.
    HandleNavigation(Vector2.zero);
  }

  public void OnBackAction(InputAction.CallbackContext context) {
    if (!context.performed) {
      return;
    }
    HandleBackPause();
  }

  public void OnPageLeftAction(InputAction.CallbackContext context) {
    if (!context.performed) {
      return;
    }
    HandlePageLeft();
  }

  public void OnPageRightAction(InputAction.CallbackContext context) {
    if (!context.performed) {
      return;
    }
    HandlePageRight();
  }

  public void OnMenuSecondary(InputAction.CallbackContext context) {
    if (!context.performed) {
      return;
    }
    HandleMenuSecondary();
  }

  public void OnMenuTertiary(InputAction.CallbackContext context) {
    if (!context.performed) {
      return;
    }
    HandleMenuTertiary();
  }

  public void OnSoundAction(InputAction.CallbackContext context) {
    if (!context.performed) {
      return;
    }
    HandleSound();
  }

  public void OnMusicAction(InputAction.CallbackContext context) {
    if (!context.performed) {
      return;
    }
    HandleMusic();
  }

  public void OnScreenshotAction(InputAction.CallbackContext context) {
  }


  // Configuration.
  private void ConfigureBloom() {
    // Bloom follows the theme but is forced off on mobile at low render quality.
    if (_bloom == null) {
      return;
    }

    bool bloom = _theme.bloom;
    if (Platform.IsMobilePlatform() && _settings.RenderQuality == QualityLevel.Low) {
      bloom = false;
    }
    _bloom.active = bloom;
  }

  /// <summary>
  /// Applies the theme to the camera, sun, ground and stump, then gives this world to each
  /// component. rebuild_inplace is passed only to the components that take it.
  /// </summary>
  private void Configure(bool rebuild_inplace) {
    Camera.main.backgroundColor = _theme.skyColor;
    sun.useColorTemperature = true;
    sun.colorTemperature = _theme.sunTemperature;
    sun.intensity = _theme.sunIntensity;
    // Writes to the ground material cloned in Awake, not to the shared asset.
    _groundMaterial.SetColor(_varBottom, _theme.groundBottomColor);
    _groundMaterial.SetColor(_varTop, _theme.groundTopColor);
    stump.sharedMesh = _theme.stumpMesh;

    ConfigureWeather();
    ConfigureBloom();

    // Components
    backdrop.Configure(this, rebuild_inplace);
    clouds.Configure(this, rebuild_inplace);
    critters.Configure(this, rebuild_inplace);
    flowers.Configure(this, FoliageType.Flower, rebuild_inplace);
    grass.Configure(this, FoliageType.Grass, rebuild_inplace);
    obstacles.Configure(this, rebuild_inplace);
    slingshot.Configure(this);
    _upgrades.Configure(this);

    // Menu worlds skip powerups and the game UI and set the menu status instead.
    if (type != WorldType.Menu) {
      powerups.Configure(this);
      gameUI.Configure(this);
    }
    else {
      SteamManager.SetStatusMenu();
    }

    if (type == WorldType.Regular) {
      // Only show tutorial slingshot trick to absolute beginners that are using a gamepad.
      if (Platform.HasGamepadInput && _stats.IsBeginner()) {
        slingshot.ShowPrompt(true);
      }
    }
    else if (type == WorldType.Tutorial) {
      slingshot.ShowPrompt(false);
      tutorial.Configure(this);
    }

    // Determine some settings that may reduce performance.
    _pulseUI = true;
    // _pulseUI is set on every Configure, so changing the quality setting takes effect on the next
    // rebuild.
    if (Platform.IsMobilePlatform() && _settings.RenderQuality == QualityLevel.Low && type != WorldType.Tutorial) {
      _pulseUI = false;
    }
  }

  // Loop.
  private void Update() {
    // SteamManager input is polled by hand only while Unity's input system is not reading a
    // gamepad.
    if (Platform.HasSteamInput && !Platform.HasUnityGamepadInput) {
      UpdateSteamInput();
    }

    if (_manualBackPolling && Keyboard.current.escapeKey.wasPressedThisFrame) {
      HandleBackPause();
    }

    // Only regular worlds handle below.
    if (_state == WorldState.Over || type != WorldType.Regular) {
      return;
    }

    // Upkeep tasks while playing the game.
    if (_state == WorldState.Playing) {
      // Opening the SteamManager overlay pauses in Modal; the branch at the end of Update resumes
      // once the overlay closes.
      if (SteamManager.OverlayOpen) {
        Pause(WorldState.Modal, false);
        return;
      }
      else if (Platform.HasGamepadDisconnected) {
        // The flag is cleared first, so each disconnect pauses only once.
        Platform.HasGamepadDisconnected = false;
        Pause(WorldState.Paused, true);
        return;
      }

      _data.time += Time.deltaTime;

      // Upgrade talisman.
      if (_upgrades.HasUpgrade(UpgradeType.Talisman)) {
        _data.talismanRemaining -= Time.deltaTime;
        // If KillRandom returns false, the timer stays at or below zero and tries again next
        // frame.
        if (_data.talismanRemaining <= 0.0f && KillRandom()) {
          _data.talismanRemaining = 7.0f;
        }
      }

      // Time stop remaining.
      if (_data.timeStopType != TimeStopType.None) {
        // The stop drains at timeStopVelocity seconds per second. While no powerups or critters
        // are active the velocity grows, so with an acceleration of 2 one idle second later it
        // drains 3 seconds per second; any activity sets it back to 1.
        float diff = Time.deltaTime * _data.timeStopVelocity;

        if (powerups.NumActive == 0 && critters.CountActive(false) == 0) {
          _data.timeStopVelocity += Time.deltaTime * timeStopAcceleration;
        }
        else {
          _data.timeStopVelocity = 1.0f;
        }

        _data.timeStopRemaining -= diff;
        _data.timeStopTotal += diff;
        // timeStopTotal adds up the drained stop time across the whole run, and Timelord is
        // reported once it reaches 30.
        if (_data.timeStopTotal >= 30.0f) {
          Platform.ReportAchievement(AchievementType.Timelord, true);
        }

        // At the end of a stop, all stop fields are reset, MovieTicket adds a 2-second global
        // slow, and the weather plays again.
        if (_data.timeStopRemaining < 0.0f) {
          _data.timeStopRemaining = 0.0f;
          _data.timeStopVelocity = 1.0f;
          _data.timeStopDuration = 0.0f;
          _data.timeStopType = TimeStopType.None;

          if (_upgrades.HasUpgrade(UpgradeType.MovieTicket)) {
            obstacles.AddGlobalSlow(2.0f);
          }

          if (_particles != null) {
            _particles.Play();
          }

          gameUI.UpdateClock(false, 0.0f);
        }
        else {
          gameUI.UpdateClock(true, _data.timeStopRemaining / _data.timeStopDuration);
        }
        // Returning here pauses the round countdown while time is stopped; the talisman above
        // keeps running.
        return;
      }

      // Open the shop when the round countdown runs out.
      if (_mode.enableMoney) {
        _data.shopRemaining -= Time.deltaTime;
        gameUI.UpdateShopTimer(_data.shopRemaining / upgradeTimeout);
        if (_data.shopRemaining <= 0.0f) {
          // DiceBag sets the index to -1 and the cost to 0, so the first reroll is free and the
          // next one costs upgradeRerolls[0].
          if (_upgrades.HasUpgrade(UpgradeType.DiceBag)) {
            _data.shopRerollIndex = -1;
            _data.shopReroll = 0;
          }
          else {
            _data.shopRerollIndex = 0;
            _data.shopReroll = upgradeRerolls[0];
          }

          // With bonuses {5, 8, 10}, round 2 gives 8 and round 6 gives 10, the last entry.
          if (_data.round <= upgradeBonus.Length) {
            _data.bonus = upgradeBonus[_data.round - 1];
          }
          else {
            _data.bonus = upgradeBonus[upgradeBonus.Length - 1];
          }

          // The shop opens with the round and money before this round's increments, then the bonus
          // and round are applied and the run is saved. Reload subtracts them back to show the
          // same round-over screen.
          OpenShopUpgrades(ShopType.Regular, upgradeProbabilities, _data.bonus);
          _data.money += _data.bonus;
          _data.round++;
          _data.shopRemaining = upgradeTimeout;

          SaveData.Instance.Save();
        }
      }
    }
    else if (_state == WorldState.Modal && !SteamManager.OverlayOpen) {
      Resume();
    }
  }


  // Actions.
  private void UpdateSteamInput() {
    // When UpdateInput returns false, no SteamManager action is read this frame.
    if (!SteamManager.UpdateInput()) {
      return;
    }

    bool axis = false;

    // At most one direction counts per frame, in the order up, down, left, right.
    if (SteamManager.CheckAction(ActionType.MenuUp, false)) {
      _axisEvent.Reset();
      _axisEvent.moveDir = MoveDirection.Up;
      _axisEvent.moveVector = Vector2.up;
      axis = true;
    }
    else if (SteamManager.CheckAction(ActionType.MenuDown, false)) {
      _axisEvent.Reset();
      _axisEvent.moveDir = MoveDirection.Down;
      _axisEvent.moveVector = Vector2.down;
      axis = true;
    }
    else if (SteamManager.CheckAction(ActionType.MenuLeft, false)) {
      _axisEvent.Reset();
      _axisEvent.moveDir = MoveDirection.Left;
      _axisEvent.moveVector = Vector2.left;
      axis = true;
    }
    else if (SteamManager.CheckAction(ActionType.MenuRight, false)) {
      _axisEvent.Reset();
      _axisEvent.moveDir = MoveDirection.Right;
      _axisEvent.moveVector = Vector2.right;
      axis = true;
    }

    // Select first notifies navigation with a zero vector, then sends a submit event to the
    // selected UI object.
    if (SteamManager.CheckAction(ActionType.MenuSelect, false)) {
      HandleNavigation(Vector2.zero);
      _baseEvent.Reset();
      _baseEvent.selectedObject = EventSystem.current.currentSelectedGameObject;
      ExecuteEvents.Execute(_baseEvent.selectedObject, _axisEvent, ExecuteEvents.submitHandler);
    }
    if (SteamManager.CheckAction(ActionType.MenuBack, false)) {
      HandleBackPause();
    }

    if (SteamManager.CheckAction(ActionType.MenuPageLeft, false)) {
      HandlePageLeft();
    }
    if (SteamManager.CheckAction(ActionType.MenuPageRight, false)) {
      HandlePageRight();
    }

    if (SteamManager.CheckAction(ActionType.MenuSecondary, false)) {
      HandleMenuSecondary();
    }
    if (SteamManager.CheckAction(ActionType.MenuTertiary, false)) {
      HandleMenuTertiary();
    }

    if (SteamManager.CheckAction(ActionType.Sound, false)) {
      HandleSound();
    }
    if (SteamManager.CheckAction(ActionType.Music, false)) {
      HandleMusic();
    }

    // The Pause action is treated the same as Back.
    if (SteamManager.CheckAction(ActionType.Pause, false)) {
      HandleBackPause();
    }

    // A direction is sent both to the UI's own navigation and as a move event to the selected
    // object.
    if (axis) {
      HandleNavigation(_axisEvent.moveVector);
      _axisEvent.selectedObject = EventSystem.current.currentSelectedGameObject;
      ExecuteEvents.Execute(_axisEvent.selectedObject, _axisEvent, ExecuteEvents.moveHandler);
    }
  }


  /// <summary>
  /// Each handler below sends the action to mainMenuUI in menu worlds and to gameUI everywhere
  /// else.
  /// </summary>
  private void HandleNavigation(Vector2 direction) {
    if (type == WorldType.Menu) {
      mainMenuUI.OnNavigateAction(direction);
    }
    else {
      gameUI.OnNavigateAction(direction);
    }
  }

  private void HandlePageLeft() {
    if (type == WorldType.Menu) {
      mainMenuUI.OnPageLeftAction();
    }
    else {
      gameUI.OnPageLeftAction();
    }
  }

  private void HandlePageRight() {
    if (type == WorldType.Menu) {
      mainMenuUI.OnPageRightAction();
    }
    else {
      gameUI.OnPageRightAction();
    }
  }

  private void HandleMenuSecondary() {
    if (type == WorldType.Menu) {
      mainMenuUI.OnMenuSecondaryAction();
    }
    else {
      gameUI.OnMenuSecondaryAction();
    }
  }

  private void HandleMenuTertiary() {
    if (type == WorldType.Menu) {
      mainMenuUI.OnMenuTertiaryAction();
    }
    else {
      gameUI.OnMenuTertiaryAction();
    }
  }

  /// <summary>
  /// Menu worlds go back in the menu. In the tutorial, Paused declines and Playing skips. In
  /// regular worlds, Paused resumes, Playing, Shop and RoundOver pause, and Upgrade closes the
  /// list; other states do nothing.
  /// </summary>
  private void HandleBackPause() {
    if (type == WorldType.Menu) {
      mainMenuUI.OnBackAction();
      return;
    }

    if (type == WorldType.Tutorial) {
      if (_state == WorldState.Paused) {
        tutorial.ButtonDecline();
      }
      else if (_state == WorldState.Playing) {
        tutorial.ButtonSkip();
      }
    }
    else {
      if (_state == WorldState.Paused) {
        Resume();
      }
      else if (_state == WorldState.Playing || _state == WorldState.Shop || _state == WorldState.RoundOver) {
        Pause(WorldState.Paused, false);
      }
      else if (_state == WorldState.Upgrade) {
        ToggleShopUpgrades(false);
      }
    }
  }

  /// <summary>
  /// Menu worlds ignore the sound and music toggles.
  /// </summary>
  private void HandleSound() {
    if (type == WorldType.Menu) {
      return;
    }

    gameUI.ButtonSound();
    gameUI.soundButton.Animate(true, false);
  }

  private void HandleMusic() {
    if (type == WorldType.Menu) {
      return;
    }

    gameUI.ButtonMusic();
    gameUI.musicButton.Animate(true, false);
  }


  private void Start() {
    // Falls back to themes[0] when the saved theme setting matches none.
    _theme = themes[0];
    for (int i = 0; i < themes.Length; ++i) {
      if (themes[i].type == _settings.Theme) {
        _theme = themes[i];
        break;
      }
    }

    // Needs EventSystem.current to exist by the time Start runs.
    _baseEvent = new BaseEventData(EventSystem.current);
    _axisEvent = new AxisEventData(EventSystem.current);

    if (type == WorldType.Regular) {
      var data = SaveData.Instance;
      // The modes array is indexed by the GameModeType value, so its order must match that enum.
      _mode = modes[(int)_GameMode];

      _data = data.world;
      _data.mode = _GameMode;
      Configure(false);

      // A valid save is rebuilt with Reload; otherwise a new run starts.
      if (data.valid) {
        Reload();
      }
      else {
        Reset(false);
      }

      // From here on the save counts as valid, so later saves and ChangeScene with load_save =
      // true can restore it.
      data.valid = true;
    }
    else {
      // Menu and tutorial worlds always use Endless with fresh data and never read the save.
      _mode = modes[(int)GameModeType.Endless];
      _data = new WorldData();
      _data.mode = GameModeType.Endless;
      Configure(false);
      Reset(false);
    }
  }

  private void OnApplicationFocus(bool has_focus) {
    // Regular worlds save whenever the application loses focus.
    if (type == WorldType.Regular && !has_focus) {
      SaveData.Instance.Save();
    }
  }

  /// <summary>
  /// Runs before Start, so the settings, stats, material clone, shader IDs, bloom and Upgrades are
  /// ready when Start calls Configure.
  /// </summary>
  private void Awake() {
    _source = GetComponent<AudioSource>();
    _settings = Settings.Instance;
    _stats = Stats.Instance;
    _particles = null;
    // Cloned so that theme colours do not change the shared material asset; OnDestroy destroys the
    // clone.
    _groundMaterial = new Material(groundMaterial);
    _varBottom = Shader.PropertyToID("_Bottom");
    _varTop = Shader.PropertyToID("_Top");

    if (volume) {
      volume.profile.TryGet(out _bloom);
    }

    _upgrades = new Upgrades();
    _number = 0;
    _pulseUI = false;
    _manualBackPolling = false;

    ground.sharedMaterial = _groundMaterial;
  }

  private void OnDestroy() {
    if (_groundMaterial != null) {
      Destroy(_groundMaterial);
    }
  }
}
