/*
 * Drives one critter that spawns, falls by parachute or walks across the world, can be killed for
 * points, and is released when it escapes or after its death popup finishes. All per-critter state
 * lives in a CritterData object supplied by Reset (a fresh spawn) or Reload (restoring existing
 * data), so a single component can be reused across spawns. Configure must run first, because it
 * sets the world and the escape edge, and Update stays idle while the world is unset. Each frame
 * Update dispatches on the data's state to the falling, ditching, movement or dying step. Kill
 * switches the state to Dying and awards points, and ReleaseCritter hands the slot back to the
 * world's critter list and clears the data.
 */
using UnityEngine;

using TMPro;

using UnityEngine.UI;

public class Critter : MonoBehaviour
{
    [Header("Critter")]
    public CritterType type;

    [Header("Movement")]
    public float baseSpeed;

    /// <summary>
    /// Scales puddle effects in UpdateMovement: 0.5 halves the puddle slow fraction and doubles the
    /// puddle speed cap.
    /// </summary>
    public float slowResistance;

    [Header("Falling")]
    public float fallSpeed;

    public float parachuteSpeed;

    public float parachuteRotationSpeed;

    /// <summary>
    /// x is the stowed local height the parachute sinks to, and ditching ends below it; y is the
    /// deployed height used when a critter spawns falling.
    /// </summary>
    public Vector2 parachuteHeight;

    /// <summary>
    /// Minimum and maximum sway angle in degrees; a falling spawn starts at a random angle in this
    /// range.
    /// </summary>
    public Vector2 parachuteAngle;

    /// <summary>
    /// Ground height: ground spawns are snapped to it and falling critters stop at it.
    /// </summary>
    public float targetHeight;

    [Header("Scoring")]
    public Image scoreEffect;

    public TextMeshProUGUI scoreText;

    /// <summary>
    /// Font size range for the score popup, interpolated by points divided by 6 and clamped to
    /// 0..1.
    /// </summary>
    public Vector2 scoreSize;

    /// <summary>
    /// Sampled at the same 0..1 score value as the font size.
    /// </summary>
    public Gradient scoreColor;

    public float scoreSpeed;

    /// <summary>
    /// Seconds over which the popup alpha drops from 1 to 0.
    /// </summary>
    public float scoreFade;

    public int points;

    /// <summary>
    /// Added on top of points when the critter spawns Falling or Jumping.
    /// </summary>
    public int pointsFalling;

    /// <summary>
    /// Copied into _checkSandwich in Awake.
    /// </summary>
    public bool bird;

    [Header("Sounds")]
    public AudioClip[] deathSounds;
    /// <summary>
    /// Used instead of deathSounds when the sound setting is Minimal.
    /// </summary>
    public AudioClip[] deathMinimal;

    [Header("Components")]
    public MeshFilter hat;

    public MeshFilter scarf;

    public MeshFilter[] boots;

    public MeshFilter parachute;

    public GameObject goggles;

    public GameObject[] bodyParts;

    public ParticleSystem deathParticles;


    /// <summary>
    /// Fetched in Awake; the animator may be absent, so every use checks it for null.
    /// </summary>
    protected Animator _animator;

    protected AudioSource _audioSource;

    protected Rigidbody _body;
    
    /// <summary>
    /// Declared with new to hide the inherited Component.collider member.
    /// </summary>
    protected new Collider _collider;

    protected RectTransform _scoreTransform;

    protected Settings _settings;
    
    protected World _world;

    /// <summary>
    /// Holds all mutable per-critter state; ReleaseCritter sets it to null.
    /// </summary>
    protected CritterData _data;

    /// <summary>
    /// Escape x coordinate: for a collider half-width of 0.5 and a world size of 10, the critter
    /// escapes once x exceeds 10.5.
    /// </summary>
    private float _edge;

    /// <summary>
    /// Slot index handed back on release; -1 while the critter is inactive.
    /// </summary>
    private int _activeIndex;

    /// <summary>
    /// Chooses between ReleaseCritter and ReleaseBonusCritter on the world's critter list.
    /// </summary>
    private bool _pooled;

    /// <summary>
    /// Cleared after the first report so the achievement is sent at most once per component;
    /// nothing but Awake sets it again.
    /// </summary>
    private bool _checkSandwich;

    /// <summary>
    /// Reads the state from the current data, so it is meaningful only while data is assigned.
    /// </summary>
    public CritterState State
    {
        get
        {
            return _data.state;
        }
    }

    /// <summary>
    /// Uses _collider, which Awake caches, so the collider bounds must be valid when this is
    /// called.
    /// </summary>
    public void Configure(World world, bool pooled)
    {
        _world = world;
        _pooled = pooled;

        var bounds = _collider.bounds;

        _edge = bounds.extents.x + _world.size;
    }

    /// <summary>
    /// Starts a new spawn: it overwrites points, picks a state-specific animation, parachute and
    /// goggles, resets the movement fields, and randomizes the outfit.
    /// </summary>
    public virtual void Reset(CritterData data, CritterState state, Vector3 origin, int active_index, float speed_scale)
    {
        _data = data;
        _data.points = points;

        if (state == CritterState.Falling)
        {
            if (_animator != null)
            {
                _animator.Play("Base.Fall");
                _animator.speed = 0.5f;
            }

            if (parachute != null)
            {
                _data.parachutePosition = parachute.gameObject.transform.localPosition;
                // A falling critter starts with its parachute at the deployed height.
                _data.parachutePosition.y = parachuteHeight.y;

                _data.parachuteAngle = Random.Range(parachuteAngle.x, parachuteAngle.y);
                // Picks a random first sway direction; UpdateFalling reverses it at each bound.
                _data.parachuteDir = Random.value >= 0.5f;

                parachute.gameObject.SetActive(true);
                parachute.gameObject.transform.localPosition = _data.parachutePosition;

                // The mesh index is stored so Reload can show the same parachute.
                _data.parachuteMesh = Random.Range(0, _world.critters.parachutes.Length);
                parachute.sharedMesh = _world.critters.parachutes[_data.parachuteMesh];
            }

            if (goggles != null)
            {
                goggles.SetActive(true);
            }

            _data.fallSpeed = fallSpeed;

            if (_world.HasUpgrade(UpgradeType.BugSpray))
            {
                // BugSpray cuts the fall speed to 65%, so a fall speed of 10 becomes 6.5.
                _data.fallSpeed *= 0.65f;
            }

            _data.points += pointsFalling;
        }
        else if (state == CritterState.Jumping)
        {
            if (_animator != null)
            {
                _animator.Play("Base.Jump");
                _animator.speed = 1.0f;
            }

            _data.points += pointsFalling;
        }
        else if (state == CritterState.Flying)
        {
            if (_animator != null)
            {
                _animator.Play("Base.Fly");
                _animator.speed = speed_scale;
            }
        }
        else
        {
            // Ground-based states ignore the origin's height and start on the ground.
            origin.y = targetHeight;

            if (_animator != null)
            {
                // A speed scale of 0 means a stationary critter, so it idles at normal animation
                // speed.
                if (speed_scale == 0.0f)
                {
                    _animator.Play("Base.Idle");
                    _animator.speed = 1.0f;
                }
                else
                {
                    _animator.Play("Base.Walk");
                    _animator.speed = speed_scale;
                }
            }

            if (parachute != null)
            {
                _data.parachutePosition = parachute.gameObject.transform.localPosition;
                // Stored at the stowed height with the parachute hidden, which is the condition
                // UpdateDitching ends on.
                _data.parachutePosition.y = parachuteHeight.x;

                parachute.gameObject.SetActive(false);
            }

            if (goggles != null)
            {
                // Goggles show only for the Rolling ground state.
                goggles.SetActive(state == CritterState.Rolling);
            }
        }

        // Kill hides these parts on a reused instance, so they are shown again here.
        for (int i = 0; i < bodyParts.Length; ++i)
        {
            bodyParts[i].SetActive(true);
        }

        _collider.enabled = true;

        _data.state = state;
        _activeIndex = active_index;
        _data.angle = 0.0f;
        // For example, a baseSpeed of 2 and a speed_scale of 1.5 give 3 units per second.
        _data.baseSpeed = baseSpeed * speed_scale;
        _data.baseSpeedScale = speed_scale;
        _data.blocked = false;
        _data.slowed = false;
        _data.slowedDuration = 0.0f;
        _data.bounceSpeed = 0.0f;

        // Sets both the transform and the rigidbody so the new spawn does not appear at its old
        // position for a frame.
        transform.position = origin;
        _body.position = origin;

        _data.position = origin;

        // Hides any popup left over from this instance's previous death.
        scoreText.gameObject.SetActive(false);
        scoreEffect.gameObject.SetActive(false);

        UpdateOutfit(true);
    }

    /// <summary>
    /// Rebuilds the visuals from existing data without randomizing or resetting its values, and it
    /// also restores the WalkingDitching and Dying states, which Reset never sets up.
    /// </summary>
    public virtual void Reload(CritterData data, int active_index)
    {
        _data = data;

        if (_data.state == CritterState.Falling)
        {
            if (_animator != null)
            {
                _animator.Play("Base.Fall");
                _animator.speed = 0.5f;
            }

            if (parachute != null)
            {
                parachute.gameObject.SetActive(true);
                parachute.gameObject.transform.localPosition = _data.parachutePosition;
                parachute.sharedMesh = _world.critters.parachutes[_data.parachuteMesh];
            }

            if (goggles != null)
            {
                goggles.SetActive(true);
            }
        }
        else if (_data.state == CritterState.Jumping)
        {
            if (_animator != null)
            {
                _animator.Play("Base.Jump");
                _animator.speed = 1.0f;
            }
        }
        else if (_data.state == CritterState.Flying)
        {
            if (_animator != null)
            {
                _animator.Play("Base.Fly");
                _animator.speed = _data.baseSpeedScale;
            }
        }
        else if (_data.state == CritterState.WalkingDitching)
        {
            // A ditching critter keeps its parachute and goggles visible until UpdateDitching
            // stows them.
            if (_animator != null)
            {
                if (_data.baseSpeedScale == 0.0f)
                {
                    _animator.Play("Base.Idle");
                }
                else
                {
                    _animator.Play("Base.Walk");
                }
            }

            if (parachute != null)
            {
                parachute.gameObject.SetActive(true);
                parachute.gameObject.transform.localPosition = _data.parachutePosition;
                parachute.sharedMesh = _world.critters.parachutes[_data.parachuteMesh];
            }

            if (goggles != null)
            {
                goggles.SetActive(true);
            }
        }
        else
        {
            if (_animator != null)
            {
                if (_data.baseSpeedScale == 0.0f)
                {
                    _animator.Play("Base.Idle");
                    _animator.speed = 1.0f;
                }
                else
                {
                    _animator.Play("Base.Walk");
                    _animator.speed = _data.baseSpeedScale;
                }
            }

            if (parachute != null)
            {
                parachute.gameObject.SetActive(false);
            }

            if (goggles != null)
            {
                goggles.SetActive(_data.state == CritterState.Rolling);
            }
        }

        // A dying critter keeps its body hidden and its collider off, so it cannot be hit again.
        var dying = _data.state == CritterState.Dying;

        for (int i = 0; i < bodyParts.Length; ++i)
        {
            bodyParts[i].SetActive(!dying);
        }

        if (dying)
        {
            // Rebuilds the popup from the saved points and position; the colour is reapplied each
            // frame by UpdateDying from the saved scoreColor.
            float score = Mathf.Clamp(_data.points / 6.0f, 0.0f, 1.0f);

            scoreText.gameObject.SetActive(true);
            scoreText.SetText("+{0}", _data.points);
            scoreText.fontSize = Mathf.Lerp(scoreSize.x, scoreSize.y, score);

            _scoreTransform.anchoredPosition = _data.scorePosition;
        }
        else
        {
            scoreText.gameObject.SetActive(false);
        }

        _collider.enabled = !dying;
        _activeIndex = active_index;

        transform.position = _data.position;
        _body.position = _data.position;

        scoreEffect.gameObject.SetActive(false);

        UpdateOutfit(false);
    }

    /// <summary>
    /// Passes each stored outfit index by reference, so whatever index the theme leaves there stays
    /// in the data and Reload can reproduce it with randomize false.
    /// </summary>
    public void UpdateOutfit(bool randomize)
    {
        var theme = _world.CurrentTheme;

        if (hat != null)
        {
            hat.sharedMesh = theme.CritterHatMesh(ref _data.outfitHat, randomize);
        }

        if (scarf != null)
        {
            scarf.sharedMesh = theme.CritterScarfMesh(ref _data.outfitScarf, randomize);
        }

        if (boots.Length != 0)
        {
            // All boots share one mesh, so both feet always match.
            var mesh = theme.CritterBootMesh(ref _data.outfitBoot, randomize);

            for (int i = 0; i < boots.Length; ++i)
            {
                boots[i].sharedMesh = mesh;
            }
        }
    }

    /// <summary>
    /// The effect sprite is shown until the next Reset or Reload hides it.
    /// </summary>
    public void SetKillEffect(Sprite effect)
    {
        scoreEffect.sprite = effect;
        scoreEffect.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns false if the critter is already dying, so a second hit cannot score or count twice.
    /// </summary>
    public bool Kill(Vector3 origin, int bonus, bool play_sound = false, bool update_score = true, bool set_position = false)
    {
        if (_data.state == CritterState.Dying)
        {
            return false;
        }

        // Must run before the state changes, because it reports whether the critter was falling
        // when it was hit.
        _world.UpdateHits(_data.state == CritterState.Falling);
        _data.state = CritterState.Dying;
        _data.scoreDuration = 0.0f;

        if (_world.type == WorldType.Tutorial)
        {
            _world.tutorial.HitCritter();
        }

        _collider.enabled = false;

        for (int i = 0; i < bodyParts.Length; ++i)
        {
            bodyParts[i].SetActive(false);
        }

        if (deathParticles != null)
        {
            // Skips particles on mobile when render quality is Low.
            if (!Platform.IsMobilePlatform() || _settings.RenderQuality != QualityLevel.Low)
            {
                // Without set_position, the particles play wherever their transform already is.
                if (set_position)
                {
                    deathParticles.transform.position = origin;
                }
                deathParticles.Play();
            }
        }

        if (play_sound)
        {
            // Sound levels other than Minimal and Full play nothing.
            switch (_settings.Sound)
            {
                case SoundLevel.Minimal:
                    {
                        var sound = deathMinimal[Random.Range(0, deathMinimal.Length)];
                        _audioSource.PlayOneShot(sound, 0.35f);
                    }
                    break;

                case SoundLevel.Full:
                    {
                        var sound = deathSounds[Random.Range(0, deathSounds.Length)];
                        _audioSource.PlayOneShot(sound, 0.5f);
                    }
                    break;
            }
        }

        if (update_score)
        {
            // For example, 2 base points plus a bonus of 1 give 3; with BananaPeel and the critter
            // slowed in a puddle, this becomes 6.
            _data.points += bonus;

            if (_data.slowed && _world.HasUpgrade(UpgradeType.BananaPeel))
            {
                _data.points *= 2;
            }

            // The popup starts at the anchor origin and UpdateDying raises it.
            _scoreTransform.anchoredPosition = _data.scorePosition = Vector2.zero;

            float score = Mathf.Clamp(_data.points / 6.0f, 0.0f, 1.0f);

            scoreText.gameObject.SetActive(true);
            scoreText.SetText("+{0}", _data.points);
            scoreText.fontSize = Mathf.Lerp(scoreSize.x, scoreSize.y, score);

            // The colour is stored in the data so UpdateDying can fade only its alpha.
            var color = scoreColor.Evaluate(score);
            scoreText.color = scoreEffect.color = _data.scoreColor = color;

            _world.UpdateScore(_data.points);
        }

        // Applies even when update_score is false.
        if (_world.TimeStopped && _world.HasUpgrade(UpgradeType.LooseChange))
        {
            _world.UpdateMoney(1, 0.25f);
        }

        return true;
    }

    /// <summary>
    /// Runs even while time is stopped, because Update checks Dying first.
    /// </summary>
    protected virtual void UpdateDying()
    {
        _data.scoreDuration += Time.deltaTime;
        _data.scorePosition.y += Time.deltaTime * scoreSpeed;

        _scoreTransform.anchoredPosition = _data.scorePosition;

        // For example, with scoreFade 1 and a duration of 0.25, alpha is 0.75; past the fade time
        // it stays at 0.
        float alpha = (scoreFade - _data.scoreDuration) / scoreFade;

        if (alpha < 0.0f)
        {
            alpha = 0.0f;
        }
        _data.scoreColor.a = alpha;
        scoreEffect.color = scoreText.color = _data.scoreColor;

        // Releases with death true, so no life is lost.
        if (_data.scoreDuration > _world.critters.dyingTimeout)
        {
            ReleaseCritter(true);
            return;
        }

        if (parachute != null)
        {
            // Lowers the parachute at 1.5 times parachuteSpeed until its height plus the critter's
            // height reaches the stowed height.
            if (_data.parachutePosition.y + _data.position.y > parachuteHeight.x)
            {
                _data.parachutePosition.y -= parachuteSpeed * Time.deltaTime * 1.5f;
                parachute.gameObject.transform.localPosition = _data.parachutePosition;
            }
        }
    }

    /// <summary>
    /// Always returns false, so Update still writes the position. Reaching the ground switches the
    /// state to WalkingDitching, which UpdateDitching handles from the next frame.
    /// </summary>
    protected virtual bool UpdateFalling()
    {
        _data.position.y -= _data.fallSpeed * Time.deltaTime;

        if (_data.position.y <= targetHeight)
        {
            _data.position.y = targetHeight;

            _data.state = CritterState.WalkingDitching;

            if (_animator != null)
            {
                if (_data.baseSpeedScale == 0.0f)
                {
                    _animator.Play("Base.Idle");
                }
                else
                {
                    _animator.Play("Base.Walk");
                }
            }
        }

        // Sway ping-pongs: with range -10..10 and speed 20, swinging up from 5 for 0.5 seconds
        // overshoots to 15, which is clamped to 10 and reversed.
        if (_data.parachuteDir)
        {
            _data.parachuteAngle += parachuteRotationSpeed * Time.deltaTime;

            if (_data.parachuteAngle > parachuteAngle.y)
            {
                _data.parachuteAngle = parachuteAngle.y;
                _data.parachuteDir = false;
            }
        }
        else
        {
            _data.parachuteAngle -= parachuteRotationSpeed * Time.deltaTime;

            if (_data.parachuteAngle < parachuteAngle.x)
            {
                _data.parachuteAngle = parachuteAngle.x;
                _data.parachuteDir = true;
            }
        }

        if (_animator != null)
        {
            _animator.speed = 0.5f;
        }

        parachute.transform.localRotation = Quaternion.Euler(0, 0, _data.parachuteAngle);
        return false;
    }

    /// <summary>
    /// The base version does nothing; an override that returns true makes Update skip the position
    /// write and the escape check.
    /// </summary>
    protected virtual bool UpdateJumping()
    {
        return false;
    }

    /// <summary>
    /// Called from Update before the time-stop check, so the parachute keeps sinking while time is
    /// stopped; once it is below the stowed height, the state becomes Walking.
    /// </summary>
    protected virtual void UpdateDitching()
    {
        if (_data.parachutePosition.y < parachuteHeight.x)
        {
            _data.state = CritterState.Walking;
            parachute.gameObject.SetActive(false);
            return;
        }

        _data.parachutePosition.y -= parachuteSpeed * Time.deltaTime;
        parachute.gameObject.transform.localPosition = _data.parachutePosition;

    }

    /// <summary>
    /// Returns true when the critter was killed or blocked, so Update leaves the body where it is.
    /// </summary>
    protected virtual bool UpdateMovement()
    {
        var speed = _data.baseSpeed;
        var speed_scale = _data.baseSpeedScale;

        if (_world.obstacles.CheckObstacle(ObstacleType.Puddle, _data.position.x))
        {
            // For example, puddleSlow 0.5 with a resistance of 0.2 gives a slow of 0.4, turning a
            // speed of 3 into 1.8; the cap is puddleMaxSpeed divided by 0.8.
            var scale = _world.obstacles.puddleSlow * (1.0f - slowResistance);
            var max = _world.obstacles.puddleMaxSpeed / (1.0f - slowResistance);

            speed -= speed * scale;
            speed_scale -= speed_scale * scale;

            if (speed > max)
            {
                speed = max;
            }

            // Accumulated time is checked on release for the Sluggish achievement.
            _data.slowedDuration += Time.deltaTime;
            _data.slowed = true;
        }
        else
        {
            _data.slowed = false;
        }

        if (_animator != null)
        {
            // A scale of 0 or below plays at normal speed rather than freezing the animation.
            if (speed_scale <= 0.0f)
            {
                _animator.speed = 1.0f;
            }
            else
            {
                _animator.speed = speed_scale;
            }
        }

        var x = _data.position.x;

        // While knocked back, the critter moves backwards, and its bounce speed decays linearly
        // until forward walking resumes.
        if (_data.bounceSpeed > 0.0f)
        {
            x -= _data.bounceSpeed * Time.deltaTime;
            _data.bounceSpeed -= _world.obstacles.knockbackDecay * Time.deltaTime;
        }
        else
        {
            x += speed * Time.deltaTime;
        }

        if (_checkSandwich)
        {
            if (_world.obstacles.CheckSandwich(_data.position.x))
            {
                Platform.ReportAchievement(AchievementType.ChickenSandwich, true);
                _checkSandwich = false;
            }
        }

        // Tests the proposed x, so a critter stops before it enters a wall.
        if (_world.obstacles.CheckObstacle(ObstacleType.Wall, x))
        {
            // ElectricFence kills the critter instead of blocking it, with no bonus points.
            if (_world.HasUpgrade(UpgradeType.ElectricFence))
            {
                if (_settings.Sound == SoundLevel.Full)
                {
                    var upgrade = _world.upgrades[(int)UpgradeType.ElectricFence];

                    if (upgrade.clip != null)
                    {
                        _audioSource.PlayOneShot(upgrade.clip, 0.25f);
                    }
                }
                Kill(Vector3.zero, 0, true, true, false);
                return true;
            }

            // While bouncing back, the wall does not block, so the critter keeps moving away from
            // it.
            if (_data.bounceSpeed <= 0.0f)
            {
                if (_world.HasUpgrade(UpgradeType.SillyPutty))
                {
                    _data.bounceSpeed = _world.obstacles.knockbackSpeed;
                    if (_settings.Sound == SoundLevel.Full)
                    {
                        var upgrade = _world.upgrades[(int)UpgradeType.SillyPutty];

                        if (upgrade.clip != null)
                        {
                            _audioSource.PlayOneShot(upgrade.clip, 0.25f);
                        }
                    }
                }
                // DartBoard awards its point once per blocking episode; blocked is cleared only
                // after the critter moves freely again.
                if (!_data.blocked)
                {
                    if (_world.HasUpgrade(UpgradeType.DartBoard))
                    {
                        _world.UpdateScore(1);
                    }
                    _data.blocked = true;
                    if (_animator != null)
                    {
                        _animator.Play("Base.Idle");
                    }
                }

                return true;
            }
        }

        if (_data.blocked)
        {
            _data.blocked = false;
            if (_animator != null)
            {
                _animator.Play("Base.Walk");
            }
        }

        _data.position.x = x;

        if (_data.state == CritterState.Rolling)
        {
            // 57.29578 converts radians to degrees; the angle decreases as the critter moves
            // right, so it rolls clockwise around z.
            _data.angle -= 57.29578f * speed * 0.5f * Time.deltaTime;
        }

        return false;
    }

    /// <summary>
    /// Death false means the critter walked past the edge, which costs a life; it is then returned
    /// to its pool or bonus list and its data is cleared so the slot can be reused.
    /// </summary>
    private void ReleaseCritter(bool death)
    {
        if (!death)
        {
            _world.UpdateLives(-1, false);
        }

        if (_world.type == WorldType.Tutorial)
        {
            if (death)
            {
                _world.tutorial.TimeoutCritter();
            }
            else
            {
                _world.tutorial.EscapeCritter();
            }
        }

        if (_pooled)
        {
            _world.critters.ReleaseCritter(_activeIndex);
        }
        else
        {
            _world.critters.ReleaseBonusCritter(_activeIndex);
        }

        // Reports the Sluggish achievement once 15 or more seconds in total were spent in puddles.
        if (_data.slowedDuration >= 15.0f)
        {
            Platform.ReportAchievement(AchievementType.Sluggish, true);
        }

        _data = null;
        _activeIndex = -1;
    }

    private void Update()
    {
        // Freezes animations while the world is missing or not in the Playing state.
        if (_world == null || _world.State != WorldState.Playing)
        {
            if (_animator != null)
            {
                _animator.speed = 0.0f;
            }
            return;
        }

        if (_data.state == CritterState.Dying)
        {
            UpdateDying();
            return;
        }
        else if (_data.state == CritterState.WalkingDitching)
        {
            UpdateDitching();
        }

        // A time stop freezes movement, but dying and ditching above still progress.
        if (_world.TimeStopped)
        {
            if (_animator != null)
            {
                _animator.speed = 0.0f;
            }
            return;
        }

        if (_data.state == CritterState.Falling)
        {
            if (UpdateFalling())
            {
                return;
            }
        }
        else if (_data.state == CritterState.Jumping)
        {
            if (UpdateJumping())
            {
                return;
            }
        }
        else
        {
            if (UpdateMovement())
            {
                return;
            }
        }

        // Only the rigidbody is moved here; physics carries the transform along.
        _body.position = _data.position;

        if (_data.state == CritterState.Rolling)
        {
            for (int i = 0; i < bodyParts.Length; ++i)
            {
                bodyParts[i].transform.rotation = Quaternion.Euler(0, 0, _data.angle);
            }
        }

        // The escape check runs after the move, against the edge computed in Configure.
        if (_data.position.x > _edge)
        {
            ReleaseCritter(false);
        }
    }

    /// <summary>
    /// Caches components and leaves _world null, so Update does nothing until Configure runs;
    /// scoreText must already be assigned.
    /// </summary>
    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent <AudioSource>();
        _body = GetComponent<Rigidbody>();
        _collider = GetComponent<Collider>();
        _scoreTransform = scoreText.GetComponent<RectTransform>();

        _settings = Settings.Instance;
        _world = null;
        _activeIndex = -1;
        _pooled = false;

        _checkSandwich = bird;
    }
}
