using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Tutorial : MonoBehaviour {
  // Components.
  [Header("Components")]
  public TextMeshProUGUI hintText;
  public GameObject arrow;
  public GameObject skipModal;
  public Image fadeImage;

  // Game interface parts, one per GameUIComponent before All, shown as the steps reach them.
  [Header("Interface")]
  public GameObject[] components;

  // Steps, one entry per TutorialState.
  [Header("Steps")]
  public HintInfo[] hints;
  public ArrowState[] arrows;
  public float hintTime;

  // Spawning.
  [Header("Spawning")]
  public CritterType critterType;
  public float standingX;
  public float walkingSpeed;
  public float runningSpeed;
  public Vector3 powerupPosition;


  // Fields.
  private World _world;
  private Settings _settings;
  private Transform _target;

  private TutorialState _state;
  private float _remaining;
  private bool _auto;
  private bool _fired;
  private bool _done;


  // Interface.
  public void Configure(World world) {
    _world = world;
    skipModal.SetActive(false);
    _world.slingshot.ShowPrompt(true);
    SetState(TutorialState.Slingshot);
  }

  // Ask whether to skip, pausing the world meanwhile.
  public void ButtonSkip() {
    skipModal.SetActive(true);
    _world.Pause(WorldState.Paused, false);
  }

  public void ButtonDecline() {
    skipModal.SetActive(false);
    _world.Resume();
  }

  public void ButtonAccept() {
    skipModal.SetActive(false);
    Finish();
  }

  // Returns the nut to load after the next one.
  public NutType NutFired(Nut nut, Vector3 position, float velocity) {
    hintText.gameObject.SetActive(false);
    if (_state == TutorialState.Slingshot) {
      SetState(TutorialState.Critter);
    }
    _fired |= nut.type == NutFor(_state);
    return NutFor(_state);
  }

  // A shot that lands without finishing the step shows the hint again.
  public void HitGround(Vector3 position, int bounces) {
    if (bounces == 0 && !_done) {
      ShowHint();
    }
  }

  public void NutExpiring() {
    if (!_done) {
      ShowHint();
    }
  }

  // A hit counts once a nut of the step's type was fired in it.
  public void HitCritter() {
    _done = _fired;
    arrow.SetActive(false);
  }

  // The hit critter is gone: move on, or set the step up again.
  public void TimeoutCritter() {
    if (_done) {
      SetState(_state + 1);
    }
    else {
      Prepare();
    }
  }

  public void EscapeCritter() {
    Prepare();
  }

  // Obstacles just run out; no step waits for them.
  public void ObstacleExpiring() {
  }

  public void HitPowerup() {
    SetState(_state + 1);
  }

  public void PowerupExpiring(PowerupType type) {
    if (type == PowerupFor(_state)) {
      Prepare();
    }
  }


  // Steps.
  private static NutType NutFor(TutorialState state) {
    if (state >= TutorialState.Acorn && state <= TutorialState.Pistachio) {
      return (NutType)(state - TutorialState.Acorn);
    }
    return NutType.Acorn;
  }

  private static PowerupType PowerupFor(TutorialState state) {
    if (state == TutorialState.Powerup) {
      return PowerupType.Life;
    }
    if (state == TutorialState.Coin) {
      return PowerupType.Coin;
    }
    return PowerupType.Invalid;
  }

  private void SetState(TutorialState state) {
    _state = state;
    _fired = false;
    _done = false;
    _auto = hints[(int)state].auto || state == TutorialState.Done;
    _remaining = hintTime;

    ShowComponent(GameUIComponent.Lives, state >= TutorialState.Critter);
    ShowComponent(GameUIComponent.Scoreboard, state >= TutorialState.Walking);
    ShowComponent(GameUIComponent.Nuts, state >= TutorialState.Acorn);

    _world.slingshot.SetEnabled(!_auto, false);
    _world.slingshot.SetNextNut(NutFor(state));
    Prepare();
  }

  // Show the step's hint and arrow, and spawn what it needs.
  private void Prepare() {
    ShowHint();
    arrow.SetActive(arrows[(int)_state].type != ArrowType.Hidden);
    arrow.transform.position = arrows[(int)_state].position;
    _target = null;

    switch (_state) {
      case TutorialState.Critter:
        SpawnCritter(standingX, 0.0f);
        break;
      case TutorialState.Walking:
      case TutorialState.Acorn:
      case TutorialState.Coconut:
      case TutorialState.Walnut:
      case TutorialState.Pistachio:
        SpawnCritter(-_world.size, walkingSpeed);
        break;
      case TutorialState.Running:
        SpawnCritter(-_world.size, runningSpeed);
        break;
      case TutorialState.Powerup:
      case TutorialState.Coin:
        _target = _world.powerups.SpawnPowerup(PowerupFor(_state), powerupPosition).transform;
        break;
      case TutorialState.Scavenger:
        _world.OpenShopUpgrades(ShopType.Regular, _world.upgradeProbabilities, 0);
        break;
    }
  }

  private void SpawnCritter(float x, float speed) {
    var critter = _world.critters.SpawnCritter(critterType, new Vector3(x, 0.0f, 0.0f), speed, CritterState.Walking);
    _target = critter.transform;
  }

  private void ShowComponent(GameUIComponent component, bool show) {
    components[(int)component].SetActive(show);
  }

  private void ShowHint() {
    hintText.gameObject.SetActive(true);
    hintText.text = hints[(int)_state].hint;
  }

  private void Finish() {
    _auto = false;
    _settings.TutorialSeen = true;
    _settings.Save();
    StartCoroutine(_world.ChangeScene("Game", fadeImage, GameModeType.Endless, false));
  }


  // Loop.
  private void Update() {
    if (_world == null || _world.State != WorldState.Playing) {
      return;
    }

    // Back to playing after the shop: a purchase or closing it.
    if (_state == TutorialState.Scavenger) {
      SetState(TutorialState.Done);
    }

    if (_target != null && arrows[(int)_state].type == ArrowType.Bound) {
      arrow.transform.position = _target.position + arrows[(int)_state].position;
    }

    if (_auto) {
      _remaining -= Time.deltaTime;
      if (_remaining <= 0.0f) {
        if (_state == TutorialState.Done) {
          Finish();
        }
        else {
          SetState(_state + 1);
        }
      }
    }
  }

  private void Awake() {
    _settings = Settings.Instance;
  }
}
