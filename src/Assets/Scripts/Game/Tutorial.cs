using UnityEngine;

public class Tutorial : MonoBehaviour
{
    public void Configure(World world) { }
    public void ButtonSkip() { }
    public void ButtonDecline() { }
    public NutType NutFired(Nut nut, Vector3 position, float velocity) { return NutType.Acorn; }
    public void HitGround(Vector3 position, int bounces) { }
    public void NutExpiring() { }
    public void HitCritter() { }
    public void TimeoutCritter() { }
    public void EscapeCritter() { }
    public void ObstacleExpiring() { }
    public void HitPowerup() { }
    public void PowerupExpiring(PowerupType type) { }
}
