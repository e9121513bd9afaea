/*
 * Holds static, process-wide platform state: input flags and controller type, default quality,
 * fullscreen switching, the achievement table, the current account, and the handlers told about
 * authentication and completed achievements. SetAchievements must run before Authenticate, the
 * Report methods or ResetAchievements, since they all index _Achievements. Authenticate goes
 * through the local path, which creates a Local account, loads each achievement's local state and
 * returns the setup step still needed. Game results flow from ReportGame into achievement
 * progress, Steam stats and leaderboard posts, chosen by the account type.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;

public class Platform
{
    /// <summary>
    /// These flags are plain static fields shared across the process; in this class only
    /// ConfigureGamepad and HandleDeviceChange change the gamepad flags and ActiveControllerType.
    /// </summary>
    public static bool StorageFile = true;
    public static bool HasTouchInput = false;
    public static bool HasGamepadInput = false;
    public static bool HasSteamInput = false;
    public static bool HasUnityGamepadInput = false;
    public static bool HasGamepadDisconnected = false;
    public static ControllerType ActiveControllerType = ControllerType.Default;

    public static bool IsDesktopPlatform()
    {
        return true;
    }

    public static bool IsWebPlatform()
    {
        return false;
    }

    public static bool IsMobilePlatform()
    {
        return Application.isMobilePlatform;
    }

    public static bool IsAndroidPlatform()
    {
        return false;
    }
    
    public static bool HasSelectionInput()
    {
        // True with a configured gamepad, or whenever the Input System reports a current mouse.
        if (HasGamepadInput) return true;
        return Mouse.current != null;
    }
    
    public static string BuildString()
    {
        // Puts a leading v and a trailing d around the application version, so version 1.4 gives
        // v1.4d.
        return string.Format("v{0}d", Application.version);
    }

    public static QualityLevel DefaultQuality()
    {
        int mem_size     = SystemInfo.systemMemorySize;
        int gfx_mem_size = SystemInfo.graphicsMemorySize;
        int processors   = SystemInfo.processorCount;
        int frequency    = SystemInfo.processorFrequency;
        
        // Each of the four hardware figures scores 1 below its threshold and 2 at or above it, so
        // the total runs from 4 to 8; Unity reports memory in MB and frequency in MHz.
        int score = 0;
        
        score += mem_size     < 2048 ? 1 : 2;
        score += gfx_mem_size < 512  ? 1 : 2;
        score += processors   < 4    ? 1 : 2;
        score += frequency    < 2000 ? 1 : 2;
        
        Debug.Log(string.Format("SCORE={0} [{1} {2} {3} {4}]",score,mem_size,gfx_mem_size,processors,frequency));
        
        // High needs 7 or 8, that is at most one figure below its threshold: 8192 MB RAM, 2048 MB
        // video memory and 8 cores at 1800 MHz score 2+2+2+1 = 7, giving High.
        if (score <= 6)
        {
            return QualityLevel.Medium;
        }
        
        return QualityLevel.High;
    }

    public static void ConfigureGamepad()
    {
        // Register for disconnects/reconnect events
        if (!_HasInputEvent)
        {
            // _HasInputEvent makes the subscription happen once, since HandleDeviceChange calls
            // back into this method on every added or reconnected device.
            InputSystem.onDeviceChange += HandleDeviceChange;
            _HasInputEvent = true;
        }

        // With no current gamepad the flags keep their old values; nothing is reset to false here.
        if (Gamepad.current == null) return;
        HasGamepadInput = true;
        HasUnityGamepadInput = true;
        ActiveControllerType = ControllerType.Default;
        // DualShockGamepad is checked before XInputController; any other gamepad keeps
        // ControllerType.Default.
        if (Gamepad.current is DualShockGamepad)
        {
            ActiveControllerType = ControllerType.PlayStation;
            return;
        }
        if (Gamepad.current is XInputController)
        {
            ActiveControllerType = ControllerType.XBox;
        }
    }
    
    public static bool CanQuit()
    {
        return true;
    }
    
    public static void Quit()
    {
        Application.Quit();
    }

    public static void SetFullScreen(bool fullscreen)
    {
        if (fullscreen)
        {
            // Fullscreen uses the width and height of Screen.currentResolution; leaving fullscreen
            // only clears the flag.
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        }
        else
        {
            Screen.fullScreen = false;
        }
    }

    // Achievements
    
    public static void SetAchievements(AchievementDefinition[] definitions)
    {
        // Only the first call builds the table; later calls are ignored, even with different
        // definitions.
        if (_Achievements != null) return;
        
        // A count mismatch only logs a warning; the table still gets one entry per definition,
        // indexed by the enum's number.
        if (definitions.Length != (int)AchievementType.Count)
        {
            Debug.LogWarning("Mismatch between achievement count and enum");
        }

        _Achievements = new Achievement[definitions.Length];
        for (int i = 0; i < definitions.Length; ++i)
        {
            // Each entry's id string is its index padded to two digits, so index 7 gives 07, and
            // its type is the enum value with that number.
            _Achievements[i] = new Achievement((AchievementType)i, i.ToString("D2"), definitions[i]);
        }
    }

    public static void ClearHandlers()
    {
        // Only the callbacks stop; the account and the achievement table stay as they are.
        _AuthenticationHandler = null;
        _AchievementHandler = null;
    }
    
    public static void SetAuthenticationHandler(IAuthenticationHandler handler)
    {
        _AuthenticationHandler = handler;
    }

    public static void SetAchievementHandler(IAchievementHandler handler)
    {
        _AchievementHandler = handler;
    }
    
    public static Achievement[] AchievementsCopy()
    {
        // Returns a new array of the same entries, so callers can reorder or replace items without
        // changing _Achievements; SetAchievements must already have run.
        var array = new Achievement[_Achievements.Length];
        System.Array.Copy(_Achievements, array, _Achievements.Length);
        return array;
    }
    
    // Authentication

    public static Account CurrentAccount()
    {
        return _Account;
    }
    
    public static AuthenticationResult Authenticate()
    {
        return AuthenticateLocal();
    }

    public static void SetDisplayName(string name)
    {
        // Needs an account from Authenticate; the handler is notified again so it sees the new
        // name.
        _Account.SetName(name);
        if (_AuthenticationHandler != null)
        {
            _AuthenticationHandler.AuthenticationCompleted(_Account);
        }
    }
    
    // Achievements

    public static void ResetAchievements()
    {
        for (int i = 0; i < _Achievements.Length; ++i)
        {
            // Needs both the table and an account, since each reset takes the current account
            // type.
            _Achievements[i].Reset(_Account.Type, true);
        }
    }
    
    public static bool ReportAchievement(AchievementType type, bool flush)
    {
        // The enum value indexes the table directly, so SetAchievements must have supplied at
        // least that many definitions.
        var achievement = _Achievements[(int)type];
        if (achievement.SetCompleted(_Account.Type, flush))
        {
            if (_AchievementHandler != null)
            {
                // PlayStore and Steam accounts get no handler callback here; other account types
                // get one whenever SetCompleted returns true.
                if (_Account.Type != AccountType.PlayStore && _Account.Type != AccountType.Steam)
                {
                    _AchievementHandler.AchievementCompleted(achievement);
                }
            }
            return true;
        }
        
        return false;
    }
    
    public static bool ReportAchievementIncrement(AchievementType type, int increment)
    {
        var achievement = _Achievements[(int)type];
        if (achievement.IncrementProgress(_Account.Type, increment, true))
        {
            // A change in progress alone still returns true, but the handler is called only when
            // IsCompleted also holds, with the same PlayStore and Steam exclusion.
            if (achievement.IsCompleted && _AchievementHandler != null)
            {
                if (_Account.Type != AccountType.PlayStore && _Account.Type != AccountType.Steam)
                {
                    _AchievementHandler.AchievementCompleted(achievement);
                }
            }
            return true;
        }
        
        return false;
    }
    
    // Score/goals
    
    public static void ReportScore(int prev, int cur)
    {
        // Each threshold fires only when this score crosses it: prev 150 and cur 520 report
        // Score200 and Score500 but not Score100.
        if (prev < 100 && cur >= 100)
        {
            ReportAchievement(AchievementType.Score100, true);
        }
        if (prev < 200 && cur >= 200)
        {
            ReportAchievement(AchievementType.Score200, true);            
        }
        if (prev < 500 && cur >= 500)
        {
            ReportAchievement(AchievementType.Score500, true);            
        }
    }
    
    // Update per-game and global achievements, stats, and leaderboards
    public static void ReportGame(int nut_count, int parachute_count, bool custom_theme, HighScore score, string leaderboard_name, bool share_scores)
    {
        bool changed = false;
        // The non-short-circuit |= runs every report even once changed is true, and keeps whether
        // any of them changed anything.
        changed |= ReportAchievementIncrement(AchievementType.Slinger, nut_count);
        changed |= ReportAchievementIncrement(AchievementType.Nutty, nut_count);
        if (custom_theme)
        {
            changed |= ReportAchievement(AchievementType.Stylist, false);
        }
        changed |= ReportAchievementIncrement(AchievementType.SharpShooter, parachute_count);
        changed |= ReportAchievementIncrement(AchievementType.AntiAir, parachute_count);
        changed |= ReportAchievement(AchievementType.ThatsNuts, false);
        if (_Account.Type == AccountType.Steam)
        {
            changed |= SteamManager.IncrementStat(SteamStatType.Nuts, nut_count);
            changed |= SteamManager.IncrementStat(SteamStatType.Parachutes, parachute_count);
            // Steam stats are committed only when an achievement or stat actually changed.
            if (changed)
            {
                SteamManager.CommitStats();
            }
        }
        
        // Achievements and stats update whatever the consent; only leaderboard posting depends on
        // share_scores, and a Local account posts nowhere.
        if (!share_scores) return;
        if (_Account.Type == AccountType.PlayStore)
        {
            Social.ReportScore(score.score, leaderboard_name, CallbackLeaderboard);
        }
        else if (_Account.Type == AccountType.GameCenter)
        {
            Social.ReportScore(score.score, leaderboard_name, CallbackLeaderboard);
        }
        else if (_Account.Type == AccountType.Steam)
        {
            SteamManager.PostScore(leaderboard_name, score.score);
        }
    }
    
    // Time
    public static DateTime ConvertTime(DateTime utc_time)
    {
        // The offset is worked out once and cached; on mobile it is zero so times stay in UTC,
        // while elsewhere a machine at UTC+2 adds two hours.
        if (!_HasTimeDelta)
        {
            if (IsMobilePlatform())
            {
                _TimeDelta = TimeSpan.Zero;
            }
            else
            {
                _TimeDelta = DateTime.Now - DateTime.UtcNow;
            }
            _HasTimeDelta = true;
        }
        
        return utc_time + _TimeDelta;        
    }

    public static DateTime ConvertTimestamp(int time_stamp)
    {
        // Unix seconds become a UTC DateTime first, then get shifted by the cached offset.
        return ConvertTime(DateTimeOffset.FromUnixTimeSeconds(time_stamp).UtcDateTime);
    }
    
    // Steam    
    public static void OnLoadAchievementsSteam(SteamStat[] stats)
    {
        for (int i = 0; i < _Achievements.Length; ++i)
        {
            _Achievements[i].LoadSteam(stats);
        }
    }
    
    // Authentication
    
    private static void OnAuthenticateSocial(bool success)
    {
        Debug.Log("Authentication for social user result = <" + success.ToString() + ">");
        if (success)
        {
            // On success the social user is attached to the account and achievement state is
            // requested asynchronously; OnLoadAchievementsSocial merges it.
            _Account.SetSocialUser(Social.localUser);
            Social.LoadAchievements(OnLoadAchievementsSocial);
            if (_AuthenticationHandler != null)
            {
                _AuthenticationHandler.AuthenticationCompleted(_Account);
            }
        }
        else
        {
            Debug.Log("Failed to authenticate, switching to local user");
            // Clearing the account makes AuthenticateLocal create a new Local account instead of
            // reusing the Game Center one.
            _Account = null;
            AuthenticateLocal();
        }
    }
    
    private static void OnLoadAchievementsSocial(IAchievement[] achievements)
    {
        var time = Time.realtimeSinceStartup;
        for (int i = 0; i < achievements.Length; ++i)
        {
            var achievement = achievements[i];
            bool found = false;
            // A linear search matches each reported achievement by id, so the cost is reports
            // times table size, which the timing log below measures.
            for (int j = 0; j < _Achievements.Length; ++j)
            {
                if (_Achievements[j].MatchesID(achievement.id))
                {
                    _Achievements[j].LoadSocial(achievement);
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                // Ids missing from the table are logged and skipped, so the load does not fail.
                Debug.LogWarning("No achievement <" + achievement.id + "> in list.");
            }
        }
        time = Time.realtimeSinceStartup - time;
        Debug.Log("Loaded Achievements in " + time.ToString() + " seconds");
    }

    private static void CallbackLeaderboard(bool success)
    {
        Debug.Log("Updated platform leaderboard with result  = <" + success.ToString() + ">");
    }

    private static AuthenticationResult AuthenticateLocal()
    {
        // An existing account is reused, so a repeat call keeps the same account and name.
        if (_Account == null)
        {
            _Account = new Account(AccountType.Local);
        }
        // The handler is notified before achievement state loads and before the result is decided.
        if (_AuthenticationHandler != null)
        {
            _AuthenticationHandler.AuthenticationCompleted(_Account);
        }

        for (int i = 0; i < _Achievements.Length; ++i)
        {
            _Achievements[i].LoadLocal();
        }
        
        var result = AuthenticationResult.Complete;
        // Name takes priority: an account with no name returns Name even if score-sharing consent
        // is also missing.
        if (!_Account.HasName)
        {
            result = AuthenticationResult.Name; 
        }
        else if (!Settings.Instance.ShareScoresConsent)
        {
            result = AuthenticationResult.ScoreSharing;
        }
            
        Debug.Log("Authentication for local user result = <true>");
        return result;
    }
    
    private static AuthenticationResult AuthenticatePlayGames()
    {
        if (_Account == null)
        {
            _Account = new Account(AccountType.PlayStore);
        }
        // Creates a PlayStore account without authenticating anything, logs a warning, and then
        // reports only the consent state.
        Debug.LogWarning("Attempted Play Games auth on non-Android device");
        
        if (!Settings.Instance.ShareScoresConsent)
        {
            return AuthenticationResult.ScoreSharing;
        }
        
        return AuthenticationResult.Complete;
    }
    
    private static AuthenticationResult AuthenticateGameCenter()
    {
        if (_Account == null)
        {
            _Account = new Account(AccountType.GameCenter);
        }
        // Authentication is started only for an unauthenticated account; the outcome arrives later
        // through OnAuthenticateSocial, so the returned value reflects only consent.
        if (!_Account.Authenticated)
        {
            Debug.Log("Attempting authentication with Game Center user");
            Social.localUser.Authenticate(OnAuthenticateSocial);
        }
        else if (_AuthenticationHandler != null)
        {
            _AuthenticationHandler.AuthenticationCompleted(_Account);
        }

        if (!Settings.Instance.ShareScoresConsent)
        {
            return AuthenticationResult.ScoreSharing;
        }
        
        return AuthenticationResult.Complete;
    }

    private static AuthenticationResult AuthenticateSteam()
    {
        if (_Account == null)
        {
            _Account = new Account(AccountType.Steam);
        }
        if (!_Account.Authenticated)
        {
            Debug.Log("Attempting authentication with Steam user");
            // On Steam failure the account is replaced with a Local one through AuthenticateLocal,
            // but the consent check below still decides the result.
            if (!SteamManager.Authenticate(_Account))
            {
                Debug.Log("Failed to authenticate, switching to local user");
                _Account = null;
                AuthenticateLocal();
            }
            else
            {
                Debug.Log("Successfully authenticated with Steam");
            }
        }
        else if (_AuthenticationHandler != null)
        {
            _AuthenticationHandler.AuthenticationCompleted(_Account);
        }
        
        if (!Settings.Instance.ShareScoresConsent)
        {
            return AuthenticationResult.ScoreSharing;
        }
        
        return AuthenticationResult.Complete;
    }
    
    private static void HandleDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // The device argument is not inspected: any add or reconnect makes ConfigureGamepad reread
        // Gamepad.current, any disconnect sets the flag, and other kinds of change are ignored.
        if (change == InputDeviceChange.Added || change == InputDeviceChange.Reconnected)
        {
            ConfigureGamepad();
            HasGamepadDisconnected = false;
        }
        else if (change == InputDeviceChange.Disconnected)
        {
            HasGamepadDisconnected = true;
        }
    }
    
    /// <summary>
    /// _Achievements is indexed by AchievementType and built once by SetAchievements; _Account
    /// stays null until an authentication path creates it.
    /// </summary>
    private static Achievement[]        _Achievements;
    private static IAchievementHandler  _AchievementHandler;
    private static IAuthenticationHandler _AuthenticationHandler;
    private static Account              _Account;
    /// <summary>
    /// _HasTimeDelta guards the one-time computation of _TimeDelta in ConvertTime; _HasInputEvent
    /// guards the single onDeviceChange subscription.
    /// </summary>
    private static bool                 _HasTimeDelta = false;
    private static TimeSpan             _TimeDelta;
    private static bool                 _HasInputEvent = false;
}
