/*
 * Plain data containers for upgrades, UI cards, input actions and input state, encyclopedia
 * entries, spawn probabilities, menu pages, pulse frames, achievements and stats. Structs marked
 * [System.Serializable] can be edited in Unity's inspector when used as serialized fields.
 * SteamInputState and SteamStat lack the attribute, so Unity does not serialize them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Pairs an upgrade with its object. As a struct, a copy read out of an array does not write
/// changes back to that array.
/// </summary>
[System.Serializable]
public struct SlingshotUpgrade
{
    public UpgradeType type;
    public GameObject obj;
};

[System.Serializable]
public struct ObstacleUpgrade 
{
    public UpgradeType type;
    public Mesh mesh;
    public float duration;
    public float scale;
};

[System.Serializable]
public struct Card
{
    public GameObject gameObject;
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public Image[] borders;
    public Image cover;
};

[System.Serializable]
public struct SteamInputAction
{
    public string name;
    public ActionSetType actionSet;
    public Sprite[] prompts;
    public bool repeatable;
};

public struct SteamInputState
{
    public float time;
    public int count;
    public bool blocked;    // Unable to fire, change direction 
};

[System.Serializable]
public struct NutopediaEntry
{
    public Sprite image;
    public Sprite preview;
    public string name;
    public string description;
    public int points;

};

[System.Serializable]
public struct ArrowState
{
    public Vector3 position;
    public ArrowType type;
};

/// <summary>
/// Both probability structs hold a bare float, and nothing here limits its range or requires a set
/// of entries to sum to one.
/// </summary>
[System.Serializable]
public struct PowerupProbability
{
    public PowerupType type;
    public float probability;

};

[System.Serializable]
public struct NutProbability
{
    public NutType type;
    public float probability;

};

[System.Serializable]
public struct MainMenuUIPage
{
    public string name;
    public PageUI pageUI;
    public GameObject initialSelection;
    public GameObject lastSelection;
    public bool    orientable;
}; 

[System.Serializable]
public struct HintInfo
{
    public string hint;
    public bool   auto;
};

/// <summary>
/// Each frame pairs a scale with a time.
/// </summary>
[System.Serializable]
public struct PulseFrame
{
    public float scale;
    public float time;
};

[System.Serializable]
public struct AchievementDefinition
{
    public string title;
    public string description;
    public int increments;
    public Sprite imageComplete;
    public Sprite imageIncomplete;
    public Color color;
    public string android;
    public string ios;
    public string steam;
    public string steamStat;
};

public struct SteamStat
{
    public string name;
    public int value;
};
