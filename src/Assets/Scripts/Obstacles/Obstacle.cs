/*
 * Runs one pooled obstacle through its lifetime. Reset starts it fresh at a spawn position, or
 * Reload resumes it from saved ObstacleData. Update then counts down its duration, grows it over
 * the enter time and shrinks it over the exit time. The ObstacleData object belongs to the owning
 * collection's save state, so every timer and scale written here is what gets saved. When the
 * duration runs out, the obstacle frees its slot through the world's obstacle collection.
 * Configure must run before Reset or Reload, since both read the world.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Obstacle : MonoBehaviour
{
  [Header("Obstacle")]
  public ObstacleType type;
  public Vector2Int thickness;
  public float duration;
  public float depth;

  [Header("Animation")]
  public Vector2 enterScaleX;
  public Vector2 enterScaleY;
  public Vector2 enterTime;

  public Vector2 exitScaleX;
  public Vector2 exitScaleY;
  public Vector2 exitTime;

  [Header("Explosion")]
  public ParticleSystem explosionParticles;
  public AudioClip explosionClip;
  public float explosionSize;
  public float explosionOffset;

  [Header("Meshes")]
  public Mesh[] meshes;
  public Material material;

  public ObstacleUpgrade[] upgrades;

  private AudioSource _source;
  private Settings _settings;

  private World _world;
  private RenderParams _params;

  private Mesh _baseMesh;
  private Mesh[] _upgradeMeshes;
  private ObstacleData _data;
  private float _upgradeScale;
  private int _activeIndex;
  private bool _exiting;

  public void Configure(World world)
  {
    _world = world;
  }

  public void Reset(ObstacleData data, float x, int active_index)
  {
    _data = data;
    _data.active = 0f;
    _exiting = false;

    // Enter and exit times are drawn once per spawn from each Vector2's x to y range and stored in
    // data, so a reload keeps them.
    _data.enterTime = Random.Range(enterTime.x, enterTime.y);
    _data.exitTime = Random.Range(exitTime.x, exitTime.y);
    // Tutorial obstacles start from a fixed 3 seconds instead of the prefab duration, though owned
    // upgrades below still add to it.
    if (_world.type == WorldType.Tutorial)
      _data.duration = 3f;
    else
      _data.duration = duration;
    _activeIndex = active_index;

    _data.position.x = x;
    _data.position.z = depth;
    // The chosen mesh variant is stored in data so Reload draws the same one.
    _data.mesh = Random.Range(0, meshes.Length);
    _baseMesh = meshes[_data.mesh];

    _upgradeScale = 1f;
    // Each owned upgrade adds to the duration, turns on its overlay mesh and multiplies the scale;
    // a scale of zero or less leaves it unchanged. For example, scales 1.5 and 2 give an
    // _upgradeScale of 3.
    for (int i = 0; i < upgrades.Length; ++i)
      if (_world.HasUpgrade(upgrades[i].type)) {
        _data.duration += upgrades[i].duration;
        _upgradeMeshes[i] = upgrades[i].mesh;
        if (upgrades[i].scale > 0f)
          _upgradeScale *= upgrades[i].scale;
      } else
        _upgradeMeshes[i] = null;

    _data.scale.x = enterScaleX.x * _upgradeScale;
    _data.scale.y = enterScaleY.x * _upgradeScale;
    _data.scale.z = 1f;

    transform.position = _data.position;
    transform.localScale = _data.scale;
  }

  public void Reload(ObstacleData data, int active_index)
  {
    _data = data;
    _activeIndex = active_index;
    _baseMesh = meshes[_data.mesh];

    // Upgrade durations are not added again here because the saved duration already includes them;
    // only meshes and scale are rebuilt.
    _upgradeScale = 1f;
    for (int i = 0; i < upgrades.Length; ++i)
      if (_world.HasUpgrade(upgrades[i].type)) {
        _upgradeMeshes[i] = upgrades[i].mesh;
        if (upgrades[i].scale > 0f)
          _upgradeScale *= upgrades[i].scale;
      } else
        _upgradeMeshes[i] = null;

    // Restores the exit flag from the remaining time so an obstacle saved mid-exit does not fire
    // its explosion a second time.
    _exiting = _data.duration <= _data.exitTime;

    transform.position = _data.position;
    transform.localScale = _data.scale;
  }

  private void Update()
  {
    if (_world == null || _world.State != WorldState.Playing)
      return;

    if (!_world.TimeStopped) {
      // Duration only drops while time flows; the enter animation below still advances when time
      // is stopped.
      _data.duration -= Time.deltaTime;
      if (_data.duration <= 0f) {
        if (_world.type == WorldType.Tutorial)
          _world.tutorial.ObstacleExpiring();
        // Releasing returns this object to its pool and frees the slot, so the data reference is
        // dropped and the method returns before anything reads it.
        _world.obstacles.ReleaseObstacle(_activeIndex);
        _data = null;
        _activeIndex = -1;
        return;
      }

      if (_data.duration <= _data.exitTime) {
        if (!_exiting) {
          _exiting = true;

          // The explosion fires once, on the frame the exit begins, only with a positive
          // explosionSize and the Thorns upgrade; critters die within explosionSize of a point
          // raised by explosionOffset.
          if (explosionSize > 0f && _world.HasUpgrade(UpgradeType.Thorns)) {
            if (_settings.Sound != SoundLevel.None)
              _source.PlayOneShot(explosionClip, 0.5f);

            var offset = _data.position;
            offset.y += explosionOffset;
            explosionParticles.Play();

            _world.critters.KillRadius(offset, explosionSize, 0);
          }
        }

        // Value falls from 1 to 0 as duration runs through exitTime, so scale moves from the .y
        // end toward the .x end; exitTime 0.5 and duration 0.25 give 0.5, the midpoint.
        float value = _data.duration / _data.exitTime;
        _data.scale.x = Mathf.Lerp(exitScaleX.x, exitScaleX.y, value) * _upgradeScale;
        _data.scale.y = Mathf.Lerp(exitScaleY.x, exitScaleY.y, value) * _upgradeScale;
        transform.localScale = _data.scale;
      }
    }

    if (_data.active <= _data.enterTime) {
      // Value is taken before active advances, so the first frame uses 0 and the last frame inside
      // this block can end just short of 1.
      float value = Mathf.Clamp(_data.active / _data.enterTime, 0f, 1f);
      _data.active += Time.deltaTime;

      _data.scale.x = Mathf.Lerp(enterScaleX.x, enterScaleX.y, value) * _upgradeScale;
      _data.scale.y = Mathf.Lerp(enterScaleY.x, enterScaleY.y, value) * _upgradeScale;
      transform.localScale = _data.scale;
    }
  }

  private void LateUpdate()
  {
    Matrix4x4 model = transform.localToWorldMatrix;
    // Drawing uses Graphics.RenderMesh instead of a renderer component; upgrade meshes reuse the
    // base mesh's matrix and material.
    Graphics.RenderMesh(_params, _baseMesh, 0, model);

    for (int i = 0; i < _upgradeMeshes.Length; ++i)
      if (_upgradeMeshes[i] != null)
        Graphics.RenderMesh(_params, _upgradeMeshes[i], 0, model);
  }

  private void Awake()
  {
    _source = GetComponent<AudioSource>();
    _settings = Settings.Instance;

    _params = new RenderParams(material);
    _params.shadowCastingMode = ShadowCastingMode.On;
    // One overlay slot per upgrade entry, filled or nulled by Reset and Reload.
    _upgradeMeshes = new Mesh[upgrades.Length];
  }
}
