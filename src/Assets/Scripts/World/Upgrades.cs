/*
 * Tracks the upgrades a player holds, the pool still on offer, and the contents and prices of the
 * shop slots. Upgrade and UpgradePrice hold designer-set data, and UpgradesData carries the
 * persisted state, which Configure takes from save data for regular worlds. Configure must run
 * before any other call, since every method reads _world and _data. Reset clears all state. Reload
 * rebuilds the pools and effects from the stored list. AddUpgrade records a pick and may reprice
 * the shop. Generate refills the shop slots from the pools by weighted rarity.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering.Universal.Internal;

[System.Serializable]
public class Upgrade
{
    [Header("Info")]
    public UpgradeType type; // Upgrade type
    public UpgradeRarity rarity; // Upgrade rarity
    public UpgradeCategory[] categories; // Categories associated with this upgrades
    public Sprite image; // Image to use
    public Sprite effect; // Effect to use for particle system
    public AudioClip clip; // Audo clip to play
    public string name; // Upgrade name
    public string description; // Upgrade description
    public bool unique; // Unique upgrade, disable from pool when selcted

    [Header("Cost")]
    public UpgradePrice price; // Coins or lifes

    [Header("Consumable")]
    public int lives; // Extra lives
    public int coins; // Extra coins
    public int points; // Extra points
}

[System.Serializable]
public class UpgradePrice : IJSONWriteable, IJSONReadable
{
    public int coins;
    public int lifes;
    public bool allowCoin;
    public bool allowLife;
    
    /// <summary>
    /// Checks if this should write a JSON
    /// </summary>
    /// <returns>True if should write JSON</returns>
    public bool ShouldWriteJSON()
    {
        return true;
    }

    /// <summary>
    /// Writes JSON data
    /// </summary>
    /// <param name="writer">Writer to use</param>
    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("coins", coins);
        writer.KeyValue("lifes", lifes);
        writer.KeyValue("allowCoin", allowCoin);
        writer.KeyValue("allowLife", allowLife);
    }
    
    /// <summary>
    /// Reads JSON data
    /// </summary>
    /// <param name="reader">Reader to use</param>
    /// <returns>True if successful</returns>
    public bool ReadJSON(JSONReader reader)
    {
        // Reads the four fields in the same order and under the same key names that WriteJSON
        // uses, returning false at the first one the reader rejects; the third argument is the
        // default handed to the reader.
        if (!reader.KeyValue("coins", out coins, 0))
        {
            return false;
        }
        
        if (!reader.KeyValue("lifes", out lifes, 0))
        {
            return false;
        }
        
        if (!reader.KeyValue("allowCoin", out allowCoin, false))
        {
            return false;
        }

        if (!reader.KeyValue("allowLife", out allowLife, false))
        {
            return false;
        }

        return true;
    }
}

public class Upgrades
{
    private World _world;
    private UpgradesData _data;
    
    private Upgrade[] _upgrades;    
    /// <summary>
    /// Row r holds the upgrade indices of rarity r. Only the first _availableUpgradeCounts[r]
    /// entries are valid, and removals swap in the last entry, so the order carries no meaning.
    /// </summary>
    private int[,] _availableUpgrades; // Available upgrades (not collected)
    private int[] _availableUpgradeCounts; // Number of available upgrades
    /// <summary>
    /// A per-call copy of the pools, filtered by shop type, which Generate shrinks as it picks so a
    /// single shop does not offer the same unique upgrade twice.
    /// </summary>
    private int[,] _generateUpgrades; // Scratch memory for generation
    private int[] _generateUpgradeCounts; // Scratch memory for generation
    /// <summary>
    /// Count of taken unique upgrades per category, raised in UpdateAvailability.
    /// </summary>
    private int[] _categories;
    /// <summary>
    /// Number of entries in use at the front of _upgrades and _data.upgrades; AddUpgrade appends at
    /// this index.
    /// </summary>
    private int _activeCount;
    
    public UpgradeType[] ShopUpgrades => _data.shopUpgrades;
    public UpgradePrice[] Prices => _data.shopPrices;
    public Upgrade[] Active => _upgrades;
    public int NumActive => _activeCount;
    public int[] Categories => _categories;

    /// <summary>
    /// Upgrades constructor
    /// </summary>
    public Upgrades()
    {
        // Every table is sized from an enum's Count member, so each upgrade type value doubles as
        // an array index.
        _upgrades = new Upgrade[(int)UpgradeType.Count];        
        _availableUpgrades = new int[(int)UpgradeRarity.Count, (int)UpgradeType.Count];
        _availableUpgradeCounts = new int[(int)UpgradeRarity.Count];
        _generateUpgrades = new int[(int)UpgradeRarity.Count, (int)UpgradeType.Count];
        _generateUpgradeCounts = new int[(int)UpgradeRarity.Count];
        _categories = new int[(int)UpgradeCategory.Count];
        _activeCount = 0;
    }

    /// <summary>
    /// Configures the upgrades
    /// </summary>
    /// <param name="world">World to use</param>
    public void Configure(World world)
    {
        _world = world;

        // Regular worlds share the saved upgrade state; other world types keep their own, created
        // once and kept across later Configure calls.
        if (_world.type == WorldType.Regular)
        {
            _data = SaveData.Instance.upgrades;
        }
        else if (_data == null)
        {
            _data = new UpgradesData();
        }
    }

    /// <summary>
    /// Resets the upgrades
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < (int)UpgradeRarity.Count; i++)
        {
            _availableUpgradeCounts[i] = 0;
        }
        
        // Index i is both the position in _world.upgrades and the value stored in the pool.
        // UpdateAvailability later removes entries by (int)upgrade.type, so the world list is
        // expected to be in type order.
        for (int i = 0; i < (int)UpgradeType.Count; i++)
        {
            _data.hasUpgrade[i] = 0;
            _data.upgrades[i] = UpgradeType.Invalid;
            int index = (int)_world.upgrades[i].rarity;
            _availableUpgrades[index, _availableUpgradeCounts[index]] = i;
            _availableUpgradeCounts[index]++;
        }

        for (int i = 0; i < _categories.Length; i++)
        {
            _categories[i] = 0;
        }

        for (int i = 0; i < _upgrades.Length; i++)
        {
            _upgrades[i] = null;
        }

        // Every shop slot is emptied, so Generate has to run again to fill them.
        for (int i = 0; i < _data.shopUpgrades.Length; i++)
        {
            _data.shopUpgrades[i] = UpgradeType.Invalid;
            _data.shopPrices[i].coins = 0;
            _data.shopPrices[i].lifes = 0;
            _data.shopPrices[i].allowCoin = false;
            _data.shopPrices[i].allowLife = false;
        }

        _activeCount = 0;
    }

    /// <summary>
    /// Reloads from data file
    /// </summary>
    public void Reload()
    {
        for (int i = 0; i < (int)UpgradeRarity.Count; i++)
        {
            _availableUpgradeCounts[i] = 0;
        }
        
        for (int i = 0; i < (int)UpgradeType.Count; i++)
        {
            int index = (int)_world.upgrades[i].rarity;
            _availableUpgrades[index, _availableUpgradeCounts[index]] = i;
            _availableUpgradeCounts[index]++;
        }

        for (int i = 0; i < _categories.Length; i++)
        {
            _categories[i] = 0;
        }

        for (int i = 0; i < _upgrades.Length; i++)
        {
            _upgrades[i] = null;
        }

        _activeCount = 0;
        
        // Replays the saved picks in order and stops at the first Invalid entry, since AddUpgrade
        // packs them from the front; hasUpgrade and the shop slots are left as stored.
        for (int i = 0; i < (int)UpgradeType.Count; i++)
        {
            if (_data.upgrades[i] == UpgradeType.Invalid)
            {
                break;
            }

            _upgrades[i] = _world.upgrades[(int)_data.upgrades[i]];
            _activeCount++;

            UpdateAvailability(_upgrades[i]);
            ApplyUpgrade(_upgrades[i]);
        }
    }

    /// <summary>
    /// Has an upgrade been selected already
    /// </summary>
    /// <param name="type">Upgrade type to check</param>
    /// <returns>True if selected</returns>
    public bool HasUpgrade(UpgradeType type)
    {
        // hasUpgrade counts every pick, non-unique ones included, so this also reports consumables
        // that were taken.
        return _data.hasUpgrade[(int)type] > 0;
    }
    
    /// <summary>
    /// Adds an upgrade
    /// </summary>
    /// <param name="upgrade">Upgrade to add</param>
    /// <param name="shop_index">Shop upgrade index</param>
    /// <returns>True if upgrade refreshes, false otherwise</returns>
    public bool AddUpgrade(Upgrade upgrade, int shop_index)
    {
        // A negative shop_index means the upgrade did not come from a shop slot; otherwise that
        // slot is emptied.
        if (shop_index >= 0)
        {
            _data.shopUpgrades[shop_index] = UpgradeType.Invalid;
            _data.shopPrices[shop_index].coins = 0;
            _data.shopPrices[shop_index].lifes = 0;
            _data.shopPrices[shop_index].allowCoin = false;
            _data.shopPrices[shop_index].allowLife = false;
        }

        _data.hasUpgrade[(int)upgrade.type]++;

        // Non-unique upgrades are only counted: they stay in the pool, take no active slot and
        // apply no effect here.
        if (upgrade.unique == false)
        {
            return false;
        }

        _data.upgrades[_activeCount] = upgrade.type;
        _upgrades[_activeCount] = upgrade;
        _activeCount++;
        
        UpdateAvailability(upgrade);
        ApplyUpgrade(upgrade);

        // Card or pin adjust price
        if (upgrade.type != UpgradeType.CreditCard && upgrade.type != UpgradeType.SafetyPin)
        {
            return false;
        }

        // Reprices the slots still on offer from each upgrade's base price. The safety pin makes
        // life-priced items cost no coins. The credit card cuts coins to 80 percent, truncated, so
        // a base of 25 becomes 20. Returning true tells the caller the shop prices changed.
        for (int i = 0; i < _data.shopUpgrades.Length; i++)
        {
            if (_data.shopUpgrades[i] == UpgradeType.Invalid)
            {
                continue;
            }
            
            Upgrade shopUpgrade = _world.upgrades[(int)_data.shopUpgrades[i]];

            if (upgrade.type == UpgradeType.SafetyPin)
            {
                if (shopUpgrade.price.allowLife == false)
                {
                    continue;
                }

                _data.shopPrices[i].coins = 0;
                _data.shopPrices[i].lifes = shopUpgrade.price.lifes;
                _data.shopPrices[i].allowLife = true;
            }
            else if (upgrade.type == UpgradeType.CreditCard)
            {
                _data.shopPrices[i].coins = (int)(shopUpgrade.price.coins * 0.8f);
            }
        }

        return true;
    }
    
    /// <summary>
    /// Generates upgrades for shop
    /// </summary>
    /// <param name="type">Type of shop</param>
    /// <param name="rarities">Rarities to use per upgrade</param>
    public void Generate(ShopType type, float[] rarities)
    {
        // Copies each rarity pool into the scratch table, keeping only unique upgrades for the
        // regular shop and every available upgrade for other shop types.
        for (int i = 0; i < (int)UpgradeRarity.Count; i++)
        {
            _generateUpgradeCounts[i] = 0;

            for (int j = 0; j < _availableUpgradeCounts[i]; j++)
            {
                // The regular shop only offers unique upgrades
                if (type != ShopType.Regular || _world.upgrades[_availableUpgrades[i, j]].unique)
                {
                    _generateUpgrades[i, _generateUpgradeCounts[i]++] = _availableUpgrades[i, j];
                }
            }
        }

        if (type == ShopType.Regular)
        {
            // Regular shop prices are recomputed per slot below; other shop types leave prices
            // untouched.
            for (int i = 0; i < _data.shopPrices.Length; i++)
            {
                _data.shopPrices[i].coins = 0;
                _data.shopPrices[i].lifes = 0;
            }
        }

        for (int i = 0; i < _data.shopUpgrades.Length; i++)
        {
            // rarities holds cumulative thresholds, and only its first two entries are read: with
            // {0.6, 0.9}, a roll of 0.7 gives rarity 1 and a roll of 0.95 gives rarity 2.
            float compare = Random.value;

            int rarityType = 0;

            if (compare <= rarities[rarityType])
            {
                rarityType = 0;
            }
            else if (compare <= rarities[rarityType + 1])
            {
                rarityType = 1;
            }
            else
            {
                rarityType = 2;
            }

            // An empty rarity falls back to the next lower one. When even rarity 0 has nothing
            // left, this slot and all later ones are set to Invalid and generation stops.
            while (_generateUpgradeCounts[rarityType] == 0)
            {
                if (rarityType == 0)
                {
                    for (int j = i; j < _data.shopUpgrades.Length; j++)
                    {
                        _data.shopUpgrades[j] = UpgradeType.Invalid;
                    }

                    return;
                }
                
                rarityType--;
            }

            int count = _generateUpgradeCounts[rarityType];
            int randomIndex = Random.Range(0, count);
            int randomUpgradeIndex = _generateUpgrades[rarityType, randomIndex];
            Upgrade upgrade = _world.upgrades[randomUpgradeIndex];

            if (type == ShopType.Regular)
            {
                while (upgrade.unique == false)
                {
                    randomIndex = Random.Range(0, count);
                    randomUpgradeIndex = _generateUpgrades[rarityType, randomIndex];
                    upgrade = _world.upgrades[randomUpgradeIndex];
                }
            }
            
            _data.shopUpgrades[i] = upgrade.type;

            // Swap-remove: the last candidate moves into the picked spot and the count shrinks, so
            // later slots cannot draw the same unique upgrade. count was read before the
            // decrement, so count - 1 is the last entry. Non-unique picks stay and may repeat.
            if (upgrade.unique)
            {
                _generateUpgradeCounts[rarityType]--;
                _generateUpgrades[rarityType, randomIndex] = _generateUpgrades[rarityType, count - 1];
            }

            if (type != ShopType.Regular)
            {
                continue;
            }

            // Regular shop pricing: coins drop to 80 percent, truncated, once the credit card is
            // owned (15 becomes 12), and any item that also allows lives costs no coins once the
            // safety pin is owned.
            float discount = 1f;

            if (_data.hasUpgrade[(int)UpgradeType.CreditCard] > 0)
            {
                discount = 0.8f;
            }

            if (upgrade.price.allowCoin)
            {
                _data.shopPrices[i].coins = (int)(upgrade.price.coins * discount);
                _data.shopPrices[i].allowCoin = true;
            }
            else
            {
                _data.shopPrices[i].coins = 0;
                _data.shopPrices[i].allowCoin = false;
            }
                
            if (upgrade.price.allowLife)
            {
                _data.shopPrices[i].lifes = upgrade.price.lifes;
                _data.shopPrices[i].allowLife = true;

                if (_data.hasUpgrade[(int)UpgradeType.SafetyPin] > 0)
                {
                    _data.shopPrices[i].coins = 0;
                }
            }
            else
            {
                _data.shopPrices[i].lifes = 0;
                _data.shopPrices[i].allowLife = false;
            }
        }
    }

    /// <summary>
    /// Updates upgrade availability
    /// </summary>
    /// <param name="upgrade">Upgrade taken</param>
    private void UpdateAvailability(Upgrade upgrade)
    {
        for (int i = 0; i < upgrade.categories.Length; i++)
        {
            _categories[(int)upgrade.categories[i]]++;
        }
        
        // Removes the upgrade from its rarity pool by overwriting its entry with the last valid
        // one and shrinking the count, which changes the pool's order.
        int rarityIndex = (int)upgrade.rarity;
        int availableCount = _availableUpgradeCounts[rarityIndex];

        for (int i = 0; i < availableCount; i++)
        {
            if (_availableUpgrades[rarityIndex, i] != (int)upgrade.type)
            {
                continue;
            }
                
            _availableUpgrades[rarityIndex, i] = _availableUpgrades[rarityIndex, availableCount - 1];
            break;
        }

        _availableUpgradeCounts[rarityIndex]--;
    }

    /// <summary>
    /// Applies selected upgrade effect
    /// </summary>
    /// <param name="upgrade">Upgrade to apply</param>
    private void ApplyUpgrade(Upgrade upgrade)
    {
        // Only these four types change the slingshot here, and each also enables its own upgrade
        // on it; other types have no effect in this method.
        if (upgrade.type == UpgradeType.ExcerciseBall || upgrade.type == UpgradeType.ExcerciseMat)
        {
            _world.slingshot.AddBonusSpeed(3f);
            _world.slingshot.EnableUpgrade(upgrade.type);
        }

        if (upgrade.type == UpgradeType.RubberBand || upgrade.type == UpgradeType.RubberGlove)
        {
            _world.slingshot.AddBonusTimeout(-0.1f);
            _world.slingshot.EnableUpgrade(upgrade.type);
        }
    }
}
