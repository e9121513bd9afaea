using UnityEngine;

// Rules of one way to play (Endless, Scavenger), set up in the World inspector.
[System.Serializable]
public class GameMode {
  // Description.
  [Header("Description")]
  public string name;
  public string label;
  public string description;
  public Sprite[] previews;

  // Rules.
  [Header("Rules")]
  public bool enableMoney;
  public bool enableRounds;

  // Leaderboards, one per AccountType.
  [Header("Leaderboards")]
  public string[] leaderboardNames;

  // Nuts.
  [Header("Nuts")]
  public NutProbability[] nutProbabilities;

  // Powerups.
  [Header("Powerups")]
  public PowerupProbability[] powerupProbabilities;
  public Vector2 powerupSpawnTimeout;
  public float powerupSpawnProbability;
  public Vector2 powerupSpawnIncrease;
  public Vector2 powerupSpawnX;
  public Vector2 powerupSpawnY;

  // Gold coins.
  [Header("Gold")]
  public Vector2 powerupGoldTimeout;
  public float powerupGoldProbability;
  public float powerupGoldDistribution;
  public int powerupGoldMaxBonus;
}
