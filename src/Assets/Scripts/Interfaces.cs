using UnityEngine;
using UnityEngine.Events;

// IJSONWriteable and IJSONReadable interfaces respectively allow structs / classes to write / read data to and from JSON
public interface IJSONReadable { bool ReadJSON(JSONReader reader); }
public interface IJSONWriteable 
{ 
    bool ShouldWriteJSON(); 
    void WriteJSON(JSONWriter writer); 
}

public interface IAuthenticationHandler { void AuthenticationCompleted(Account account); }
public interface IScoreboardHandler 
{ 
    void ScoreboardPostFail();
    void ScoreboardPostSuccess(string mode, HighScore[] scores, int page);
    void ScoreboardLoadFail();
    void ScoreboardLoadSuccess(HighScore[] scores, int page);
}
public interface IAchievementHandler { void AchievementCompleted(Achievement achievement); }
