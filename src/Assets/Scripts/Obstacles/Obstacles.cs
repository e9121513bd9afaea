/*
 * Keeps active obstacles in fixed slots that mirror ObstaclesData, so the slots can be written as
 * JSON and rebuilt on load. Spawning takes the first free slot and gets an instance from that
 * type's pool. It then marks the half-unit cells the obstacle covers in a per-type count grid, and
 * walls also mark their origin cell in a sandwich grid. CheckObstacle and CheckSandwich answer
 * position queries from these grids. ReleaseObstacle undoes the same marks, so spawns and releases
 * must stay paired. A global slow timer makes puddle checks succeed everywhere while it is
 * positive.
 */
using UnityEngine;
using UnityEngine.Pool;

public class ObstaclesData :
  IJSONWriteable,
  IJSONReadable
{
  /// <summary>
  /// Obstacles sizes its active array from this same value, so slot i in both arrays refers to the
  /// same obstacle.
  /// </summary>
  public static int MaxObstacles =
    24;

  public ObstacleInstance[] instances;
  public float slowRemaining;

  public ObstaclesData()
  {
    // Every slot is created up front, so ReadJSON fills existing objects and an Obstacle can keep
    // a slot's data object across loads.
    instances = new ObstacleInstance[MaxObstacles];
    for (int i = 0; i < MaxObstacles; ++i)
      instances[i] = new ObstacleInstance();
  }

#region Write

  public bool ShouldWriteJSON() => true;

  public void WriteJSON(JSONWriter writer)
  {
    writer.KeyValue("instances", instances);
    writer.KeyValue("slowRemaining", slowRemaining, 0f);
  }

#endregion

#region Read

  public bool ReadJSON(JSONReader reader)
  {
    if (!reader.KeyValue("instances", instances))
      return false;

    if (!reader.KeyValue("slowRemaining", out slowRemaining, 0f))
      return false;

    return true;
  }

#endregion
}

public class ObstacleInstance :
  IJSONWriteable,
  IJSONReadable
{
  public ObstacleData data;
  public ObstacleType type;
  /// <summary>
  /// Inclusive range of cell offsets from origin; for puddles it may already be widened by
  /// ParkingTicket.
  /// </summary>
  public Vector2Int thickness;
  /// <summary>
  /// Grid cell computed from the spawn x, stored so that release and reload touch exactly the cells
  /// the spawn marked.
  /// </summary>
  public int origin;

  public ObstacleInstance()
  {
    data = new();
    // Invalid marks a free slot; every use check in Obstacles reads this field.
    type = ObstacleType.Invalid;
  }

#region Write

  /// <summary>
  /// Free slots are marked as not to be written.
  /// </summary>
  public bool ShouldWriteJSON() => type != ObstacleType.Invalid;

  public void WriteJSON(JSONWriter writer)
  {
    writer.KeyValue("data", data);
    writer.KeyValue("type", type, ObstacleType.Invalid);
    writer.KeyValue("thickness", thickness);
    writer.KeyValue("origin", origin, 0);
  }

#endregion

#region Read

  public bool ReadJSON(JSONReader reader)
  {
    if (!reader.KeyValue("data", data))
      return false;
    if (!reader.KeyValue("type", out type, ObstacleType.Invalid))
      return false;
    if (!reader.KeyValue("thickness", ref thickness))
      return false;
    if (!reader.KeyValue("origin", out origin, 0))
      return false;

    return true;
  }

#endregion
}

public class Obstacles : MonoBehaviour
{
  [Header("Puddles")]
  public float puddleMaxSpeed;
  public float puddleSlow;

  [Header("Walls")]
  public int sandwichWidth;
  public float knockbackSpeed;
  public float knockbackDecay;

  [Header("Obstacles")]
  public Obstacle[] prefabs;
  public int poolSize;

  private World _world;
  private ObjectPool<Obstacle>[] _pools;
  private Obstacle[] _activeObstacles;
  private ObstaclesData _data;

  private int[] _sandwich;
  private int[,] _counts;
  private int _countResolution;

  public void Configure(World world, bool rebuild)
  {
    _world = world;
    // Index is (x + size) * 2, so x from -size to +size spans size * 4 cells of half a unit each.
    _countResolution = world.size * 4;
    _counts = new int[(int)ObstacleType.Count, _countResolution];
    _sandwich = new int[_countResolution];

    // Regular worlds use the shared save data; other world types keep their own data, created once
    // and reused across Configure calls.
    if (_world.type == WorldType.Regular)
      _data = SaveData.Instance.obstacles;
    else if (_data == null)
      _data = new();

    for (int i = 0; i < (int)ObstacleType.Count; ++i)
      for (int j = 0; j < _countResolution; ++j)
        _counts[i, j] = 0;

    for (int i = 0; i < _countResolution; ++i)
      _sandwich[i] = 0;

    _pools = new ObjectPool<Obstacle>[(int)ObstacleType.Count];
    // Pools are indexed by obstacle type; a type without a prefab has a null pool.
    for (int i = 0; i < prefabs.Length; ++i)
      _pools[(int)prefabs[i].type] = CreatePool(prefabs[i].gameObject);
  }

  public void Reset()
  {
    // Releasing occupied slots returns their objects to the pools; free slots are only forced to
    // Invalid, and both grids are zeroed afterward.
    for (int i = 0; i < _activeObstacles.Length; ++i)
      if (_activeObstacles[i] != null)
        ReleaseObstacle(i);
      else
        _data.instances[i].type = ObstacleType.Invalid;

    for (int i = 0; i < (int)ObstacleType.Count; ++i)
      for (int j = 0; j < _countResolution; ++j)
        _counts[i, j] = 0;

    for (int i = 0; i < _countResolution; ++i)
      _sandwich[i] = 0;
  }

  public void Reload()
  {
    // Counts are only added here, so the grids are expected to be zeroed first, as Configure and
    // Reset do. The saved origin and thickness are reused as stored.
    for (int i = 0; i < ObstaclesData.MaxObstacles; ++i)
      if (_data.instances[i].type != ObstacleType.Invalid) {
        var obstacle = _pools[(int)_data.instances[i].type].Get();
        int origin = _data.instances[i].origin;

        for (int j = _data.instances[i].thickness.x; j <= _data.instances[i].thickness.y; ++j) {
          int index = origin + j;
          if (index >= 0 && index < _countResolution)
            _counts[(int)obstacle.type, index]++;
        }

        if (origin >= 0 && origin < _countResolution
            && obstacle.type == ObstacleType.Wall)
          _sandwich[origin]++;

        obstacle.Reload(_data.instances[i].data, i);
        _activeObstacles[i] = obstacle;
      }
  }

  public bool CheckObstacle(ObstacleType type, float x)
  {
    // While a global slow lasts, every puddle check returns true at any x.
    if (type == ObstacleType.Puddle) {
      if (_data.slowRemaining > 0f)
        return true;
    }

    int type_index = (int)type;
    // For world size 10 and x -3.2, (6.8) * 2 = 13.6 truncates to cell 13. Positions off the grid
    // count as clear.
    int index = (int)((x + _world.size) * 2f);
    if (index < 0 || index >= _countResolution)
      return false;

    return _counts[type_index, index] > 0;
  }

  public bool CheckSandwich(float x)
  {
    int index = (int)((x + _world.size) * 2f);
    if (index < 0 || index >= _countResolution)
      return false;

    // Two walls sharing one cell always count as a sandwich.
    if (_sandwich[index] > 1)
      return true;

    bool center = _sandwich[index] > 0;
    bool left = false;
    bool right = false;

    // Scans outward up to sandwichWidth - 1 cells. It succeeds when walls lie on both sides, or on
    // one side while the center cell also holds a wall. With sandwichWidth 1 or less the loop
    // never runs, so only stacked walls count.
    for (int l = 1; l < sandwichWidth; ++l) {
      if ((index - l) >= 0)
        left |= _sandwich[index - l] > 0;
      if ((index + l) < _countResolution)
        right |= _sandwich[index + l] > 0;

      if (left && right)
        return true;

      if ((left || right) && center)
        return true;
    }

    return false;
  }

  public void SpawnObstacle(ObstacleType type, float x)
  {
    int active_index = -1;
    // Takes the first free slot; when all are taken the spawn is silently dropped.
    for (int i = 0; i < _activeObstacles.Length; ++i)
      if (_activeObstacles[i] == null) {
        active_index = i;
        break;
      }

    if (active_index < 0)
      return;

    var obstacle = _pools[(int)type].Get();
    var thickness = obstacle.thickness;
    // ParkingTicket widens puddles by three cells, 1.5 units, on each side.
    if (type == ObstacleType.Puddle && _world.HasUpgrade(UpgradeType.ParkingTicket)) {
      thickness.x -= 3;
      thickness.y += 3;
    }

    int origin = (int)((x + _world.size) * 2f);
    for (int i = thickness.x; i <= thickness.y; ++i) {
      int index = origin + i;
      if (index >= 0 && index < _countResolution)
        _counts[(int)type, index]++;
    }

    // Only a wall's origin cell enters the sandwich grid, whatever its thickness.
    if (origin >= 0 && origin < _countResolution
        && type == ObstacleType.Wall)
      _sandwich[origin]++;

    // The obstacle receives the slot's own data object, so its timers and scale land directly in
    // the save state.
    obstacle.Reset(_data.instances[active_index].data, x, active_index);
    _activeObstacles[active_index] = obstacle;

    // These slot fields are what ReleaseObstacle and Reload read back to undo or redo the grid
    // marks.
    _data.instances[active_index].type = type;
    _data.instances[active_index].thickness = thickness;
    _data.instances[active_index].origin = origin;
  }

  public void AddGlobalSlow(float time)
  {
    _data.slowRemaining += time;
  }

  public void ReleaseObstacle(int active_index)
  {
    var obstacle = _activeObstacles[active_index];
    int type_index = (int)obstacle.type;
    _pools[type_index].Release(obstacle);

    // Unmarks using the stored thickness rather than the prefab's, so a widened puddle clears the
    // same range it marked.
    int origin = _data.instances[active_index].origin;
    for (int i = _data.instances[active_index].thickness.x; i <= _data.instances[active_index].thickness.y; ++i) {
      int index = origin + i;
      if (index >= 0 && index < _countResolution)
        _counts[type_index, index]--;
    }

    if (origin >= 0 && origin < _countResolution
        && obstacle.type == ObstacleType.Wall)
      _sandwich[origin]--;

    _activeObstacles[active_index] = null;
    _data.instances[active_index].type = ObstacleType.Invalid;
  }

  private ObjectPool<Obstacle> CreatePool(GameObject prefab)
  {
    System.Func<Obstacle> CreateObstacle = () => {
      var element = Object.Instantiate(prefab);
      element.transform.parent = transform;
      Obstacle obstacle = element.GetComponent<Obstacle>();
      obstacle.Configure(_world);
      return obstacle;
    };
    System.Action<Obstacle> OnGet = (obstacle) =>
      obstacle.gameObject.SetActive(true);
    System.Action<Obstacle> OnRelease = (obstacle) =>
      obstacle.gameObject.SetActive(false);
    System.Action<Obstacle> OnDestroy = (obstacle) =>
      Object.Destroy(obstacle.gameObject);

    // Collection checks are on, and at most 100 idle instances are kept; releases beyond that
    // destroy the object through OnDestroy.
    var pool = new ObjectPool<Obstacle>(CreateObstacle, OnGet, OnRelease, OnDestroy, true, poolSize, 100);
    // Prewarms the pool: each created instance is released at once, which also deactivates it
    // through OnRelease.
    for (int i = 0; i < poolSize; ++i)
      pool.Release(CreateObstacle());
    return pool;
  }

  private void Update()
  {
    if (_world == null || _world.State != WorldState.Playing)
      return;
    if (_world.TimeStopped)
      return;

    if (_data.slowRemaining <= 0f)
      return;
    // The timer can dip slightly below zero, which CheckObstacle treats as expired.
    _data.slowRemaining -= Time.deltaTime;
  }

  private void Awake()
  {
    // Allocated in Awake so the slot array already exists when Configure, Reset and Reload run.
    _activeObstacles = new Obstacle[ObstaclesData.MaxObstacles];
  }
}
