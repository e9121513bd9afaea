/*
 * Fills two text blocks with one mode's stats: games played and the longest time as
 * minutes:seconds, then nuts, hits and bounces, each with thousands grouping.
 */
using UnityEngine;
using TMPro;

public class StatsUI : MonoBehaviour
{
    [Header("Components")]
    public RectTransform statsLeft;
    public RectTransform statsRight;
    public TextMeshProUGUI[] statsText;

    [Header("Sizes")]
    public Vector2[] leftPositions;
    public Vector2[] rightPositions;
    
	private Settings _settings;
    private Stats _stats;
    
    
    public void FillStats(string mode)
    {
        GameStats stats = _stats.StatsForMode(mode);
        
        // Truncating division splits the seconds. For example, 135 gives 2 minutes and 135 - 120 =
        // 15 seconds, shown as 02:15.
        int minutes = (int)(stats.longest / 60.0);
        int seconds = stats.longest - 60 * minutes;
        
        statsText[0].text = string.Format("{0}\n{1}", stats.games.ToString("N0"), string.Format("{0:D2}:{1:D2}", minutes, seconds));
        statsText[1].text = string.Format("{0}\n{1}\n{2}", stats.nuts.ToString("N0"), stats.hits.ToString("N0"), stats.bounces.ToString("N0"));
    }
    
	
	private void Awake()
    {
        _settings = Settings.Instance;
        _stats = Stats.Instance;
    }
}
