public class UpgradesData : IJSONWriteable, IJSONReadable
{
    /// <summary>
    /// Per UpgradeType, how many times it was taken.
    /// </summary>
    public int[] hasUpgrade;
    /// <summary>
    /// Unique picks in order, packed from index 0 with Invalid after; Reload stops at the first
    /// Invalid.
    /// </summary>
    public UpgradeType[] upgrades;
    public UpgradeType[] shopUpgrades;
    public UpgradePrice[] shopPrices;
    
    /// <summary>
    /// Read only by the constructor. Changing it later leaves existing arrays at their old size.
    /// </summary>
    public static int ShopSize = 3;
    
    /// <summary>
    /// Upgrade data constructor
    /// </summary>
    public UpgradesData()
    {
        hasUpgrade = new int[(int)UpgradeType.Count];
        upgrades = new UpgradeType[(int)UpgradeType.Count];

        for (int i = 0; i < upgrades.Length; i++)
        {
            upgrades[i] = UpgradeType.Invalid;
        }
        
        shopUpgrades = new UpgradeType[ShopSize];

        for (int i = 0; i < shopUpgrades.Length; i++)
        {
            shopUpgrades[i] = UpgradeType.Invalid    ;
        }

        shopPrices = new UpgradePrice[ShopSize];

        for (int i = 0; i < shopUpgrades.Length; i++)
        {
            shopPrices[i] = new UpgradePrice();
        }
    }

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
        writer.KeyValue("hasUpgrade", hasUpgrade);
        writer.KeyValue("upgrades", upgrades, UpgradeType.Invalid);
        writer.KeyValue("shopUpgrades", shopUpgrades);
        writer.KeyValue("shopPrices", shopPrices);
    }
    
    /// <summary>
    /// Reads JSON data
    /// </summary>
    /// <param name="reader">Reader to use</param>
    /// <returns>True if successful</returns>
    public bool ReadJSON(JSONReader reader)
    {
        // Reads into the arrays built by the constructor and stops at the first key that fails,
        // leaving later arrays as they were.
        if (!reader.KeyValue("hasUpgrade", hasUpgrade))
        {
            return false;
        }
        
        if (!reader.KeyValue("upgrades", upgrades))
        {
            return false;
        }
        
        if (!reader.KeyValue("shopUpgrades", shopUpgrades))
        {
            return false;
        }

        if (!reader.KeyValue("shopPrices", shopPrices))
        {
            return false;
        }

        return true;
    }
}
