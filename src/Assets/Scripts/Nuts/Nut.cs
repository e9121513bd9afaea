/*
 * Simulates one pooled nut. It sits static on the slingshot, flies under its own gravity and
 * bounce model after SetDynamic, then splits into fragments that tumble and fade before releasing
 * its slot. All state lives in a NutData owned by the slingshot's save slot, so Reset binds fresh
 * state and Reload resumes a saved flight or fragment phase. In flight, sphere casts along each
 * frame's step kill critters and consume powerups. Ground bounces count toward a limit, after
 * which the nut breaks and may spawn an obstacle or an explosion.
 */
using UnityEngine;

public class Nut : MonoBehaviour
{
    [Header("Nut")]
    public NutType type;

    public float nutRadius;
    public MeshRenderer nutMesh;
    public MeshRenderer[] nutFragments;
    public Material nutFragmentMaterial;
    public ParticleSystem nutParticles;
    public ObstacleType nutObstacle;
    public float nutExplosion;

    [Header("Physics")]
    public float baseline;
    public float gravity;

    public float loss;
    /// <summary>
    /// Scales the physics step only; the expiry clock in UpdateExpiring uses unscaled time.
    /// </summary>
    public float timeScale;
    public float expireTime;
    public float expireFadetime;

    public Vector2 expireVelocity;

    public Vector2 angularVelocity;
    public int maxBounces;

    [Header("Audio")]
    public AudioClip endClip;

    public AudioClip bounceClip;

    private World _world;
    /// <summary>
    /// Per-nut copy of the fragment material so fading one nut does not fade others; destroyed in
    /// OnDestroy.
    /// </summary>
    private Material _fragmentMaterial;
    private AudioSource _source;
    private Settings _settings;
    /// <summary>
    /// Reused 16-entry buffer, so a cast reports at most 16 hits.
    /// </summary>
    private RaycastHit[] _hitResults;

    // State
    private NutData _data;
    /// <summary>
    /// Per-flight copies of loss and maxBounces, adjusted by upgrades in Reset and Reload.
    /// </summary>
    private float _lossBounce;
    /// <summary>
    /// World Number when launched or reloaded; Update breaks the nut once the world number moves
    /// past it.
    /// </summary>
    private int _generation;
    private int _maxBounces;
    private int _activeIndex;
    private bool _canBounce;
    private int _varAlpha;

    public void Configure(World world)
    {
        _world = world;
    }

    public void Reset(NutData data, int active_index)
    {
        // NutData is a class, so this is the slot's own object and all updates below write into
        // the save data.
        _data = data;
        _data.state = NutState.Static;
        _activeIndex = active_index;

        transform.localRotation = Quaternion.identity;

        nutMesh.gameObject.SetActive(true);
        for (int i = 0; i < nutFragments.Length; ++i)
        {
            nutFragments[i].gameObject.SetActive(false);
        }

        _lossBounce = loss;
        _maxBounces = maxBounces;
        // With KnittingNeedles, nuts no longer bounce off critters or powerups; ground bounces
        // still happen.
        _canBounce = !_world.HasUpgrade(UpgradeType.KnittingNeedles);

        // RustySpring keeps 0.1 more speed per bounce and allows one extra bounce, e.g. loss 0.6
        // becomes 0.7 and 3 bounces become 4.
        if (_world.HasUpgrade(UpgradeType.RustySpring))
        {
            _lossBounce += 0.1f;
            _maxBounces += 1;
        }
    }

    public void Reload(NutData data, int active_index)
    {
        _data = data;
        _activeIndex = active_index;
        _generation = _world.Number;

        // An expiring nut shows its fragments instead of the whole mesh.
        bool expire = _data.state == NutState.Expiring;

        nutMesh.gameObject.SetActive(!expire);
        for (int i = 0; i < nutFragments.Length; ++i)
        {
            nutFragments[i].gameObject.SetActive(expire);
        }

        _lossBounce = loss;
        _maxBounces = maxBounces;
        _canBounce = !_world.HasUpgrade(UpgradeType.KnittingNeedles);

        if (_world.HasUpgrade(UpgradeType.RustySpring))
        {
            _lossBounce += 0.1f;
            _maxBounces += 1;
        }

        if (_data.state == NutState.Static)
        {
            transform.localRotation = Quaternion.identity;
        }
        else if (_data.state == NutState.Dynamic)
        {
            transform.position = _data.position[0];
            transform.localRotation = _data.rotation[0];
        }
        else if (_data.state == NutState.Expiring)
        {
            transform.localRotation = Quaternion.identity;
            for (int i = 0; i < nutFragments.Length; ++i)
            {
                nutFragments[i].gameObject.transform.position = _data.position[i];
                nutFragments[i].gameObject.transform.rotation = _data.rotation[i];
                nutFragments[i].sharedMaterial = _fragmentMaterial;
            }

            // Same fade as UpdateExpiring: full alpha until expireFadetime, then linear to zero at
            // expireTime, e.g. fade time 1, expire time 3 and duration 2 give 0.5.
            float alpha = 1.0f;
            if (_data.duration > expireFadetime)
            {
                alpha -= (_data.duration - expireFadetime) / (expireTime - expireFadetime);
            }
            _fragmentMaterial.SetFloat(_varAlpha, alpha);
        }
    }

    public void SetDynamic(Vector3 position, float vx0, float vy0)
    {
        _generation = _world.Number;

        _data.position[0].x = position.x;
        _data.position[0].y = position.y;
        _data.position[0].z = position.z;

        _data.velocity[0].x = vx0;
        _data.velocity[0].y = vy0;
        // Motion stays in the XY plane; z keeps the launch depth.
        _data.velocity[0].z = 0.0f;

        _data.rotation[0] = Quaternion.identity;

        // Random spin, used as degrees per second of scaled time about -Z.
        _data.angular[0] = Random.Range(angularVelocity.x, angularVelocity.y);

        _data.state = NutState.Dynamic;
        _data.bounces = 0;
        _data.critters = 0;
        _data.duration = 0.0f;

        transform.position = _data.position[0];
        transform.localRotation = _data.rotation[0];
    }

    // Update is called once per frame
    private void Update()
    {
        if (_world == null || _world.State != WorldState.Playing) return;

        if (_data.state == NutState.Dynamic)
        {
            // If the world number has advanced since launch, the nut shatters at once, with no
            // obstacle, explosion or sound.
            if (_generation < _world.Number)
            {
                CreateFragments();

                _data.state = NutState.Expiring;

                return;
            }

            UpdateDynamic();
        }
        else if (_data.state == NutState.Expiring)
        {
            UpdateExpiring();
        }
    }

    private void UpdateDynamic()
    {
        float dt = Time.deltaTime * timeScale;

        _data.rotation[0] *= Quaternion.AngleAxis(_data.angular[0] * dt, Vector3.back);

        transform.localRotation = _data.rotation[0];

        // Update the physics
        _data.velocity[0].y += gravity * dt;

        _data.position[0].x += _data.velocity[0].x * dt;
        _data.position[0].y += _data.velocity[0].y * dt;

        // The sphere is cast from last frame's position along the step to the new one.
        Vector3 displacement = _data.position[0] - transform.position;
        float distance = displacement.magnitude;

        bool down = _data.velocity[0].y < 0.0f;
        int hits = 0;
        // Very short steps skip the cast and avoid dividing by a near-zero distance.
        if (distance > 0.0001f)
        {
            hits = Physics.SphereCastNonAlloc(transform.position, nutRadius, displacement / distance, _hitResults, distance);
        }

        if (hits > 0)
        {
            bool process = true;
            for (int i = 0; i < hits; ++i)
            {
                Collider collider = _hitResults[i].collider;
                if (collider == null) continue;

                GameObject o = collider.gameObject;
                if (o == null) continue;

                Vector3 point;
                // A zero-distance hit means the sphere already overlapped at the start and has no
                // useful point, so the current position stands in.
                if (_hitResults[i].distance <= 0.0f)
                {
                    point = transform.position;
                }
                else
                {
                    point = _hitResults[i].point;
                }

                bool uniqueHit = false;
                if (o.TryGetComponent(out Critter critter))
                {
                    uniqueHit = true;

                    critter.Kill(point, _data.critters, true, true, true);

                    _data.critters += 1;
                    // Equality means the achievement is reported once per flight, at exactly the
                    // sixth critter.
                    if (_data.critters == 6)
                    {
                        Platform.ReportAchievement(AchievementType.HotPotato, true);
                    }

                    // Explode if we have the upgrade
                    if (nutExplosion > 0.0f && _world.HasUpgrade(UpgradeType.Burrito))
                    {
                        nutParticles.Play();
                        _world.critters.KillRadius(transform.position, nutExplosion * 0.5f, _data.critters);
                    }
                }
                else if (o.TryGetComponent(out Powerup powerup))
                {
                    uniqueHit = true;

                    powerup.Consume();
                }

                // Perform the bounce if needed.
                // NOTE: must hit unique stuff once (critter or powerup)
                if (uniqueHit && process && down && _canBounce)
                {
                    _data.angular[0] *= _lossBounce;
                    _data.velocity[0].x *= _lossBounce;
                    _data.velocity[0].y = -_data.velocity[0].y * _lossBounce;
                    _data.position[0].x = point.x;
                    _data.position[0].y = point.y;

                    process = false;
                }
            }
        }
        else
        {
            // Check for hitting the ground
            if (down && _data.position[0].y <= baseline)
            {
                _data.angular[0] *= _lossBounce;
                _data.velocity[0].x *= _lossBounce;
                _data.velocity[0].y = -_data.velocity[0].y * _lossBounce;
                _data.position[0].y = baseline;

                if (_world.type == WorldType.Tutorial)
                {
                    _world.tutorial.HitGround(_data.position[0], _data.bounces);
                }

                _data.bounces += 1;
                if (_settings.Sound != SoundLevel.None && bounceClip != null)
                {
                    // The bounce sound is skipped on the final bounce, where the end sound plays
                    // instead.
                    if (_data.bounces < _maxBounces)
                    {
                        _source.PlayOneShot(bounceClip, 0.85f);
                    }
                }
            }
        }

        transform.position = _data.position[0];

        // Check for bounce end
        if (_data.bounces >= _maxBounces)
        {
            CreateFragments();

            if (nutObstacle != ObstacleType.Invalid)
            {
                _world.obstacles.SpawnObstacle(nutObstacle, _data.position[0].x);
            }

            if (nutExplosion > 0.0f)
            {
                _world.critters.KillRadius(transform.position, nutExplosion, _data.critters);
            }

            if (nutParticles != null)
            {
                nutParticles.Play();
                nutParticles.transform.up = Vector3.up;
            }

            if (_settings.Sound != SoundLevel.None && endClip != null)
            {
                _source.PlayOneShot(endClip, 0.85f);
            }

            _data.state = NutState.Expiring;
            transform.localRotation = Quaternion.identity;

            if (_world.type == WorldType.Tutorial)
            {
                _world.tutorial.NutExpiring();
            }
        }
    }

    private void UpdateExpiring()
    {
        // Expiry time advances unscaled, while fragment physics uses the scaled step.
        _data.duration += Time.deltaTime;

        float dt = Time.deltaTime * timeScale;

        // Each fragment bounces off the ground on its own, without sphere casts or a bounce count.
        for (int f = 0; f < nutFragments.Length; ++f)
        {
            // Update the physics
            _data.velocity[f].y += gravity * dt;

            _data.position[f].x += _data.velocity[f].x * dt;
            _data.position[f].y += _data.velocity[f].y * dt;

            // Check for hitting the ground
            if (_data.position[f].y <= baseline)
            {
                _data.angular[f] *= _lossBounce;
                _data.velocity[f].x *= _lossBounce;
                _data.velocity[f].y = -_data.velocity[f].y * _lossBounce;
                _data.position[f].y = baseline;
            }

            GameObject obj = nutFragments[f].gameObject;

            _data.rotation[f] *= Quaternion.AngleAxis(_data.angular[f] * dt, Vector3.back);

            obj.transform.localRotation = _data.rotation[f];
            obj.transform.position = _data.position[f];
        }

        // After expireTime, the nut reports its critter count to the world and frees its slot
        // through the slingshot, then drops its data and index before reuse.
        if (_data.duration > expireTime)
        {
            _world.UpdateBounces(_data.critters);
            _world.slingshot.ReleaseNut(_activeIndex);

            _data = null;
            _activeIndex = -1;
        }
        else
        {
            if (_data.duration > expireFadetime)
            {
                float alpha = 1.0f - (_data.duration - expireFadetime) / (expireTime - expireFadetime);
                _fragmentMaterial.SetFloat(_varAlpha, alpha);
            }
            else
            {
                _fragmentMaterial.SetFloat(_varAlpha, 1.0f);
            }
        }
    }

    private void CreateFragments()
    {
        // Fragment 0 keeps the nut's flight state. Each later fragment copies the previous one
        // with its spin reversed and a random velocity added, so offsets accumulate: fragment 2
        // starts from fragment 1's already randomised velocity. The fragment count must not exceed
        // NutData.MaxFragments, the size of these arrays.
        nutMesh.gameObject.SetActive(false);

        for (int i = 0; i < nutFragments.Length; ++i)
        {
            nutFragments[i].gameObject.SetActive(true);
            nutFragments[i].sharedMaterial = _fragmentMaterial;

            if (i > 0)
            {
                _data.rotation[i] = _data.rotation[i - 1];
                _data.angular[i] = -_data.angular[i - 1];
                _data.velocity[i] = _data.velocity[i - 1];

                _data.velocity[i].x += Random.Range(expireVelocity.x, expireVelocity.y);
                _data.velocity[i].y += Random.Range(expireVelocity.x, expireVelocity.y);

                _data.position[i] = _data.position[i - 1];
            }
        }
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        // Copied per instance so the alpha set on it affects only this nut.
        _fragmentMaterial = new Material(nutFragmentMaterial);
        _varAlpha = Shader.PropertyToID("_Alpha");
        _hitResults = new RaycastHit[16];
    }

    private void OnDestroy()
    {
        if (_fragmentMaterial != null)
        {
            Destroy(_fragmentMaterial);
        }
    }
}
