using UnityEngine;

public class AchievementUI : MonoBehaviour
{
    public void UpdateAchievements() { }
}
