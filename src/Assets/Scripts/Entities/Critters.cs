/*
 * Spawns, tracks and removes critters for one `World`. `Awake` allocates the slot arrays.
 * `Configure` then either builds one `ObjectPool` per critter type plus one preinstantiated bonus
 * critter per bonus type, or, when rebuilding in place, refreshes existing outfits. Slot `i` of
 * `_activeCritters` mirrors `_data.instances[i]`, so the persistent `CrittersData` records each
 * slot's type and critter state, and `Reload` rebuilds the live objects from it. `Update` counts
 * down spawn timers, ramps spawn rates, speed and fall odds, and picks types with
 * `QuasiRandomInt`. The `Kill*` methods serve powerups and report kills back to the caller.
 */
using System;
using UnityEngine;
using UnityEngine.Pool;

public class Critters : MonoBehaviour
{
     // --- Prefabs ---
     [Header("Prefabs")]
     public Critter[] critterPrefabs;
     public Critter[] bonusPrefabs;
     public Mesh[] parachutes;
     public int poolSize;
     public float depth;

     // --- Spawning ---
     [Header("Spawning")]
     public Vector2 fallHeight;
     public Vector2 fallPosition;
     public Vector2 fallPositionGain;
     public Vector2 fallPositionMax;
     public Vector2 spawnRateBase;
     public Vector2 spawnRateGain;
     public Vector2 spawnRateLimit;
     public Vector2 fallProbability;
     public float fallProbabilityGain;

     // --- Bonus Critters ---
     [Header("Bonus Critters")]
     public Vector2Int bonusScoreRange;
     public Vector2 bonusRateBase;
     public Vector2 bonusRateGain;
     public Vector2 bonusRateLimit;
     public Vector2 bonusFlierHeight;
     public Vector2 bonusJumperHeight;

     // --- Mechanics ---
     [Header("Mechanics")]
     public float dyingTimeout;
     public Vector2 speedScaleBase;
     public Vector2 speedScaleGain;

     // --- Internal ---
     private World _world;
     
     // --- Pools ---
     private ObjectPool<Critter>[] _critterPools;
     private QuasiRandomInt _critterGenerator;
     private QuasiRandomInt _bonusGenerator;

    // --- Active ---
     private Collider[] _radiusResults;
     private Critter[] _bonusCritters;
     private Critter[] _activeCritters;
     private int _activeCount;
     private CrittersData _data;

    public void Configure(World world, bool rebuild_inplace)
    {
        _world = world;
        
        // Regular worlds write straight into the saved data. Other world types keep a private
        // `CrittersData`, created on the first call and reused on later ones.
        if (_world.type == WorldType.Regular)
            _data = SaveData.Instance.critters;
        else if (_data == null)
            _data = new CrittersData();

        // The in-place path relies on the pools and the bonus array built by an earlier call
        // without `rebuild_inplace`.
        if (rebuild_inplace)
        {
            for (var i = 0; i < CrittersData.MaxCritters; ++i)
            {
                if (_activeCritters[i] != null)
                    _activeCritters[i].UpdateOutfit(true);
            }

            if (_data.bonus.type == CritterType.Invalid)
                return;
        
            _bonusCritters[(int)_data.bonus.type].UpdateOutfit(true);
        }
        else
        {
            // Pools are indexed by `CritterType` value, not by prefab order. A type with no prefab
            // has a null entry, and two prefabs of the same type leave only the later pool.
            _critterPools = new ObjectPool<Critter>[(int)CritterType.Count];
            for (var i = 0; i < critterPrefabs.Length; ++i)
            {
                _critterPools[(int)critterPrefabs[i].type] =
                    CreatePool(critterPrefabs[i].gameObject);
            }
            // Bonus critters are not pooled: there is one instance per bonus type, kept inactive
            // until `SpawnBonus` or `Reload` turns it on.
            _bonusCritters = new Critter[(int)CritterType.Count];
            for (var i = 0; i < bonusPrefabs.Length; ++i)
            {
                var instance = Instantiate(bonusPrefabs[i].gameObject);
                instance.transform.parent = transform;
                instance.SetActive(false);
                
                var critter = instance.GetComponent<Critter>();
                critter.Configure(_world, false);
                
                _bonusCritters[(int)bonusPrefabs[i].type] = critter;
            }

            // Each generator returns an index into its prefab array. `Update` and `SpawnBonus` map
            // that index to a `CritterType`.
            _critterGenerator = new QuasiRandomInt(critterPrefabs.Length, 0.2f);
            _critterGenerator.SetUniform();

            _bonusGenerator = new QuasiRandomInt(bonusPrefabs.Length, 0.3f);
            _bonusGenerator.SetUniform();
        }
    }

    public void Reset()
    {
        _critterGenerator.Reset();
        _bonusGenerator.Reset();
        
        _data.spawnRate = spawnRateBase;
        _data.speedScale = speedScaleBase;
        // The first regular spawn comes after a quarter of the minimum interval (for example,
        // `spawnRateBase.x` of 2 gives 0.5 s). The first bonus comes after three quarters (2 gives
        // 1.5 s).
        _data.spawnRemaining = spawnRateBase.x * 0.25f;
        
        _data.bonusRate = bonusRateBase;
        _data.bonusRemaining = bonusRateBase.x * 0.75f;

        _data.fallProbability = fallProbability.x;
        _data.fallPosition = fallPosition;
        
        // Empty slots are also marked Invalid, which clears entries left over in saved data.
        // Occupied slots go back to their pool through `ReleaseCritter`.
        for (var i = 0; i < CrittersData.MaxCritters; ++i)
        {
            if (_activeCritters[i] == null)
            {
                _data.instances[i].type = CritterType.Invalid;
                continue;
            }

            ReleaseCritter(i);
        }

        // Every configured bonus critter is deactivated, not only the active one.
        for (var i = 0; i < _bonusCritters.Length; ++i)
        {
            if (_bonusCritters[i] == null)
                continue;
            
            ReleaseBonusCritter(i);
        }
        
        // The count is forced to zero even though `ReleaseCritter` already decremented it per
        // slot.
        _activeCount = 0;
    }

    public void Reload()
    {
        _critterGenerator.Reset();
        _bonusGenerator.Reset();
        _activeCount = 0;
        
        for (var i = 0; i < CrittersData.MaxCritters; ++i)
        {
            // Negative type values count as empty slots. Each restored critter keeps its saved
            // slot index, which also fixes its depth layer.
            if (_data.instances[i].type < 0)
                continue;
            var critter = _critterPools[(int)_data.instances[i].type].Get();
            critter.Reload(_data.instances[i].data, i);
            _activeCritters[i] = critter;
            _activeCount++;
        }

        if (_data.bonus.type >= 0)
        {
            // The bonus critter is switched on before its state is reloaded. Its type doubles as
            // its index, as in `SpawnBonus`.
            _bonusCritters[(int)_data.bonus.type].gameObject.SetActive(true);
            _bonusCritters[(int)_data.bonus.type].Reload(_data.bonus.data,
                                                         (int)_data.bonus.type);
        }
    }

    public void ReleaseCritter(int active_index)
    {
        // The slot must be occupied. Its save entry is set to Invalid so later saves drop it.
        var critter = _activeCritters[active_index];
        _critterPools[(int)critter.type].Release(critter);
        _activeCritters[active_index] = null;
        _activeCount--;
        _data.instances[active_index].type = CritterType.Invalid;
    }

    public void ReleaseBonusCritter(int bonus_index)
    {
        // The bonus type is cleared whichever index is passed, which is why the loop in `Reset`
        // can call this once for every bonus type.
        _data.bonus.type = CritterType.Invalid;
        _bonusCritters[bonus_index].gameObject.SetActive(false);
    }

    public int CountActive(bool ignore_dead)
    {
        var n = 0;
        
        // Without `ignore_dead`, `_activeCount` is used directly, so dying critters are counted.
        if (ignore_dead)
        {
            for (var i = 0; i < CrittersData.MaxCritters; ++i)
            {
                if (_activeCritters[i] == null)
                    continue;
                
                if (_activeCritters[i].State != CritterState.Dying)
                    n++;
            }
        }
        else
        {
            n = _activeCount;
        }

        // The bonus critter adds one when present, unless dying critters are being ignored and it
        // is dying.
        if (_data.bonus.type != CritterType.Invalid &&
            (!ignore_dead || _bonusCritters[(int)_data.bonus.type].State != CritterState.Dying))
        {
            n++;
        }

        return n;
    }

    // --- Powerups ---
    public bool KillRandom(Sprite effect, int bonus)
    {
        var n = CountActive(true);
        if (n == 0)
            return false;

        // The random index counts across occupied slots in order, with the bonus critter treated
        // as the last position.
        var killIndex = UnityEngine.Random.Range(0, n);
        var straw = _world.HasUpgrade(UpgradeType.PaperStraw);

        for (var i = 0; i < CrittersData.MaxCritters; ++i)
        {
            if (_activeCritters[i] == null)
                continue;
            
            // Example: occupied slots 0, 4 and 7 with index 1. Slot 0 uses up the index and slot 4
            // is killed. If a kill fails, the index is already 0, so the next occupied slot is
            // tried.
            if (killIndex > 0)
            {
                killIndex--;
                continue;
            }

            if (_activeCritters[i].Kill(Vector3.zero, bonus, true))
            {
                _activeCritters[i].SetKillEffect(effect);
                
                if (straw)
                    _world.obstacles.SpawnObstacle(ObstacleType.Puddle,
                                                   _activeCritters[i].transform.position.x);
                return true;
            }
        }

        // Reaching this point with the index at 0 means the pick fell on the bonus critter, or
        // every regular kill attempt failed.
        if (killIndex > 0 || _data.bonus.type == CritterType.Invalid)
            return false;
        
        var critter = _bonusCritters[(int)_data.bonus.type];
        if (!critter.Kill(Vector3.zero, bonus, true))
            return false;
            
        critter.SetKillEffect(effect);
        if (straw)
            _world.obstacles.SpawnObstacle(ObstacleType.Puddle,
                                           critter.transform.position.x);
        return true;
    }
    
    public int KillAll(int bonus)
    {
        var killed = 0;
        // With PaperStraw, each successful kill leaves a puddle at the victim's x.
        var straw = _world.HasUpgrade(UpgradeType.PaperStraw);
        
        for (var i = 0; i < CrittersData.MaxCritters; ++i)
        {
            if (_activeCritters[i] == null)
                continue;
            
            if (_activeCritters[i].Kill(Vector3.zero, bonus))
            {
                killed++;
                if (straw)
                    _world.obstacles.SpawnObstacle(ObstacleType.Puddle,
                                                   _activeCritters[i].transform.position.x);
            }
        }

        if (_data.bonus.type != CritterType.Invalid)
        {
            var critter = _bonusCritters[(int)_data.bonus.type];
            if (critter.Kill(Vector3.zero, bonus))
            {
                killed++;
                if (straw)
                    _world.obstacles.SpawnObstacle(ObstacleType.Puddle,
                                                   critter.transform.position.x);
            }
        }

        return killed;
    }

    public int KillRadius(Vector3 position, float radius, int bonus)
    {
        // NutCracker widens the blast by half (for example, radius 2 becomes 3).
        if (_world.HasUpgrade(UpgradeType.NutCracker))
        {
            radius *= 1.5f;
        }
        
        // Only as many colliders as `_radiusResults` holds are reported; further hits are dropped.
        var n = Physics.OverlapSphereNonAlloc(position,
                                              radius,
                                              _radiusResults);

        // Firecracker raises the bonus by one for every critter inside the sphere, dying ones
        // included, before any kill. For example, 3 critters with a bonus of 1 pass 4 to each
        // kill.
        if (_world.HasUpgrade(UpgradeType.Firecracker))
        {
            for (var i = 0; i < n; ++i)
            {
                var go = _radiusResults[i].gameObject;
                var critter = go.GetComponent<Critter>();
                if (critter)
                    bonus++;
            }
        }

        var killed = 0;
        for (var i = 0; i < n; ++i)
        {
            var go = _radiusResults[i].gameObject;
            var critter = go.GetComponent<Critter>();
            var powerup = go.GetComponent<Powerup>();
            
            if (!critter && !powerup)
                continue;
            
            // Powerups inside the radius are consumed instead of killed and are not counted in
            // `killed`.
            if (critter)
            {
                if (critter.Kill(Vector3.zero, bonus))
                    killed++;
            }
            else if (powerup)
            {
                powerup.Consume();
            }
        }

        // Only successful critter kills count toward the five needed for the achievement.
        if (killed >= 5)
            Platform.ReportAchievement(AchievementType.BigBoom, true);

        return killed;
    }

    public Critter SpawnCritter(CritterType type,
                                Vector3 origin,
                                float speed,
                                CritterState state)
    {
        var pool = _critterPools[(int)type];
        
        // Spawning fails and returns null if this type's pool already has `poolSize` critters out,
        // or if every slot is taken.
        if (pool.CountActive >= poolSize)
            return null;

        if (_activeCount >= CrittersData.MaxCritters)
            return null;
        
        // The count is raised before the slot search. Because it was below `MaxCritters`, at least
        // one slot should be free.
        _activeCount++;
        // find first available index
        var index = 0;
        for (var i = 0; i < CrittersData.MaxCritters; ++i)
        {
            if (_activeCritters[i] == null)
            {
                index = i;
                break;
            }
        }
        // Each slot gets its own depth layer (`index * depth`). The bonus critter sits at
        // `MaxCritters * depth`, behind all of them.
        origin.z = index * depth;

        var critter = pool.Get();
        // The critter is reset into the slot's persistent data, so its state is saved with
        // `CrittersData`.
        critter.Reset(_data.instances[index].data, state, origin, index, speed);
        _activeCritters[index] = critter;
        _data.instances[index].type = type;
        return critter;
    }

    private ObjectPool<Critter> CreatePool(GameObject prefab)
    {
        void OnGet(Critter critter)
        {
            critter.gameObject.SetActive(true);
        }

        void OnRelease(Critter critter)
        {
            critter.gameObject.SetActive(false);
        }

        void OnDestroy(Critter critter)
        {
            Destroy(critter.gameObject);
        }

        Critter OnCreate()
        {
            var go = Instantiate(prefab);
            go.transform.parent = transform;
            var component = go.GetComponent<Critter>();
            component.Configure(_world, true);
            return component;
        }

        // The pool checks for double release, starts with capacity `poolSize`, and keeps at most
        // 100 idle critters.
        var pool = new ObjectPool<Critter>(OnCreate, OnGet, OnRelease, OnDestroy, true, poolSize, 100);

        // Filled through the pool, so that it counts them (CountActive)
        var created = new Critter[poolSize];
        for (var i = 0; i < poolSize; i++)
        {
            created[i] = pool.Get();
        }
        foreach (var critter in created)
        {
            pool.Release(critter);
        }
        
        return pool;
    }

    private void SpawnBonus()
    {
        // No bonus critters appear below the lower score bound, and only one can exist at a time.
        if (_world.Score < bonusScoreRange.x)
            return;

        if (_data.bonus.type >= 0)
            return;

        _data.bonusRemaining -= Time.deltaTime;
        if (!(_data.bonusRemaining <= 0f))
            return;
        
        // The next delay is drawn from the current range before the range is ramped.
        _data.bonusRemaining = UnityEngine.Random.Range(_data.bonusRate.x, _data.bonusRate.y);
        var skip = false;
        
        // Between the two score bounds, the chance to spawn grows with score. The integer
        // `Random.Range` excludes its maximum, so with bounds 100..300 and a score of 200 about
        // half the rolls spawn. At or above the upper bound every roll spawns.
        if (_world.Score < bonusScoreRange.y)
        {
            skip = _world.Score < UnityEngine.Random.Range(bonusScoreRange.x,
                                                        bonusScoreRange.y);
        }

        // Skipped rolls ramp the rate by only half the gain.
        if (skip)
            _data.bonusRate += bonusRateGain * 0.5f;
        else
            _data.bonusRate += bonusRateGain;
        
        // The limits act as floors. For example, a range of (10, 20) with gain (-1, -2) and limit
        // (5, 8) shrinks on each roll until it holds at (5, 8).
        if (_data.bonusRate.x < bonusRateLimit.x)
            _data.bonusRate.x = bonusRateLimit.x;
        
        if (_data.bonusRate.y < bonusRateLimit.y)
            _data.bonusRate.y = bonusRateLimit.y;
        
        if (skip)
            return;
        
        var speed = UnityEngine.Random.Range(_data.speedScale.x, _data.speedScale.y);
        var origin = Vector3.zero;
        // Bonus critters enter from the left edge at height 0, unless their type sets a height
        // below.
        origin.x = -_world.size;
        origin.z = CrittersData.MaxCritters * depth;

        var index = _bonusGenerator.Generate();
        var type = bonusPrefabs[index].type;
        _bonusCritters[(int)type].gameObject.SetActive(true);
        _data.bonus.type = type;

        var state = CritterState.Walking;
        if (type == CritterType.Grasshopper)
        {
            origin.y = UnityEngine.Random.Range(bonusJumperHeight.x,
                                             bonusJumperHeight.y);
            state = CritterState.Jumping;
        }
        else if (type == CritterType.Hawk)
        {
            origin.y = UnityEngine.Random.Range(bonusFlierHeight.x,
                                             bonusFlierHeight.y);
            state = CritterState.Flying;
        }
        else if (type == CritterType.Mangolin)
        {
            state = CritterState.Rolling;
        }

        // The bonus critter is reset with its type as its index.
        _bonusCritters[(int)type].Reset(_data.bonus.data, state, origin,
                                     (int)type, speed);
    }

    private void Update()
    {
        // Spawning pauses outside the Playing state, in the tutorial, and while time is stopped.
        if (_world == null || _world.State != WorldState.Playing)
            return;
        
        if (_world.type == WorldType.Tutorial)
            return;
        
        if (_world.TimeStopped)
            return;

        SpawnBonus();

        _data.spawnRemaining -= Time.deltaTime;
        // When every slot is full, the timer is not refilled, so a spawn is attempted on the first
        // frame a slot frees up.
        if (_data.spawnRemaining > 0f || _activeCount >= CrittersData.MaxCritters)
            return;

        // Fall odds start at `fallProbability.x` and rise with each spawn attempt, up to
        // `fallProbability.y`. The fall x range also shifts each time, capped per component.
        _data.fallProbability += fallProbabilityGain;
        if (_data.fallProbability > fallProbability.y)
            _data.fallProbability = fallProbability.y;

        _data.fallPosition += fallPositionGain;
        if (_data.fallPosition.x >= fallPositionMax.x)
            _data.fallPosition.x = fallPositionMax.x;
        if (_data.fallPosition.y >= fallPositionMax.y)
            _data.fallPosition.y = fallPositionMax.y;
        
        // As with bonuses, the delay is drawn before the spawn rate is ramped.
        _data.spawnRemaining = UnityEngine.Random.Range(_data.spawnRate.x,
                                                     _data.spawnRate.y);
        
        // Example: rate (0.6, 0.62), gain (-0.1, -0.2), limit (0.5, 0.6). After the gain it is
        // (0.5, 0.42). Then y is raised to 0.55 to stay above x, and then to the 0.6 floor, giving
        // (0.5, 0.6).
        _data.spawnRate += spawnRateGain;
        if (_data.spawnRate.x < spawnRateLimit.x) _data.spawnRate.x = spawnRateLimit.x;
        if (_data.spawnRate.y <= _data.spawnRate.x) _data.spawnRate.y = _data.spawnRate.x + 0.05f;
        if (_data.spawnRate.y < spawnRateLimit.y) _data.spawnRate.y = spawnRateLimit.y;
        
        var state = CritterState.Walking;
        var origin = new Vector3();
        var speed = UnityEngine.Random.Range(_data.speedScale.x, _data.speedScale.y);
        // Falling critters appear inside the fall x range at a height from `fallHeight`. Others
        // walk in from the left edge at height 0.
        if (UnityEngine.Random.value < _data.fallProbability)
        {
            state = CritterState.Falling;
            origin.x = UnityEngine.Random.Range(_data.fallPosition.x, _data.fallPosition.y);
            origin.y = UnityEngine.Random.Range(fallHeight.x, fallHeight.y);
        }
        else
        {
            origin.x = -_world.size;
        }
        
        // Up to one attempt per prefab is made, each with a freshly generated type, so an
        // exhausted pool makes the loop try another type. If all attempts fail, the timer has
        // already been refilled, so the spawn waits for the next interval.
        for (var i = 0; i < critterPrefabs.Length; ++i)
        {
            var n = _critterGenerator.Generate();
            var type = critterPrefabs[n].type;
            if (SpawnCritter(type, origin, speed, state) == null)
                continue;
            
            // Critter speed ramps only when a spawn succeeds.
            _data.speedScale += speedScaleGain;
            return;
        }
    }

    private void Awake()
    {
        // These arrays are allocated here, before `Configure` and `Reset` use them. The results
        // buffer holds one collider more than there are slots.
        _radiusResults = new Collider[CrittersData.MaxCritters + 1];
        _activeCritters = new Critter[CrittersData.MaxCritters];
    }
}
