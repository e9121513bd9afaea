// Stand-in for the Steamworks integration: Steam is not running, so nothing is open, pressed, authenticated or recorded.
using UnityEngine;

public enum SteamStatType { Nuts, Parachutes }

public static class SteamManager
{
    // Overlay
    public static bool OverlayOpen => false;

    // Input
    public static bool UpdateInput() { return false; }

    public static bool CheckAction(ActionType action, bool repeat) { return false; }

    public static Sprite GetPrompt(ControllerType controller, ActionType action, bool secondary) { return null; }

    public static void SetActionSet(ActionSetType action_set) { }

    // Rich presence
    public static void SetStatusMenu() { }

    public static void SetStatusInGame(string theme, string mode) { }

    public static void SetStatusInGame(string theme, string mode, int round) { }

    // User
    public static bool Authenticate(Account account) { return false; }

    // Stats and leaderboards
    public static bool IncrementStat(SteamStatType stat, int amount) { return false; }

    public static void CommitStats() { }

    public static void PostScore(string leaderboard_name, int score) { }
}
