using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class MainMenuUI : MonoBehaviour, IMoveHandler, ISubmitHandler {
	[Header("World")]
	public World world = null;

	[Header("Title")]
	public GameObject title = null;
	public TextMeshProUGUI version = null;
	public TextMeshProUGUI subTitleText = null;
	public Vector2 titlePosition;

	[Header("Buttons")]
	public GameObject topButtons = null;
	public ButtonUI instagramButton = null;
	public ButtonUI blueskyButton = null;
	public ButtonUI webButton = null;
	public ButtonUI aboutButton = null;
	public ButtonUI quitButton = null;
	public ButtonUI playButton = null;
	public float topButtonsPosition;
	public float bottomButtonAspect;

	[Header("Background")]
	public Sprite[] pageBackgrounds = null;
	public Vector2[] pageSizes = null;
	public Vector2 pageTitleOffset;
	public float pageTime;

	[Header("Pages")]
	public GameObject buttons = null;
	public Image pages = null;
	public MainMenuUIPage[] pageEntries = null;
	public Image fadeImage = null;

	[Header("Modals")]
	public GameObject[] modals = null;
	public GameObject[] modalSelections = null;
	public TextMeshProUGUI shareField = null;
	public Toggle nameShareToggle = null;
	public TMP_InputField nameField = null;
	public string[] shareDescriptions = null;

	[Header("Achievements")]
	public AchievementConfig achievements = null;

	private Vector2 _lastSize = new Vector2();
	private bool _bottomButtons = false;
	private bool _vertical = false;
	private AudioSource _audioSource = null;
	private Settings _settings = null;
	private Stats _stats = null;
	private EventSystem _eventSystem = null;
	private PageUI _activePage = null;
	private int _activePageIndex = 0;
	private MainMenuUIModal _activeModal = MainMenuUIModal.None;
	private GameObject _lastSelection = null;
	private RectTransform _titleTransform = null;
	private RectTransform _topButtonsTransform = null;
	private RectTransform _pagesTransform = null;
	private Coroutine _animation = null;

	public void ShowModal(MainMenuUIModal modal) {
		// Show/hide modals.
		this._activeModal = modal;
		if (modal == MainMenuUIModal.None) {
			this.instagramButton.SetDisabled(this._activePage != null);
			this.blueskyButton.SetDisabled(this._activePage != null);
			this.webButton.SetDisabled(this._activePage != null);
			this.aboutButton.SetDisabled(this._activePage != null);
			if (Platform.CanQuit()) this.quitButton.SetDisabled(this._activePage != null);
			for (int i = 0; i < this.modals.Length; i += 1) this.modals[i].SetActive(false);

			// Reset focus from last modal.
			if (Platform.HasGamepadInput) this._eventSystem.SetSelectedGameObject(this._lastSelection);
			else this._eventSystem.SetSelectedGameObject(null);
		} else {
			this.instagramButton.SetDisabled(true);
			this.blueskyButton.SetDisabled(true);
			this.webButton.SetDisabled(true);
			this.aboutButton.SetDisabled(true);
			if (Platform.CanQuit()) this.quitButton.SetDisabled(true);
			this.modals[(int)modal].SetActive(true);

			// Set focus on modal.
			this._lastSelection = this._eventSystem.currentSelectedGameObject;
			this._eventSystem.SetSelectedGameObject(this.modalSelections[(int)modal]);
		}
	}

	public void ButtonCredits() {
		this.SetActivePage(3);
	}

	public void ButtonInstagram() {
		Application.OpenURL("https://www.instagram.com/examplestudio/");
	}

	public void ButtonBluesky() {
		Application.OpenURL("https://bsky.app/profile/examplestudio.example");
	}

	public void ButtonWeb() {
		Application.OpenURL("https://www.examplestudio.example");
	}

	public void ButtonPlay() {
		if (this._settings.TutorialSeen) this.SetActivePage(4);
		else this.StartCoroutine(this.world.ChangeScene("Tutorial", this.fadeImage, GameModeType.Endless, false));
	}

	public void ButtonProgress() {
		this.SetActivePage(0);
	}

	public void ButtonSettings() {
		this.SetActivePage(1);
	}

	public void ButtonNutopedia() {
		this.SetActivePage(2);
	}

	public void ButtonQuit() {
		Platform.Quit();
	}

	public void ButtonQuitConfirmation() {
		if (!Platform.CanQuit()) return;
		if (Platform.IsMobilePlatform()) Platform.Quit();
		else this.ShowModal(MainMenuUIModal.Quit);
	}

	public void ButtonBack() {
		// Play back button sound.
		if (this._settings.Sound == SoundLevel.Full) this._audioSource.Play();

		// Set up button UIs.
		this.buttons.SetActive(true);
		this.instagramButton.SetDisabled(false);
		this.blueskyButton.SetDisabled(false);
		this.webButton.SetDisabled(false);
		this.aboutButton.SetDisabled(false);
		if (Platform.CanQuit()) this.quitButton.SetDisabled(false);

		// Hide page.
		this.pages.gameObject.SetActive(false);
		if (this._animation != null) this.StopCoroutine(this._animation);
		this._animation = this.StartCoroutine(this.ShowPage(true));

		// Setup selection logic.
		if (Platform.HasGamepadInput) {
			if (this.pageEntries[this._activePageIndex].lastSelection != null) {
				SelectionUtils.ShouldAnimate = false;
				this._eventSystem.SetSelectedGameObject(this.pageEntries[this._activePageIndex].lastSelection);
			}
		} else {
			this._eventSystem.SetSelectedGameObject(null);
		}

		// Cleanup page.
		this._activePage = null;
		this._activePageIndex = -1;
	}

	public void ButtonShareYes() {
		this._settings.ShareScores = true;
		this._settings.ShareScoresConsent = true;
		this._settings.Save();
		this.ShowModal(MainMenuUIModal.None);
	}

	public void ButtonShareNo() {
		this._settings.ShareScores = false;
		this._settings.ShareScoresConsent = true;
		this._settings.Save();
		this.ShowModal(MainMenuUIModal.None);
	}

	public void ButtonInfoOkay() {
		this._settings.ClearInfo();
		this.ShowModal(MainMenuUIModal.None);
	}

	public void ButtonName() {
		this._settings.ShareScores = this.nameShareToggle.isOn;
		this._settings.ShareScoresConsent = true;
		this._settings.Save();
		Platform.CurrentAccount().SetName(this.nameField.text);
		this.ShowModal(MainMenuUIModal.None);
	}

	public void ButtonReset() {
		Account account = Platform.CurrentAccount();
		if (account.Authenticated) this.StartCoroutine(Scoreboard.ResetScores(account.ID));
		this.ShowModal(MainMenuUIModal.None);
	}

	public void ButtonNoReset() {
		this.ShowModal(MainMenuUIModal.None);
	}

	public void OnMove(AxisEventData event_data) {
		if (this._activeModal != MainMenuUIModal.None) {
			this._eventSystem.SetSelectedGameObject(this.modalSelections[(int)this._activeModal]);
		} else if (this._activePage != null) {
			bool handled = this._activePage.Navigate(event_data.moveVector);
			if (!handled && this._eventSystem.currentSelectedGameObject) {
				SelectionUtils.ShouldAnimate = false;
				this._eventSystem.SetSelectedGameObject(this.pageEntries[this._activePageIndex].initialSelection);
			}
		} else {
			this.playButton.SelectAndClear(true);
		}
	}

	public void OnSubmit(BaseEventData event_data) {
		if (this._activeModal != MainMenuUIModal.None) {
			this._eventSystem.SetSelectedGameObject(this.modalSelections[(int)this._activeModal]);
		} else if (this._activePage != null) {
			this._activePage.Submit();
		} else {
			this.playButton.SelectAndClear(true);
		}
	}

	public void OnBackAction() {
		if (this._activeModal != MainMenuUIModal.None) return;
		if (this._activePage != null) this.ButtonBack();
		else this.ButtonQuitConfirmation();
	}

	public void OnNavigateAction(Vector2 direction) {
		if (this._eventSystem.currentSelectedGameObject != null) {
			if (!this._activePage) return;
			if (!this._activePage.RootNavigation()) return;
		}
		this._eventSystem.SetSelectedGameObject(this.gameObject);
	}

	public void OnPageLeftAction() {
		if (!this._activePage) return;
		this._activePage.UpdatePage(-1, true);
	}

	public void OnPageRightAction() {
		if (!this._activePage) return;
		this._activePage.UpdatePage(1, true);
	}

	public void OnMenuSecondaryAction() {
		if (!this._activePage) return;
		this._activePage.SecondaryAction();
	}

	public void OnMenuTertiaryAction() {
		if (!this._activePage) return;
		this._activePage.TertiaryAction();
	}

	private void SetActivePage(int index) {
		// If page was not visible, need to hide the buttons instead.
		if (this._activePage == null) {
			if (this._animation != null) this.StopCoroutine(this._animation);
			this._animation = this.StartCoroutine(this.ShowPage(false));
		}

		// Set/hide page UIs.
		for (int i = 0; i < this.pageEntries.Length; i += 1) {
			this.pageEntries[i].pageUI.gameObject.SetActive(i == index);
		}
		this.subTitleText.text = this.pageEntries[index].name;

		// Hide button UIs.
		this.buttons.SetActive(false);
		this.instagramButton.SetDisabled(true);
		this.blueskyButton.SetDisabled(true);
		this.webButton.SetDisabled(true);
		this.aboutButton.SetDisabled(true);
		if (Platform.CanQuit()) this.quitButton.SetDisabled(true);

		// Show page.
		this.pages.gameObject.SetActive(true);
		if (this.pageEntries[index].orientable) {
			this.pages.sprite = this.pageBackgrounds[this._vertical ? 2 : 1];
			this._pagesTransform.sizeDelta = this.pageSizes[this._vertical ? 2 : 1];
		} else {
			this.pages.sprite = this.pageBackgrounds[0];
			this._pagesTransform.sizeDelta = this.pageSizes[0];
		}
		this._activePage = this.pageEntries[index].pageUI;
		this._activePageIndex = index;
		bool focus_page = this._activePage.SetPage(0, false);
		this._activePage.UpdateOrientation(this._vertical);

		// Setup selection logic.
		if (focus_page) {
			if (this.pageEntries[index].initialSelection != null) {
				SelectionUtils.ShouldAnimate = false;
				this._eventSystem.SetSelectedGameObject(this.pageEntries[index].initialSelection);
			} else {
				this._eventSystem.SetSelectedGameObject(this.gameObject);
			}
		}
	}

	private void UpdateScreenSize() {
		// Get screen size.
		this._lastSize.x = Screen.width;
		this._lastSize.y = Screen.height;
		bool bottomButtons = this._lastSize.y / this._lastSize.x >= this.bottomButtonAspect;
		bool vertical = this._lastSize.y > this._lastSize.x;

		// If nothing has changed, don't compute new alignment.
		if (vertical == this._vertical && bottomButtons == this._bottomButtons) return;
		this._vertical = vertical;
		this._bottomButtons = bottomButtons;

		// Compute new alignment.
		Vector2 topButtonsAnchorMin = Vector2.zero;
		Vector2 topButtonsAnchorMax = Vector2.zero;
		Vector2 topButtonsPivot = Vector2.zero;
		Vector2 topButtonsOffset = Vector2.zero;
		topButtonsAnchorMax.x = 1.0f;
		topButtonsPivot.x = 0.5f;
		if (this._vertical) {
			if (this._animation == null) {
				Vector2 titleOffset = Vector2.zero;
				titleOffset.y = this.titlePosition.y;
				this._titleTransform.anchoredPosition = titleOffset;
			}
		} else {
			if (this._animation == null) {
				Vector2 titleOffset = Vector2.zero;
				titleOffset.y = this.titlePosition.x;
				if (this._activePage != null) titleOffset.y += this.pageTitleOffset.y;
				else titleOffset.y += this.pageTitleOffset.x;
				this._titleTransform.anchoredPosition = titleOffset;
			}
		}

		// Update UIs to new alignment.
		if (this._bottomButtons) {
			// If bottom sceen, position buttons at bottom.
			topButtonsOffset.y = this.topButtonsPosition;
		} else {
			// If top screen, position buttons at top.
			topButtonsAnchorMin.y = 1.0f;
			topButtonsAnchorMax.y = 1.0f;
			topButtonsPivot.y = 1.0f;
			topButtonsOffset.y = -this.topButtonsPosition;
		}
		this._topButtonsTransform.anchorMin = topButtonsAnchorMin;
		this._topButtonsTransform.anchorMax = topButtonsAnchorMax;
		this._topButtonsTransform.pivot = topButtonsPivot;
		this._topButtonsTransform.anchoredPosition = topButtonsOffset;
		// If new orientation, update page UI.
		if (this._activePage != null && this._activePage.UpdateOrientation(this._vertical)) {
			this.pages.sprite = this.pageBackgrounds[this._vertical ? 2 : 1];
			this._pagesTransform.sizeDelta = this.pageSizes[this._vertical ? 2 : 1];
		}
	}

	private IEnumerator ShowPage(bool hide) {
		// Animate just the title before showing the page, vertical screens don't want that animation.
		float t = 0.0f;
		Vector2 offset = Vector2.zero;
		while (t < this.pageTime) {
			if (this._vertical) break;
			float value = t / this.pageTime;
			if (hide) value = 1.0f - value;
			offset.y = this.titlePosition.x + Mathf.Lerp(this.pageTitleOffset.x, this.pageTitleOffset.y, value);
			this._titleTransform.anchoredPosition = offset;
			t += Time.deltaTime;
			yield return null;
		}

		// Cleanup animation result, since it is sometimes skipped.
		if (this._vertical) offset.y = this.titlePosition.y;
		else if (hide) offset.y = this.titlePosition.x + this.pageTitleOffset.x;
		else offset.y = this.titlePosition.x + this.pageTitleOffset.y;
		this._titleTransform.anchoredPosition = offset;
		this._animation = null;
	}

	private void Update() {
		// Update screen size during runtime.
		if (this._lastSize.x != Screen.width || this._lastSize.y != Screen.height) this.UpdateScreenSize();

		// If mobile touch controls were enabled, then enable touch mode.
		if (!Platform.HasTouchInput && Touchscreen.current != null && Touchscreen.current.primaryTouch.isInProgress) Platform.HasTouchInput = true;
	}

	private void Start() {
		// Setup gameplay.
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.orientation = ScreenOrientation.AutoRotation;
		Platform.SetAchievements(this.achievements.achievements);
		AuthenticationResult result = Platform.Authenticate();

		// If not touch capable device, focus highlight.
		if (Platform.HasGamepadInput) {
			this.playButton.SelectAndClear(true);
		}

		// If authentication error, show name screen.
		if (result == AuthenticationResult.Name) {
			this.ShowModal(MainMenuUIModal.Name);
			this._settings.ClearInfo();
		// If authentication error, show share screen.
		} else if (result == AuthenticationResult.ScoreSharing) {
			this.ShowModal(MainMenuUIModal.Share);
			this._settings.ClearInfo();
			Account account = Platform.CurrentAccount();
			this.shareField.text = this.shareDescriptions[(int)account.Type];
		// Else, if clean install, show info screen.
		} else if (this._settings.ShowInfo) {
			this.ShowModal(MainMenuUIModal.Info);
		}

		// Update screen alignment.
		this.UpdateScreenSize();

		// Make sure buttons show correct button prompts for their bindings.
		if (Platform.CanQuit()) this.quitButton.RefreshPrompt();

		// Set game version.
		this.version.text = Platform.BuildString();
	}

	private void Awake() {
		// Setup fps cap based on device.
		if (Platform.IsMobilePlatform()) Application.targetFrameRate = (int)Screen.currentResolution.refreshRateRatio.value;
		else Application.targetFrameRate = -1;

		// Setup controller button prompts (uses build platform, so gamepad interfaces won't register on web).
		Platform.ConfigureGamepad();

		// If platform can quit, show ui button. Don't deactivate for mobile devices in case they have keyboards connected.
		this.quitButton.gameObject.SetActive(Platform.CanQuit());

		// Read stats, which will set initial state if a clean install.
		this._audioSource = this.GetComponent<AudioSource>();
		this._settings = Settings.Instance;
		this._stats = Stats.Instance;
		this._eventSystem = EventSystem.current;
		for (int i = 0; i < this.world.modes.Length; i += 1) this._stats.Load(this.world.modes[i].name, i == 0);

		// Initial state.
		this._activePage = null;
		this._activePageIndex = -1;
		this._lastSelection = null;
		this._animation = null;
		this._activeModal = MainMenuUIModal.None;
		this._titleTransform = this.title.GetComponent<RectTransform>();
		this._topButtonsTransform = this.topButtons.GetComponent<RectTransform>();
		this._pagesTransform = this.pages.GetComponent<RectTransform>();
	}
}
