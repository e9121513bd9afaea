// The game's data, as the scenes' inspectors would hold it: modes, upgrades, themes, achievements and nutopedia entries.
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class GameData
{
    public GameMode[] modes;
    public Upgrade[] upgrades;
    public float[] upgradeProbabilities;
    public float[] starterProbabilities;
    public int[] upgradeRerolls;
    public int[] upgradeBonus;
    public float upgradeTimeout;
    public Theme[] themes;
    public AchievementDefinition[] achievements;
    public NutopediaEntry[] nuts;
    public NutopediaEntry[] critters;
    public NutopediaEntry[] powerups;
    public string[] shareDescriptions;
    public HintInfo[] hints;

    public static GameData Load()
    {
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameData.json"));
        return JsonUtility.FromJson<GameData>(json);
    }
}
