/*
 * Lists the platform's achievements as a column of rows. AchievementRowUI only holds references to
 * one row's texts, images and rect. UpdateAchievements sorts a copy of the achievement list with
 * Achievement.Compare, builds the rows the first time it runs, and then fills each row with title,
 * description and image. Each row then shows either "Completed" with its date or a whole-number
 * percent. Rows are stacked downward by rowHeight in alternating colors, and the root is sized to
 * hold them all.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class AchievementRowUI : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public TextMeshProUGUI progress;
    public TextMeshProUGUI date;
    public Image image;
    public Image background;
    public RectTransform rectTransform;
}

public class AchievementUI : MonoBehaviour
{
    [Header("Rows")]
    public GameObject rowPrefab;
    public RectTransform rowRoot;
    public float rowHeight;

    [Header("Colors")]
    public Color rowOdd;
    public Color rowEven;
    public Color progressCompleted;
    public Color progressNormal;

    private AchievementRowUI[] _rows;

    public void UpdateAchievements()
    {
        var achievements = Platform.AchievementsCopy();
        // After sorting, row i shows the i-th achievement in Achievement.Compare order.
        Array.Sort(achievements, Achievement.Compare);
        ConstructRows(achievements.Length);

        for (int i = 0; i < _rows.Length; i++) {
            var achievement = achievements[i];
            var row = _rows[i];
            row.title.text = achievement.Title;
            row.description.text = achievement.Description;
            row.image.sprite = achievement.Image;
            if (achievement.IsCompleted) {
                row.progress.text = "Completed";
                row.progress.color = progressCompleted;
                row.date.text = Platform.ConvertTimestamp(achievement.Time).ToString("yyyy-MM-dd");
            }
            else {
                // The cast truncates, so 99.9 shows as "99%" and only completed achievements read
                // "Completed".
                row.progress.text = string.Format("{0}%", (int)achievement.PercentCompleted);
                row.progress.color = progressNormal;
            }
            // The date is shown only for completed achievements; for the others it is hidden, not
            // cleared.
            row.date.gameObject.SetActive(achievement.IsCompleted);
        }
    }

    /// <summary>
    /// Rows are built only on the first call; later calls return at once and the existing rows are
    /// refilled, so the row count stays at the first call's count.
    /// </summary>
    void ConstructRows(int count)
    {
        if (_rows != null) {
            return;
        }

        var position = Vector2.zero;
        _rows = new AchievementRowUI[count];
        for (int i = 0; i < count; i++) {
            var row = Instantiate(rowPrefab);
            row.transform.SetParent(rowRoot);
            _rows[i] = row.GetComponent<AchievementRowUI>();

            // Rows 0, 2, 4 get rowEven and rows 1, 3, 5 get rowOdd.
            if (i % 2 == 0) {
                _rows[i].background.color = rowEven;
            }
            else {
                _rows[i].background.color = rowOdd;
            }

            // Each row sits rowHeight below the one before it: with rowHeight 40, row 2 is at y =
            // -80. The offsets fix the row's size before anchoredPosition places it, and the scale
            // is reset after reparenting.
            position.y = -rowHeight * i;
            _rows[i].rectTransform.offsetMin = Vector2.zero;
            _rows[i].rectTransform.offsetMax = new Vector2(0f, rowHeight);
            _rows[i].rectTransform.anchoredPosition = position;
            _rows[i].rectTransform.localScale = Vector3.one;
        }
        // The root grows to fit every row so it can scroll over all of them: 12 rows of 40 give
        // 480.
        rowRoot.sizeDelta = new Vector2(rowRoot.sizeDelta.x, rowHeight * count);
    }
}
