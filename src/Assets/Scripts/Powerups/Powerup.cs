/*
 * Drives one pooled powerup pickup. Configure gives it the World, Reset starts a fresh fall from a
 * spawn point, and Reload restores saved PowerupData. Update then moves it each frame until it
 * hands its index back to _world.powerups. All per-pickup state lives in the shared PowerupData.
 * Consume turns a falling pickup into its effect, after which only the parachute drifts down until
 * the timeout.
 */
using UnityEngine;

public class Powerup : MonoBehaviour
{
  [Header("Powerup")]
  public PowerupType type;
  public GameObject parachute;
  public ParticleSystem activated;
  public Mesh baseMesh;
  public Mesh bonusMesh;

  [Header("Mechanics")]
  public float minHeight;
  public float fallSpeed;
  public float activeFallSpeed;
  public float timeout;

  public Vector3 parachutePosition;
  public float parachuteRotationSpeed;
  public Vector2 parachuteAngle;

  private Collider _collider;
  private MeshFilter _filter;
  private MeshRenderer _renderer;
  private Rigidbody _body;
  private Settings _settings;

  private World _world;
  private PowerupData _data;
  private int _activeIndex;

  /// <summary>
  /// Needs Configure first, because it asks _world about the Hankerchief upgrade. With fallSpeed
  /// 10, that upgrade gives 6.5. The swing starts at a random angle within parachuteAngle and in a
  /// random direction.
  /// </summary>
  public void Reset(PowerupData data, Vector3 position, int active_index)
  {
    _data = data;
    _activeIndex = active_index;

    _data.position = position;
    transform.position = _data.position;
    _body.position = _data.position;

    parachute.transform.localPosition = parachutePosition;

    _data.parachuteAngle = Random.Range(parachuteAngle.x, parachuteAngle.y);
    _data.parachuteDir = Random.value >= 0.5f;

    _data.state = PowerupState.Falling;
    _data.bonus = 0;
    _data.fallSpeed = fallSpeed;
    if (_world.HasUpgrade(UpgradeType.Hankerchief))
      _data.fallSpeed *= 0.65f;

    _collider.enabled = true;
    _renderer.enabled = true;
    _filter.sharedMesh = baseMesh;
    activated.Stop();
  }

  /// <summary>
  /// An activated pickup shows only its parachute, so its saved position goes to the parachute and
  /// the collider and renderer stay off. A falling pickup puts the position back on the transform
  /// and body.
  /// </summary>
  public void Reload(PowerupData data, int active_index)
  {
    _data = data;
    _activeIndex = active_index;

    if (_data.state == PowerupState.Activated) {
      parachute.transform.localRotation = Quaternion.Euler(0f, 0f, _data.parachuteAngle);
      parachute.transform.position = _data.position;

      _collider.enabled = false;
      _renderer.enabled = false;
    } else {
      transform.position = _data.position;
      _body.position = _data.position;

      _collider.enabled = true;
      _renderer.enabled = true;
    }

    _filter.sharedMesh = _data.bonus > 0 ? bonusMesh : baseMesh;
  }

  public void SetBonus(int bonus)
  {
    _data.bonus = bonus;
    _filter.sharedMesh = _data.bonus > 0 ? bonusMesh : baseMesh;
  }

  public void Configure(World world)
  {
    _world = world;
  }

  public void Consume()
  {
    // Only a falling pickup reacts, so a second hit after activation does nothing. The position is
    // taken from the parachute so the activated drift starts from there. Bonus adds to the reward:
    // bonus 2 gives 3 lives, 3 coins or 7 seconds of stopped time.
    if (_data.state == PowerupState.Falling) {
      _data.state = PowerupState.Activated;
      _data.timeRemaining = timeout;
      _data.position = parachute.transform.position;

      if (type == PowerupType.Life)
        _world.UpdateLives(1 + _data.bonus, false);
      else if (type == PowerupType.Death){
        int kills = _world.KillAll(0.5f);
        if(kills == 1)
          Platform.ReportAchievement(AchievementType.Overkill, true);
      }else if (type == PowerupType.Clock)
        _world.StopTime(5 + _data.bonus, 0.5f, TimeStopType.Powerup);
      else if (type == PowerupType.Coin)
        _world.UpdateMoney(1 + _data.bonus, 0.5f);

      _collider.enabled = false;
      _renderer.enabled = false;

      // The particle burst is skipped only on mobile at low render quality.
      if (!Platform.IsMobilePlatform() || _settings.RenderQuality != QualityLevel.Low)
        activated.Play();

      if (_world.type == WorldType.Tutorial)
        _world.tutorial.HitPowerup();
    }
  }

  private void Update()
  {
    if (_world == null || _world.State != WorldState.Playing)
      return;

    // Dropping below minHeight releases the pickup in either state, and this is checked before any
    // movement in the frame.
    if (_data.position.y < minHeight) {
      if (_world.type == WorldType.Tutorial)
        _world.tutorial.PowerupExpiring(type);
      _world.powerups.ReleasePowerup(_activeIndex);
      _data = null;
      _activeIndex = -1;
      return;
    }

    if (_data.state == PowerupState.Falling) {
      if (_world.type == WorldType.Tutorial)
        _data.position.y -= Time.deltaTime * _data.fallSpeed * 0.5f;
      else
        _data.position.y -= Time.deltaTime * _data.fallSpeed;

      // The angle swings between parachuteAngle.x and .y and reverses at each end. With a range of
      // -20 to 20 and speed 40, an angle of 18 after 0.1 s would reach 22, so it is clamped to 20
      // and swings back.
      if (_data.parachuteDir) {
        _data.parachuteAngle += parachuteRotationSpeed * Time.deltaTime;
        if (_data.parachuteAngle > parachuteAngle.y) {
          _data.parachuteAngle = parachuteAngle.y;
          _data.parachuteDir = false;
        }
      } else {
        _data.parachuteAngle -= parachuteRotationSpeed * Time.deltaTime;
        if (_data.parachuteAngle < parachuteAngle.x) {
          _data.parachuteAngle = parachuteAngle.x;
          _data.parachuteDir = true;
        }
      }

      parachute.transform.localRotation = Quaternion.Euler(0f, 0f, _data.parachuteAngle);
      _body.position = _data.position;
    } else if (_data.state == PowerupState.Activated) {
      _data.position.y -= Time.deltaTime * activeFallSpeed;

      _data.timeRemaining -= Time.deltaTime;
      parachute.transform.position = _data.position;

      if (_data.timeRemaining < 0f) {
        _world.powerups.ReleasePowerup(_activeIndex);
        _data = null;
        _activeIndex = -1;
        return;
      }
    }
  }

  private void Awake()
  {
    _collider = GetComponent<Collider>();
    _filter = GetComponent<MeshFilter>();
    _renderer = GetComponent<MeshRenderer>();
    _body = GetComponent<Rigidbody>();
    _settings = Settings.Instance;
    _activeIndex = -1;
  }
}
