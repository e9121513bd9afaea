using UnityEngine;

public class GameUI : MonoBehaviour
{
    [Header("Components")]
    public ShopUI shop;
    public RoundOverUI roundOver;
    public ScoreUI overScoreUI;
    public ButtonUI soundButton;
    public ButtonUI musicButton;

    public void Configure(World world) { }
    public void SetLives(int lives) { }
    public void UpdateLives(int previous, int lives, bool animate, bool pulse) { }
    public void PulseLife(int index) { }
    public void UpdateScore(int score, bool pulse) { }
    public void UpdateMoney(int money, bool pulse) { }
    public void UpdateMode(GameMode mode, int round) { }
    public void UpdateNuts(NutType current, NutType next, bool animate) { }
    public void ConfigureClock(TimeStopType type) { }
    public void UpdateClock(bool show, float fill) { }
    public void UpdateShopTimer(float fill) { }
    public void PulseUpgrade(Sprite effect) { }
    public void ToggleGameUI(bool show) { }
    public void TogglePauseUI(bool show, bool disconnect) { }
    public void ToggleOverUI(bool show) { }
    public void ToggleShopUI(bool show, bool animated) { }
    public void ToggleRoundOverUI(bool show, bool animated) { }
    public void ToggleUpgradeUI(bool show) { }
    public void SetGameStats(int score, int nuts, float time, int ranking) { }
    public void OnNavigateAction(Vector2 direction) { }
    public void OnPageLeftAction() { }
    public void OnPageRightAction() { }
    public void OnMenuSecondaryAction() { }
    public void OnMenuTertiaryAction() { }
    public void ButtonSound() { }
    public void ButtonMusic() { }
}
