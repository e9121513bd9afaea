/*
 * Drives the critter's slingshot. Configure picks the slingshot data and, outside menus, builds
 * one object pool per nut type and a weighted generator for upcoming nuts. Reset starts a fresh
 * round, while Reload rebuilds pooled nuts from the saved slots. Update runs a state machine:
 * holding input in Idle starts Drawing and grows launch velocity, releasing launches the loaded
 * nut (Firing), the band relaxes into Recoiling, and after the timer a new nut is spawned into a
 * free slot. Slot indices in _activeNuts match _data.instances, and each Nut calls ReleaseNut with
 * its own index when it expires.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Pool;
using UnityEngine.UI;

public class Slingshot : MonoBehaviour
{
    [Header("Controls")]
    public InputAction inputAction;

    public Canvas canvas;
    public Image promptGamepad;
    public Image promptTouch;
    public Image promptDesktop;
    public Color promptBase;
    public float promptFade;
    /// <summary>
    /// The image chosen by ShowPrompt for the current input platform; FadePrompt fades this same
    /// image.
    /// </summary>
    private Image _prompt;

    [Header("Physics")]
    public Vector2 velocityRange;

    public float velocityGain;
    public float drawGain;
    public float depth;

    [Header("Nuts")]
    public int poolSize;

    public Nut[] prefabs;
    public Obstacles obstacles;

    [Header("Animation")]
    public GameObject animationBone;

    public GameObject nutBone;
    public Vector3 fireOffset;
    public float baseAngle;
    public float drawAngleScale;
    public float fireSpeed;
    public float fireTimeout;
    /// <summary>
    /// Exposes the live timeout, including bonuses from AddBonusTimeout, rather than the inspector
    /// base value fireTimeout.
    /// </summary>
    public float FireTimeout => _fireTimeout;

    [Header("Components")]
    public Guide guide;

    public MeshFilter hat;
    public MeshFilter scarf;
    public MeshFilter goggles;
    public SlingshotUpgrade[] upgrades;

    // State
    private World _world;
    private GameMode _mode;
    /// <summary>
    /// Indexed by (int)NutType; entries for types with no prefab stay null.
    /// </summary>
    private ObjectPool<Nut>[] _nutPools;
    private QuasiRandomInt _nutGenerator;
    /// <summary>
    /// Fixed slots of SlingshotData.MaxNuts, with null meaning free. A slot index is shared with
    /// _data.instances and is also stored in the Nut as its active index.
    /// </summary>
    private Nut[] _activeNuts;
    /// <summary>
    /// Number of non-null slots; Recoiling waits while this equals MaxNuts.
    /// </summary>
    private int _activeCount;
    private SlingshotData _data;
    /// <summary>
    /// Per-round copies of the inspector values. Reset, Reload and Awake restore them, and the
    /// AddBonus methods raise them.
    /// </summary>
    private float _velocityGain;
    private float _fireTimeout;
    private bool _enabled;
    /// <summary>
    /// Set by ShowPrompt; the first shot clears it when starting the fade, so the fade runs only
    /// once.
    /// </summary>
    private bool _fadePrompt;

    public void Configure(World world)
    {
        _world = world;
        _mode = world.CurrentMode;

        // Regular worlds use the persistent save's slingshot data. Other world types keep their
        // own object, created on the first call and reused afterwards.
        if (_world.type == WorldType.Regular)
        {
            _data = SaveData.Instance.slingshot;
        }
        else if (_data == null)
        {
            _data = new SlingshotData();
        }

        // Menu worlds return before pools and generator exist, which is why Reset and Update skip
        // nut handling in menus.
        if (_world.type == WorldType.Menu)
        {
            return;
        }

        // Create the nut pools
        _nutPools = new ObjectPool<Nut>[(int)NutType.Count];
        for (int i = 0; i < prefabs.Length; ++i)
        {
            _nutPools[(int)prefabs[i].type] = CreateNutPool(prefabs[i].gameObject);
        }

        // The generator yields an index into the mode's nutProbabilities, each outcome seeded with
        // that entry's probability.
        _nutGenerator = new QuasiRandomInt(_mode.nutProbabilities.Length, 0.2f);
        for (int i = 0; i < _mode.nutProbabilities.Length; ++i)
        {
            _nutGenerator.SetInitial(i, _mode.nutProbabilities[i].probability);
        }
    }

    private ObjectPool<Nut> CreateNutPool(GameObject prefab)
    {
        void OnGet(Nut nut)
        {
            nut.gameObject.SetActive(true);
        }

        void OnRelease(Nut nut)
        {
            nut.gameObject.SetActive(false);
        }

        void OnDestroy(Nut nut)
        {
            Destroy(nut.gameObject);
        }

        // New instances are parented under the slingshot and given the world so they can reach the
        // slingshot and critters later.
        Nut OnCreate()
        {
            GameObject instance = Instantiate(prefab);
            instance.transform.parent = transform;
            Nut nut = instance.GetComponent<Nut>();
            nut.Configure(_world);
            return nut;
        }

        // The true collection check makes the pool throw on a double release; poolSize is the
        // initial capacity and at most 100 released nuts are kept.
        ObjectPool<Nut> pool = new(OnCreate, OnGet, OnRelease, OnDestroy, true, poolSize, 100);

        // Prewarms the pool by creating poolSize nuts and releasing them, so early shots reuse
        // them instead of instantiating during play.
        for (int i = 0; i < poolSize; ++i)
        {
            pool.Release(OnCreate());
        }

        return pool;
    }

    public void Reset()
    {
        // Reset picks a new random outfit, while Reload keeps the saved one.
        UpdateOutfit(true);

        if (_world.type == WorldType.Menu)
        {
            return;
        }

        _nutGenerator.Reset();
        // The tutorial always loads acorns so its steps are predictable.
        if (_world.type == WorldType.Tutorial)
        {
            _data.current = NutType.Acorn;
            _data.next = NutType.Acorn;
        }
        else
        {
            // Two draws: the nut loaded now and the one shown as next in the UI.
            _data.current = _mode.nutProbabilities[_nutGenerator.Generate()].type;
            _data.next = _mode.nutProbabilities[_nutGenerator.Generate()].type;
        }

        for (int i = 0; i < upgrades.Length; ++i)
        {
            upgrades[i].obj.SetActive(false);
        }

        // Frees a nut still sitting loaded from the previous round before spawning a new one.
        // After a shot currentIndex is -1, so nuts in flight are not released here.
        if (_data.currentIndex >= 0 && _activeNuts[_data.currentIndex] != null)
        {
            ReleaseNut(_data.currentIndex);
        }
        _data.state = SlingshotState.Idle;
        guide.gameObject.SetActive(false);
        // Rest pose of the band; the -90 yaw is the same in every pose set by this class.
        animationBone.transform.localRotation = Quaternion.Euler(baseAngle, -90.0f, 0.0f);

        // SpawnNut takes the first free slot and returns its index.
        _data.currentIndex = SpawnNut(_data.current);
        _data.recoil = 0.0f;

        _velocityGain = velocityGain;
        _fireTimeout = fireTimeout;

        // Update the display
        _world.gameUI.UpdateNuts(_data.current, _data.next, false);
    }

    public void Reload()
    {
        UpdateOutfit(false);

        // Repopulate the nut generator
        _nutGenerator.Reset();

        // Disable upgrades
        for (int i = 0; i < upgrades.Length; ++i)
        {
            upgrades[i].obj.SetActive(false);
        }

        // Spawn nuts
        _activeCount = 0;
        for (int i = 0; i < SlingshotData.MaxNuts; ++i)
        {
            if (_data.instances[i].type != NutType.Invalid)
            {
                Nut nut = _nutPools[(int)_data.instances[i].type].Get();
                nut.Reload(_data.instances[i].data, i);

                // Only the loaded nut is snapped to the fire point; Nut.Reload positions flying or
                // expiring nuts from their saved data.
                if (i == _data.currentIndex)
                {
                    nut.transform.position = nutBone.transform.position + fireOffset;
                    nut.transform.localRotation = Quaternion.identity;
                }

                _activeNuts[i] = nut;

                _activeCount += 1;
            }
        }

        _velocityGain = velocityGain;
        _fireTimeout = fireTimeout;

        // Restores the bone pose for the saved state. Drawing and Firing tilt by the saved
        // velocity, e.g. baseAngle 10, velocity 5 and drawAngleScale 2 give 20 degrees.
        if (_data.state == SlingshotState.Idle)
        {
            guide.gameObject.SetActive(false);
            animationBone.transform.localRotation = Quaternion.Euler(baseAngle, -90.0f, 0.0f);
        }
        else if (_data.state == SlingshotState.Drawing)
        {
            guide.gameObject.SetActive(true);
            animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _data.velocity * drawAngleScale, -90.0f, 0.0f);
        }
        else if (_data.state == SlingshotState.Firing)
        {
            guide.gameObject.SetActive(false);
            animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _data.velocity * drawAngleScale, -90.0f, 0.0f);
        }
        else if (_data.state == SlingshotState.Recoiling)
        {
            guide.gameObject.SetActive(false);
            animationBone.transform.localRotation = Quaternion.Euler(baseAngle, -90.0f, 0.0f);
        }

        // Update the display
        _world.gameUI.UpdateNuts(_data.current, _data.next, false);
    }

    public void AddBonusSpeed(float bonus)
    {
        // Bonuses accumulate until the next Reset or Reload restores the base value.
        _velocityGain += bonus;
    }

    public void AddBonusTimeout(float bonus)
    {
        _fireTimeout += bonus;
    }

    public void EnableUpgrade(UpgradeType type)
    {
        // Activates every upgrade object of the matching type, not just the first.
        for (int i = 0; i < upgrades.Length; ++i)
        {
            if (type == upgrades[i].type)
            {
                upgrades[i].obj.SetActive(true);
            }
        }
    }

    public void ShowPrompt(bool fade)
    {
        _fadePrompt = fade;

        canvas.gameObject.SetActive(true);

        // Checked in order: a gamepad wins over touch, and touch wins over desktop.
        if (Platform.HasGamepadInput)
        {
            _prompt = promptGamepad;
        }
        else if (Platform.HasTouchInput)
        {
            _prompt = promptTouch;
        }
        else
        {
            _prompt = promptDesktop;
        }
        _prompt.gameObject.SetActive(true);

        // Uses the platform glyph for the fire action when one exists; otherwise the image keeps
        // its own sprite.
        if (Platform.HasGamepadInput)
        {
            Sprite sprite;
            sprite = SteamManager.GetPrompt(Platform.ActiveControllerType, ActionType.Fire, false);
            if (sprite != null) _prompt.sprite = sprite;
        }
    }

    private IEnumerator FadePrompt()
    {
        // Alpha falls linearly from promptBase.a to zero over promptFade seconds, e.g. with
        // promptFade 2 it is 0.75 of base after 0.5 s. If promptFade is zero or less, the canvas
        // is hidden at once.
        Color color = promptBase;
        _prompt.color = color;

        float time = 0.0f;
        while (time < promptFade)
        {
            color.a = promptBase.a * (1.0f - time / promptFade);
            time += Time.deltaTime;
            _prompt.color = color;
            yield return null;
        }

        canvas.gameObject.SetActive(false);
    }

    public void SetEnabled(bool enabled, bool prompt)
    {
        // The prompt canvas is only touched when prompt is true.
        if (prompt)
        {
            canvas.gameObject.SetActive(enabled);
        }

        _enabled = enabled;

        // Also hides or shows the loaded nut. Nothing is loaded while currentIndex is -1, between
        // a shot and the next spawn.
        if (_data.currentIndex >= 0)
        {
            _activeNuts[_data.currentIndex].gameObject.SetActive(enabled);
        }
    }

    // Replace the next nut to aim.
    public void SetNextNut(NutType nut_type)
    {
        // Only the queued nut changes; the loaded one stays.
        _data.next = nut_type;
        _world.gameUI.UpdateNuts(_data.current, _data.next, false);
    }

    // Returns an instance to the nut pool.
    public void ReleaseNut(int active_index)
    {
        // Returns the nut to the pool of its own type and marks the slot and its saved instance
        // empty, so Reload will not recreate it.
        Nut nut = _activeNuts[active_index];
        _nutPools[(int)nut.type].Release(nut);

        _activeNuts[active_index] = null;
        _activeCount -= 1;

        _data.instances[active_index].type = NutType.Invalid;
    }

    public void UpdateOutfit(bool randomize)
    {
        // The theme returns each mesh and may update the stored outfit index by reference;
        // randomize asks it to pick a new one.
        Theme theme = _world.CurrentTheme;

        hat.sharedMesh = theme.CritterHatMesh(ref _data.outfitHat, randomize);
        scarf.sharedMesh = theme.CritterScarfMesh(ref _data.outfitScarf, randomize);
        goggles.sharedMesh = theme.CritterGoggleMesh(ref _data.outfitGoggles, randomize);
    }

    private int SpawnNut(NutType type)
    {
        // Takes the first free slot. Update only spawns after checking _activeCount is below
        // MaxNuts, so a free slot is expected.
        int active_index = -1;
        for (int i = 0; i < SlingshotData.MaxNuts; ++i)
        {
            if (_activeNuts[i] == null)
            {
                active_index = i;
                break;
            }
        }

        Nut nut = _nutPools[(int)type].Get();
        // Nut.Reset binds the slot's own NutData, so the nut's physics writes straight into the
        // save data.
        nut.Reset(_data.instances[active_index].data, active_index);
        nut.transform.position = nutBone.transform.position + fireOffset;

        _activeNuts[active_index] = nut;
        _activeCount += 1;

        // Recording the type marks the slot occupied for saving and for Reload.
        _data.instances[active_index].type = type;

        return active_index;
    }

    /// <summary>
    /// True while the fire control is held. Steam input is checked first when Unity has no gamepad.
    /// Otherwise only the Started phase counts, and a press over a UI element is ignored, with the
    /// mouse checked before touch.
    /// </summary>
    private bool ChargeInput()
    {
        if (!_enabled) return false;

        if (Platform.HasSteamInput && !Platform.HasUnityGamepadInput)
        {
            if (SteamManager.CheckAction(ActionType.Fire, true))
            {
                return true;
            }
        }

        if (inputAction.phase != InputActionPhase.Started) return false;

        if (Mouse.current != null)
        {
            return !EventSystem.current.IsPointerOverGameObject(Mouse.current.deviceId);
        }
        else if (Touchscreen.current != null)
        {
            return !EventSystem.current.IsPointerOverGameObject(Touchscreen.current.deviceId);
        }

        return true;
    }

    /// <summary>
    /// True once neither Steam nor the Unity action reports anything but Waiting, i.e. the control
    /// was released. A disabled slingshot never fires, so disabling mid-draw holds the draw.
    /// </summary>
    private bool FireInput()
    {
        if (!_enabled) return false;

        bool key = false;

        if (Platform.HasSteamInput && !Platform.HasUnityGamepadInput)
        {
            key |= SteamManager.CheckAction(ActionType.Fire, true);
        }

        key |= inputAction.phase != InputActionPhase.Waiting;

        return !key;
    }

    // Update is called once per frame
    private void Update()
    {
        // Nothing advances unless the world is playing and not a menu.
        if (_world == null || _world.State != WorldState.Playing || _world.type == WorldType.Menu) return;

        if (_data.state == SlingshotState.Idle)
        {
            if (ChargeInput())
            {
                // A draw starts at the minimum speed velocityRange.x.
                _data.velocity = velocityRange.x;
                _data.state = SlingshotState.Drawing;
                guide.gameObject.SetActive(true);
            }
        }
        else if (_data.state == SlingshotState.Drawing)
        {
            if (ChargeInput())
            {
                // Grows by _velocityGain per second and is clamped at velocityRange.y, e.g. with
                // range (5, 15) and gain 10 the draw is full after one second.
                _data.velocity += _velocityGain * Time.deltaTime;
                if (_data.velocity > velocityRange.y)
                {
                    _data.velocity = velocityRange.y;
                }

                Nut nut = _activeNuts[_data.currentIndex];
                nut.transform.position = nutBone.transform.position + fireOffset;

                // The same value is passed for both axes, matching SetDynamic below, where it
                // becomes equal horizontal and vertical launch speed (a 45-degree launch).
                guide.SetPositions(nut.transform.position.x, nut.transform.position.y, _data.velocity, _data.velocity);
                animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _data.velocity * drawAngleScale, -90.0f, 0.0f);
            }

            if (FireInput())
            {
                if (_fadePrompt)
                {
                    _fadePrompt = false;
                    StartCoroutine(FadePrompt());
                }

                guide.gameObject.SetActive(false);

                Nut nut = _activeNuts[_data.currentIndex];
                Vector3 position = nut.transform.position;
                // Launches from the nut's current x and y at the fixed depth.
                position.z = depth;

                nut.SetDynamic(position, _data.velocity, _data.velocity);
                _data.state = SlingshotState.Firing;

                // The queue shifts: next becomes current, and the tutorial or the generator picks
                // the new next.
                _data.current = _data.next;
                if (_world.type == WorldType.Tutorial)
                {
                    _data.next = _world.tutorial.NutFired(nut, position, _data.velocity);
                }
                else
                {
                    _data.next = _mode.nutProbabilities[_nutGenerator.Generate()].type;
                }

                // Nothing is loaded now; the flying nut keeps its slot until it expires and calls
                // ReleaseNut.
                _data.currentIndex = -1;

                // Update the display (instant change due to new focus)
                _world.gameUI.UpdateNuts(_data.current, _data.next, true);
                _world.UpdateNuts(1);
            }
        }
        else if (_data.state == SlingshotState.Firing)
        {
            // The band relaxes from the drawn velocity at fireSpeed per second; reaching zero
            // starts the recoil timer with the live _fireTimeout.
            _data.velocity -= fireSpeed * Time.deltaTime;
            if (_data.velocity < 0.0f)
            {
                _data.velocity = 0.0f;
                _data.state = SlingshotState.Recoiling;
                _data.recoil = _fireTimeout;
            }

            animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _data.velocity * drawAngleScale, -90.0f, 0.0f);
        }
        else if (_data.state == SlingshotState.Recoiling)
        {
            _data.recoil -= Time.deltaTime;
            if (_data.recoil < 0.0f)
            {
                // Stays in Recoiling while every slot holds a nut still flying or expiring, and
                // spawns as soon as one is freed.
                if (_activeCount < SlingshotData.MaxNuts)
                {
                    _data.state = SlingshotState.Idle;
                    _data.currentIndex = SpawnNut(_data.current);
                    _data.recoil = 0.0f;
                    if (!_enabled)
                    {
                        // Spawned hidden while disabled; SetEnabled(true) shows it again.
                        _activeNuts[_data.currentIndex].gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    private void Awake()
    {
        // Slots are allocated here so Reset and Reload can index them.
        _activeNuts = new Nut[SlingshotData.MaxNuts];
        _activeCount = 0;
        _enabled = true;
        _velocityGain = velocityGain;
        _fireTimeout = fireTimeout;

        if (guide != null) guide.gameObject.SetActive(false);

        inputAction.Enable();
    }
}
