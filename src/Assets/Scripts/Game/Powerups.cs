/*
 * Spawns, tracks and recycles pickups during play. Configure binds to the world, picks the
 * persistent save data for regular worlds, builds one prewarmed pool per prefab type and seeds a
 * weighted generator from the game mode. Reset clears everything for a new run, while Reload
 * rebuilds live pickups from the saved slots. Each frame, Update counts down one timer for
 * weighted random pickups and another for coins, and spawns into the first free of MaxPowerups
 * slots. Slot index i ties the live pickup in _activePowerups to _data.instances[i], so both
 * change together.
 */
using UnityEngine.Pool;
using UnityEngine;

// ========================================

public class Powerups : MonoBehaviour
{
    /// <summary>
    /// One prefab per type, and each type's pool is stored at index (int)type.
    /// </summary>
    public Powerup[] prefabs;
    /// <summary>
    /// The most live pickups allowed per type, and also the number each pool prewarms.
    /// </summary>
    public int poolSize;
    /// <summary>
    /// The z coordinate given to every spawned pickup.
    /// </summary>
    public float depth;
    // ----------------------------------------
    private World _world;
    private GameMode _mode;
    /// <summary>
    /// Indexed by PowerupType; types without a prefab stay null.
    /// </summary>
    private ObjectPool<Powerup>[] _pools;
    private QuasiRandomInt _generator;
    /// <summary>
    /// Slot i holds the live pickup for _data.instances[i], or null when the slot is empty.
    /// </summary>
    private Powerup[] _activePowerups;
    private int _activeCount;
    private PowerupsData _data;

    // ----------------------------------------
    public int NumActive => _activeCount;

    // ========================================

    public void Configure(World world)
    {
        _world = world;
        _mode = world.CurrentMode;
        // Regular worlds share the saved powerups so that progress persists; other worlds keep
        // their own data, created once and reused by later Configure calls.
        if (world.type == WorldType.Regular)
        {
            _data = SaveData.Instance.powerups;
        }
        else if (_data == null)
        {
            _data = new PowerupsData();
        }
        // ----------------------------------------
        _pools = new ObjectPool<Powerup>[(int)PowerupType.Count];
        for (int i = 0; i < prefabs.Length; i++)
        {
            _pools[(int)prefabs[i].type] = CreatePool(prefabs[i].gameObject);
        }
        // ----------------------------------------
        _generator = new QuasiRandomInt(_mode.powerupProbabilities.Length, 0.3f);
        for (int i = 0; i < _mode.powerupProbabilities.Length; i++)
        {
            _generator.SetInitial(i, _mode.powerupProbabilities[i].probability);
        }
    }

    public void Reset()
    {
        // Live pickups go back to their pools, which also marks their saved slots Invalid, and
        // empty slots are marked Invalid directly, so every saved slot ends up empty.
        _generator.Reset();
        for (int i = 0; i < PowerupsData.MaxPowerups; i++)
        {
            if (_activePowerups[i] != null)
            {
                ReleasePowerup(i);
            }
            else
            {
                _data.instances[i].type = PowerupType.Invalid;
            }
        }
        // ----------------------------------------
        _activeCount = 0;
        // The spawn window restarts from the mode's timeout, and the first pickup waits a random
        // time inside that window.
        _data.spawnRate = _mode.powerupSpawnTimeout;
        _data.powerupRemaining = Random.Range(_data.spawnRate.x, _data.spawnRate.y);
        if (_mode.enableMoney)
        {
            _data.goldRemaining = Random.Range(_mode.powerupGoldTimeout.x, _mode.powerupGoldTimeout.y);
        }
    }

    public void Reload()
    {
        _generator.Reset();
        _activeCount = 0;
        // Recreates a live pickup for each non-empty saved slot at the same index and hands it the
        // saved data; unlike Reset, this leaves the timers as saved.
        for (int i = 0; i < PowerupsData.MaxPowerups; i++)
        {
            if (_data.instances[i].type != PowerupType.Invalid)
            {
                Powerup powerup = _pools[(int)_data.instances[i].type].Get();
                powerup.Reload(_data.instances[i].data, i);
                _activePowerups[i] = powerup;
                _activeCount += 1;
            }
        }
    }

    public void ActivateAll()
    {
        for (int i = 0; i < PowerupsData.MaxPowerups; i++)
        {
            if (_activePowerups[i] != null)
            {
                _activePowerups[i].Consume();
            }
        }
    }

    public Powerup SpawnPowerup(PowerupType type, Vector3 position)
    {
        // Returns null when this type already has poolSize live pickups, and callers check for
        // that.
        ObjectPool<Powerup> pool = _pools[(int)type];
        if (pool.CountActive >= poolSize)
        {
            return null;
        }
        // ----------------------------------------
        int free_index = 0;
        // Takes the first empty slot.
        for (int i = 0; i < PowerupsData.MaxPowerups; i++)
        {
            if (_activePowerups[i] == null)
            {
                free_index = i;
                break;
            }
        }
        // ----------------------------------------
        position.z = depth;
        Powerup powerup = pool.Get();
        // The pickup receives the slot's saved data object and index, and the slot records the
        // pickup's type so that it is saved.
        powerup.Reset(_data.instances[free_index].data, position, free_index);
        _data.instances[free_index].type = powerup.type;
        _activePowerups[free_index] = powerup;
        _activeCount += 1;
        return powerup;
    }

    public void ReleasePowerup(int active_index)
    {
        // Returns the pickup to its type's pool and empties both the live slot and the saved slot.
        Powerup powerup = _activePowerups[active_index];
        _pools[(int)powerup.type].Release(powerup);
        _activePowerups[active_index] = null;
        _activeCount -= 1;
        _data.instances[active_index].type = PowerupType.Invalid;
    }

    // ----------------------------------------
    private void TrySpawnPowerup()
    {
        // Spawning has two stages: first powerupRemaining is waited out, then each frame spawns
        // with chance powerupSpawnProbability * deltaTime, which keeps the rate per second roughly
        // steady across frame rates; for example, 0.5 at 60 fps is about 0.0083 per frame.
        if (_data.powerupRemaining > 0.0f)
        {
            _data.powerupRemaining -= Time.deltaTime;
            return;
        }
        // ----------------------------------------
        if (Random.value > _mode.powerupSpawnProbability * Time.deltaTime)
        {
            return;
        }
        // ----------------------------------------
        _data.spawnRate += _mode.powerupSpawnIncrease;
        _data.powerupRemaining = Random.Range(_data.spawnRate.x, _data.spawnRate.y);
        // ----------------------------------------
        int generated_index = _generator.Generate();
        PowerupType generated_type = _mode.powerupProbabilities[generated_index].type;
        Vector3 position = Vector3.zero;
        position.x = Random.Range(_mode.powerupSpawnX.x, _mode.powerupSpawnX.y);
        position.y = Random.Range(_mode.powerupSpawnY.x, _mode.powerupSpawnY.y);
        Powerup powerup = SpawnPowerup(generated_type, position);
        if (powerup == null)
        {
            return;
        }
        // ----------------------------------------
        if (powerup.type == PowerupType.Life && _world.HasUpgrade(UpgradeType.Pacemaker))
        {
            // With the Pacemaker upgrade, a life pickup gets a bonus of 1 half the time.
            powerup.SetBonus(Random.value <= 0.5 ? 1 : 0);
        }
        // ----------------------------------------
        if (powerup.type == PowerupType.Clock)
        {
            powerup.SetBonus(_world.ClockBonus());
        }
    }

    private void TrySpawnGold()
    {
        if (_data.goldRemaining > 0.0f)
        {
            _data.goldRemaining -= Time.deltaTime;
            return;
        }
        // ----------------------------------------
        if (Random.value > _mode.powerupGoldProbability * Time.deltaTime)
        {
            return;
        }
        // ----------------------------------------
        _data.goldRemaining = Random.Range(_mode.powerupGoldTimeout.x, _mode.powerupGoldTimeout.y);
        // ----------------------------------------
        Vector3 position = Vector3.zero;
        position.x = Random.Range(_mode.powerupSpawnX.x, _mode.powerupSpawnX.y);
        position.y = Random.Range(_mode.powerupSpawnY.x, _mode.powerupSpawnY.y);
        // ----------------------------------------
        int bonus = 0;
        // The bonus is geometric: each step continues with chance 1 - powerupGoldDistribution, up
        // to powerupGoldMaxBonus. For example, a distribution of 0.5 gives bonus 0 half the time
        // and bonus 1 a quarter of the time.
        while (Random.value >= _mode.powerupGoldDistribution)
        {
            bonus += 1;
            if (bonus >= _mode.powerupGoldMaxBonus)
            {
                break;
            }
        }
        Powerup powerup = SpawnPowerup(PowerupType.Coin, position);
        if (powerup == null)
        {
            return;
        }
        powerup.SetBonus(bonus);
    }

    private void Update()
    {
        // There is no spawning outside play, in tutorials, or while every slot is full, and both
        // timers pause in those cases as well.
        if (_world == null || _world.State != WorldState.Playing || _world.type == WorldType.Tutorial)
        {
            return;
        }
        if (_activeCount >= PowerupsData.MaxPowerups)
        {
            return;
        }
        TrySpawnPowerup();
        if (_mode.enableMoney)
        {
            TrySpawnGold();
        }
    }

    private ObjectPool<Powerup> CreatePool(GameObject prefab)
    {
        void OnGet(Powerup powerup) { powerup.gameObject.SetActive(true); }
        void OnRelease(Powerup powerup) { powerup.gameObject.SetActive(false); }
        void OnDestroy(Powerup powerup) { Destroy(powerup.gameObject); }

        Powerup CreateNew()
        {
            GameObject new_object = Instantiate(prefab);
            new_object.transform.parent = transform;
            Powerup new_powerup = new_object.GetComponent<Powerup>();
            new_powerup.Configure(_world);
            return new_powerup;
        }

        // The pool runs with collection checks on, a default capacity of poolSize and at most 100
        // stored instances.
        var result = new ObjectPool<Powerup>(CreateNew, OnGet, OnRelease, OnDestroy, true, poolSize, 100);
        // ------------------------------------------------------------
        // Filled through the pool, so that it counts them (CountActive)
        Powerup[] created = new Powerup[poolSize];
        // Every pickup is instantiated and configured up front, so spawning during play reuses the
        // existing objects.
        for (int i = 0; i < poolSize; ++i)
        {
            created[i] = result.Get();
        }
        for (int i = 0; i < poolSize; ++i)
        {
            result.Release(created[i]);
        }
        return result;
    }

    private void Awake()
    {
        // The slot array exists before Configure, because Reset, Reload and SpawnPowerup all index
        // it.
        _activePowerups = new Powerup[PowerupsData.MaxPowerups];
        _activeCount = 0;
    }
}
