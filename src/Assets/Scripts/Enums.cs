/*
 * Declares the enumerations shared by the game's scripts: object kinds, per-object states, input
 * actions, menu and world states, themes, settings and result codes. Several enums begin with
 * Invalid = -1 and end with Count, so their real members run from 0 to Count - 1 and Count equals
 * how many real members there are.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Count here is 2, the number of real obstacle kinds, and Invalid sits below zero, so it can never
/// match an index from 0 to Count - 1.
/// </summary>
public enum ObstacleType { Invalid = -1, Puddle, Wall, Count }
public enum FoliageType { Grass, Flower }
public enum NutType { Invalid = -1, Acorn, Coconut, Walnut, Pistachio, Count }
/// <summary>
/// The same pattern gives Hamster 0 through Mangolin 7, with Count 8.
/// </summary>
public enum CritterType { Invalid = -1, Hamster, Squirrel, Goose, Chicken, Dog, Grasshopper, Hawk, Mangolin, Count }
public enum PowerupType { Invalid = -1, Life, Death, Clock, Coin, Count }
/// <summary>
/// This enum has no Invalid member, so Life is 0 and Count is 9.
/// </summary>
public enum UpgradeCategory { Life, Clock, Skull, Coins, Walls, Puddles, Explosion, Slingshot, General, Count }
public enum UpgradeRarity { Common, Uncommon, Rare, Count }
public enum SlingshotState { Idle, Drawing, Firing, Recoiling } 
public enum NutState { Static, Dynamic, Expiring }
public enum CritterState { Walking, WalkingDitching, Falling, Jumping, Flying, Rolling, Dying }
public enum PowerupState { Falling, Activated }
public enum ArrowType { Hidden, Static, Bound }
public enum ActionType { MenuUp, MenuDown, MenuLeft, MenuRight, MenuSelect, MenuBack, MenuPageLeft, MenuPageRight, MenuSecondary, MenuTertiary, Fire, Sound, Music, Pause }
public enum ActionSetType { MainMenu, InGame }
public enum ControllerType { Default, XBox, PlayStation }
public enum WorldState { Playing, Paused, Over, Modal, Shop, Upgrade, RoundOver }
public enum WorldType { Regular, Tutorial, Menu }
public enum GameModeType { Endless, Scavenger }
public enum GameUIComponent { Lives, Scoreboard, Nuts, All }
public enum MainMenuUIModal { Name, Share, Reset, Info, Quit, None }
public enum ThemeType { Park, France, Canada, Japan, China, Taiwan, Egypt }
public enum ThemeWeatherType { None, Rainy, Snowy, Flower }
public enum QualityLevel { Low, Medium, High }
public enum SoundLevel { None, Minimal, Full }
public enum ButtonUIPrompt { Never, Indicator, Always } 
public enum TimeStopType { None, Powerup, Pills }
public enum TutorialState { Slingshot, Critter, Walking, Running, Acorn, Coconut, Walnut, Pistachio, Powerup, Coin, Scavenger, Done }
public enum PurchaseResult { Success, Coins, Lives, Unknown }
public enum ShopType { Starter, Regular }
/// <summary>
/// Members take values from 0 upward in declaration order. A new upgrade belongs before Count,
/// which must stay last to equal the number of upgrades, and reordering changes the integer behind
/// every later name.
/// </summary>
public enum UpgradeType 
{
    Invalid = -1,
    Pacemaker,
    Aspirin,
    Stethoscope,
    Heart,
    SuperHeart,
    PocketWatch,
    PillBottle,
    LooseChange,
    MovieTicket,
    Rosary,
    PaperStraw, 
    Talisman, 
    BallCap, 
    DiceBag,
    CreditCard, 
    LuckyCoin, 
    SafetyPin, 
    LotteryTicket,
    ElectricFence,
    SillyPutty, 
    SpareBoards,
    Spire, 
    Thorns,
    DartBoard,
    BananaPeel, 
    BubbleTea, 
    ParkingTicket,
    NutCracker,
    Burrito,
    Firecracker,
    ExcerciseBall, 
    ExcerciseMat,
    RubberBand, 
    RubberGlove, 
    KnittingNeedles, 
    RustySpring, 
    Hankerchief,
    BugSpray,
    Scorecard, 
    Scoreboard,
    /// <summary>
    /// With the members above, this evaluates to 40.
    /// </summary>
    Count
}
/// <summary>
/// This enum has no Invalid member, so ThatsNuts is 0. The group comments only label ranges and do
/// not change any values.
/// </summary>
public enum AchievementType
{
    // Tutorial
    ThatsNuts,
    // Critter Hunt
    Slinger,
    Nutty,
    // Streaks
    SharpShooter,
    AntiAir,
    // Score
    Score100,
    Score200,
    Score500,
    // Obstacle Course
    HotPotato,
    BigBoom,
    // Upgrades
    Sluggish,
    ChickenSandwich,
    Overkill,   
    Robust,
    Timelord,
    Stylist,


    /// <summary>
    /// This evaluates to 16, one past Stylist at 15.
    /// </summary>
    Count
}

public enum GlobalScorePosition { Explicit, Initial, Home }


public enum AccountType { Local, PlayStore, GameCenter, Steam };
public enum AuthenticationResult { Complete, ScoreSharing, Name }
