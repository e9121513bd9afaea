/*
 * Drives a scoreboard panel that shows either local scores taken from Stats or paged global scores
 * delivered through the IScoreboardHandler callbacks. At most one global post coroutine is tracked
 * at a time; its result, success or failure, is stored and is only drawn straight away when the
 * loading spinner is active in the hierarchy. Scrolling disables every scroll button and then asks
 * FillScoresGlobal for a neighbouring page, with _globalPage and _globalLast bounding the range.
 * Awake caches Stats and the font styles, so it must run before any fill.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class ScoreRowUI : MonoBehaviour
{
    public TextMeshProUGUI rank;
    public TextMeshProUGUI heading;
    public TextMeshProUGUI score;
    public Image background;
    public RectTransform rectTransform;
}

public partial class ScoreUI : MonoBehaviour, IScoreboardHandler
{
    [Header("Scroll")]
    public GameObject[] scrollFrame;
    public ButtonUI[] scrollUp;
    public ButtonUI[] scrollDown;

    [Header("Rows")]
    public GameObject loadingSpinner;
    public GameObject loadingFailed;
    public GameObject rowPrefab;
    public Transform rowRoot;
    public TextMeshProUGUI rowTitle;
    public int rowCount;
    public float rowHeight;

    [Header("Colors")]
    public Color rowOdd;
    public Color rowEven;
    public Color rowCurrent;
    public Color scoreTop;
    public Color scoreCurrent;
    public Color scoreNormal;
    public Color scoreEmpty;

    /// <summary>
    /// Stays null until ConstructRows first runs, and then holds exactly rowCount rows.
    /// </summary>
    private ScoreRowUI[] _scoreRows;
    private Settings _settings;
    private Stats _stats;
    private Coroutine _coroutine;
    private string _globalMode;
    private int _globalPage;
    /// <summary>
    /// While true, ScrollGlobalDown refuses to move to a further page.
    /// </summary>
    private bool _globalLast;
    /// <summary>
    /// Result of the last successful post, stored even when the spinner is hidden so it can be
    /// shown later.
    /// </summary>
    private HighScore[] _initialScores;
    private int _initialPage;
    private bool _initialFailure;
    private FontStyles _normalStyle;
    private FontStyles _boldStyle;
    private bool _vertical;

    /// <summary>
    /// Index 0 is the horizontal frame and index 1 the vertical one. Visibility is carried across
    /// only if the outgoing frame was active: switching to vertical with frame 0 shown leaves frame
    /// 1 shown and frame 0 hidden, while if both were hidden both stay hidden.
    /// </summary>
    public void UpdateOrientation(bool vertical)
    {
        _vertical = vertical;
        if (scrollFrame.Length < 2) {
            return;
        }
        if (vertical) {
            if (scrollFrame[0].activeSelf) {
                scrollFrame[1].SetActive(true);
            }
            scrollFrame[0].SetActive(false);
        }
        else {
            if (scrollFrame[1].activeSelf) {
                scrollFrame[0].SetActive(true);
            }
            scrollFrame[1].SetActive(false);
        }
    }

    /// <summary>
    /// Stops any earlier post that is still running, so only the newest coroutine is tracked and
    /// can be cleared by the callbacks.
    /// </summary>
    public void PostScore(Coroutine coroutine)
    {
        if (_coroutine != null) {
            StopCoroutine(_coroutine);
        }
        _coroutine = coroutine;
    }

    public void ButtonScrollGlobalUp()
    {
        ScrollGlobalUp();
    }

    public void ButtonScrollGlobalDown()
    {
        ScrollGlobalDown();
    }

    public bool ScrollGlobalUp()
    {
        // On page 0 it returns false without touching the buttons.
        if (_globalPage == 0) {
            return false;
        }

        for (int i = 0; i < scrollUp.Length; i++) {
            scrollUp[i].SetDisabled(true);
        }
        for (int i = 0; i < scrollDown.Length; i++) {
            scrollDown[i].SetDisabled(true);
        }

        // The pre-decrement stores the new page before the request, so page 3 requests page 2.
        FillScoresGlobal(_globalMode, GlobalScorePosition.Explicit, --_globalPage);
        return true;
    }


    public bool ScrollGlobalDown()
    {
        if (_globalLast == true) {
            return false;
        }

        for (int i = 0; i < scrollUp.Length; i++) {
            scrollUp[i].SetDisabled(true);
        }
        for (int i = 0; i < scrollDown.Length; i++) {
            scrollDown[i].SetDisabled(true);
        }

        FillScoresGlobal(_globalMode, GlobalScorePosition.Explicit, ++_globalPage);
        return true;
    }

    public void ScrollHome()
    {
        for (int i = 0; i < scrollUp.Length; i++) {
            scrollUp[i].SetDisabled(true);
        }
        for (int i = 0; i < scrollDown.Length; i++) {
            scrollDown[i].SetDisabled(true);
        }

        FillScoresGlobal(_globalMode, GlobalScorePosition.Home, 0);
    }


    /// <summary>
    /// When the spinner is hidden, only the flag is recorded.
    /// </summary>
    public void ScoreboardPostFail()
    {
        _initialFailure = true;
        _coroutine = null;

        if (loadingSpinner.activeInHierarchy) {
            ScoreboardLoadFail();
        }
    }

    public void ScoreboardPostSuccess(string mode, HighScore[] scores, int page)
    {
        _initialScores = scores;
        _initialPage = page;
        _coroutine = null;

        // The mode argument is used only here; otherwise it is dropped and only the scores and
        // page are kept.
        if (loadingSpinner.activeInHierarchy) {
            FillScoresGlobal(mode, GlobalScorePosition.Initial, 0);
        }
    }

    public void ScoreboardLoadSuccess(HighScore[] scores, int page)
    {
        SetHighScores(scores, -1, page, false);
    }

    /// <summary>
    /// Local scores are not paged, so every scroll frame is hidden and page 0 is passed.
    /// </summary>
    public void FillScoresLocal(string mode, int highlight=-1)
    {
        for (int i = 0; i < scrollFrame.Length; i++) {
            scrollFrame[i].SetActive(false);
        }

        SetHighScores(_stats.ScoresForMode(mode).scores, highlight, 0, true);
    }

    void ClearScores()
    {
        // Init if needed
        ConstructRows();

        // Fill rows with empty data
        for (int i = 0; i < _scoreRows.Length; i++) {
            // Row 0 counts as even, so rows alternate rowEven, rowOdd, starting from the top.
            if (i % 2 == 0) {
                _scoreRows[i].background.color = rowEven;
            }
            else {
                _scoreRows[i].background.color = rowOdd;
            }

            _scoreRows[i].rank.text = "--";
            _scoreRows[i].rank.color = scoreEmpty;
            _scoreRows[i].rank.fontStyle = _normalStyle;

            _scoreRows[i].heading.text = "--";
            _scoreRows[i].heading.color = scoreEmpty;
            _scoreRows[i].heading.fontStyle = _normalStyle;

            _scoreRows[i].score.text = "--";
            _scoreRows[i].score.color = scoreEmpty;
            _scoreRows[i].score.fontStyle = _normalStyle;
        }
    }

    void ConstructRows()
    {
        // Rows are built once, so a later change to rowCount has no effect.
        if (_scoreRows != null) {
            return;
        }

        var position = Vector2.zero;
        _scoreRows = new ScoreRowUI[rowCount];
        for (int i = 0; i < rowCount; i++) {
            var row = Instantiate(rowPrefab);
            row.transform.SetParent(rowRoot);
            _scoreRows[i] = row.GetComponent<ScoreRowUI>();

            if (i % 2 == 0) {
                _scoreRows[i].background.color = rowEven;
            }
            else {
                _scoreRows[i].background.color = rowOdd;
            }

            // Rows stack downward from the root: with rowHeight 40, row 2 sits at y = -80.
            position.y = -rowHeight * i;
            _scoreRows[i].rectTransform.offsetMin = Vector2.zero;
            _scoreRows[i].rectTransform.offsetMax = new Vector2(0f, rowHeight);
            _scoreRows[i].rectTransform.anchoredPosition = position;
            _scoreRows[i].rectTransform.localScale = Vector3.one;
        }
    }


    private void Awake()
    {
        _coroutine = null;
        _settings = Settings.Instance;
        _stats = Stats.Instance;
        // Normal text is small caps, and bold text adds Bold on top of small caps.
        _normalStyle = FontStyles.SmallCaps;
        _boldStyle = FontStyles.Bold | FontStyles.SmallCaps;
        _vertical = false;
    }
}
