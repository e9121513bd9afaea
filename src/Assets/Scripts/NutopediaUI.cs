/*
 * Shows a four-tab browser inside the main menu. Three tabs list entries as a row of preview
 * images plus the selected entry's details, and the fourth steps through the world's upgrades as
 * cards. SetPage picks the tab, fills and lays out the previews, and toggles which detail widgets
 * are visible. ButtonPrev and ButtonNext move a wrapping selection and redraw through SetEntry or
 * SetCard. _curPage, _curSelection and _curCount are the state every step reads.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NutopediaUI : PageUI {
	[Header("Components")]
	public World world = null;
	public ButtonUI left = null;
	public ButtonUI right = null;
	public TextMeshProUGUI entryName = null;
	public TextMeshProUGUI entryDescription = null;
	public TextMeshProUGUI entryPoints = null;
	public Image entryImage = null;
	public Gradient entryPointsColor = null;
	public CardUI entryCard = null;
	public TextMeshProUGUI entryPage = null;
	public TextMeshProUGUI entryCost = null;
	public RectTransform entryHeartFrame = null;
	public Image[] entryHeartCost = null;
	public Image[] entryCategory = null;

	[Header("Entries")]
	public NutopediaEntry[] nuts = null;
	public NutopediaEntry[] critters = null;
	public NutopediaEntry[] powerups = null;
	public Sprite[] categories = null;

	[Header("Previews")]
	public RectTransform previewFrame = null;
	public Image[] previews = null;
	public Image[] selections = null;
	public Color unselected;
	public Color selected;
	/// <summary>
	/// x is an unselected preview's size, z the selected preview's size, and y the spacing between
	/// preview centres in SetPage.
	/// </summary>
	public Vector3 previewSize;
	public Vector2 previewOffset = Vector2.zero;
	public Color indicatorUnselected;
	public Color indicatorSelected;

	private AudioSource _source = null;
	private Settings _settings = null;
	private RectTransform[] _previews = null;
	private int _curPage;
	private int _curSelection;
	private int _curCount;

	public void ButtonNuts() {
		this.SetPage(0, false);
	}

	public void ButtonCritters() {
		this.SetPage(1, false);
	}

	public void ButtonPowerups() {
		this.SetPage(2, false);
	}

	public void ButtonUpgrades() {
		this.SetPage(3, false);
	}

	/// <summary>
	/// Plays the tab sound whenever sound is full, whatever navigation is, and always returns true,
	/// so MainMenuUI.SetActivePage always moves focus after opening this page.
	/// </summary>
	public override bool SetPage(int page, bool navigation) {
		// Start with first entry.
		if (this._settings.Sound == SoundLevel.Full) this._source.Play();
		this._curPage = page;
		this._curSelection = 0;
		if (this._curPage == 0) {
			for (int i = 0; i < this.nuts.Length; i += 1) {
				this.previews[i].sprite = this.nuts[i].preview;
			}
			this._curCount = this.nuts.Length;
			// Passing false keeps SetEntry from playing a second sound on top of the one above.
			this.SetEntry(this.nuts[0], false);
			this.entryName.gameObject.SetActive(true);
			this.entryDescription.gameObject.SetActive(true);
			this.entryImage.gameObject.SetActive(true);
			this.entryPoints.gameObject.SetActive(false);
			this.entryCard.gameObject.SetActive(false);
			this.entryPage.gameObject.SetActive(false);
			this.entryCost.gameObject.SetActive(false);
			this.entryHeartFrame.gameObject.SetActive(false);
			for (int i = 0; i < this.entryCategory.Length; i += 1) this.entryCategory[i].gameObject.SetActive(false);
			this.previewFrame.gameObject.SetActive(true);
		} else if (this._curPage == 1) {
			for (int i = 0; i < this.critters.Length; i += 1) {
				this.previews[i].sprite = this.critters[i].preview;
			}
			this._curCount = this.critters.Length;
			this.SetEntry(this.critters[0], false);
			this.entryName.gameObject.SetActive(true);
			this.entryDescription.gameObject.SetActive(true);
			this.entryImage.gameObject.SetActive(true);
			this.entryPoints.gameObject.SetActive(true);
			this.entryCard.gameObject.SetActive(false);
			this.entryPage.gameObject.SetActive(false);
			this.entryCost.gameObject.SetActive(false);
			this.entryHeartFrame.gameObject.SetActive(false);
			for (int i = 0; i < this.entryCategory.Length; i += 1) this.entryCategory[i].gameObject.SetActive(false);
			this.previewFrame.gameObject.SetActive(true);
		} else if (this._curPage == 2) {
			for (int i = 0; i < this.powerups.Length; i += 1) {
				this.previews[i].sprite = this.powerups[i].preview;
			}
			this._curCount = this.powerups.Length;
			this.SetEntry(this.powerups[0], false);
			this.entryName.gameObject.SetActive(true);
			this.entryDescription.gameObject.SetActive(true);
			this.entryImage.gameObject.SetActive(true);
			this.entryPoints.gameObject.SetActive(false);
			this.entryCard.gameObject.SetActive(false);
			this.entryPage.gameObject.SetActive(false);
			this.entryCost.gameObject.SetActive(false);
			this.entryHeartFrame.gameObject.SetActive(false);
			for (int i = 0; i < this.entryCategory.Length; i += 1) this.entryCategory[i].gameObject.SetActive(false);
			this.previewFrame.gameObject.SetActive(true);
		} else if (this._curPage == 3) {
			// The upgrades tab has no preview row, so a zero count skips the layout block below;
			// its selection bound comes from world.upgrades instead.
			this._curCount = 0;
			this.entryName.gameObject.SetActive(false);
			this.entryDescription.gameObject.SetActive(false);
			this.entryImage.gameObject.SetActive(false);
			this.entryPoints.gameObject.SetActive(false);
			this.entryCard.gameObject.SetActive(true);
			this.entryPage.gameObject.SetActive(true);
			this.entryCost.gameObject.SetActive(false);
			this.entryHeartFrame.gameObject.SetActive(false);
			for (int i = 0; i < this.entryCategory.Length; i += 1) this.entryCategory[i].gameObject.SetActive(false);
			this.previewFrame.gameObject.SetActive(false);
			this.SetCard(false);
		}
		if (this._curCount > 0) {
			Vector2 position = Vector2.zero;
			// Centres the row on zero: with 5 previews and a spacing of 40, the first sits at -80
			// and the rest follow at -40, 0, 40 and 80.
			position.x = -(this._curCount - 1.0f) * this.previewSize.y * 0.5f;
			position.y = 0.0f;
			for (int i = 0; i < this._curCount; i += 1) {
				this.previews[i].gameObject.SetActive(true);
				this._previews[i].anchoredPosition = position;
				position.x += this.previewSize.y;
				if (i == this._curSelection) this.selections[i].color = this.indicatorSelected;
				else this.selections[i].color = this.indicatorUnselected;
			}
			// Previews past the current list's length are hidden, so a shorter list leaves no
			// stale images from a longer one.
			for (int i = this._curCount; i < this.previews.Length; i += 1) this.previews[i].gameObject.SetActive(false);
		}
		this.tabs.SetPage(page, navigation);
		return true;
	}

	public override void UpdatePage(int amount, bool navigation) {
		int page = this._curPage + amount;
		// Wraps across the four tabs, so stepping left from tab 0 lands on 3 and right from 3
		// lands on 0.
		if (page < 0) page = 3;
		else if (page > 3) page = 0;
		this.SetPage(page, navigation);
	}

	/// <summary>
	/// Only the horizontal part of the move is used, and returning true keeps MainMenuUI.OnMove
	/// from resetting focus to the page's initial selection.
	/// </summary>
	public override bool Navigate(Vector2 direction) {
		if (direction.x < 0.0f) {
			this.ButtonPrev();
			this.left.Animate(true, false);
		} else if (direction.x > 0.0f) {
			this.ButtonNext();
			this.right.Animate(true, false);
		}
		return true;
	}

	public override void Submit() {
	}

	public override void SecondaryAction() {
	}

	public override void TertiaryAction() {
	}

	/// <summary>
	/// Returning false makes MainMenuUI.OnNavigateAction leave the current selection alone whenever
	/// something is already selected.
	/// </summary>
	public override bool RootNavigation() {
		return false;
	}

	/// <summary>
	/// False tells MainMenuUI not to swap the page background when the screen rotates.
	/// </summary>
	public override bool UpdateOrientation(bool vertical) {
		return false;
	}

	public void ButtonPrev() {
		// Update index.
		if (this._curPage == 3) {
			// Stepping back from the first upgrade wraps to the last, e.g. selection 0 with 7
			// upgrades becomes 6.
			if (this._curSelection == 0) this._curSelection = this.world.upgrades.Length - 1;
			else this._curSelection -= 1;
			this.SetCard(true);
		} else {
			if (this._curSelection == 0) this._curSelection = this._curCount - 1;
			else this._curSelection -= 1;
			if (this._curPage == 0) this.SetEntry(this.nuts[this._curSelection], true);
			else if (this._curPage == 1) this.SetEntry(this.critters[this._curSelection], true);
			else if (this._curPage == 2) this.SetEntry(this.powerups[this._curSelection], true);
		}
	}

	public void ButtonNext() {
		// Update index.
		if (this._curPage == 3) {
			// The modulo wraps forward, so the last index returns to 0.
			this._curSelection = (this._curSelection + 1) % this.world.upgrades.Length;
			this.SetCard(true);
		} else {
			this._curSelection = (this._curSelection + 1) % this._curCount;
			if (this._curPage == 0) this.SetEntry(this.nuts[this._curSelection], true);
			else if (this._curPage == 1) this.SetEntry(this.critters[this._curSelection], true);
			else if (this._curPage == 2) this.SetEntry(this.powerups[this._curSelection], true);
		}
	}
	private void SetEntry(NutopediaEntry entry, bool play_sound) {
		// Play sound.
		if (this._settings.Sound == SoundLevel.Full & play_sound) this._source.Play();

		// Update preview imagery selection and framing.
		for (int i = 0; i < this.previews.Length; i += 1) {
			Vector2 size = Vector2.zero;
			// Every preview is resized, hidden ones included: the selected one to previewSize.z,
			// the rest to previewSize.x.
			if (i == this._curSelection) {
				this.previews[i].color = this.selected;
				size.x = size.y = this.previewSize.z;
				this.selections[i].color = this.indicatorSelected;
			} else {
				this.previews[i].color = this.unselected;
				size.x = size.y = this.previewSize.x;
				this.selections[i].color = this.indicatorUnselected;
			}
			this._previews[i].sizeDelta = size;
		}
		Vector2 center = this.previewOffset;
		// The frame's x scales with the distance from index 3: selection 3 gives 0 and selection 5
		// gives twice previewOffset.x, while y stays at previewOffset.y.
		center.x *= this._curSelection - 3;
		this.previewFrame.anchoredPosition = center;

		// Update entry UIs.
		this.entryName.text = entry.name;
		this.entryDescription.text = entry.description;
		this.entryImage.sprite = entry.image;
		if (entry.points > 0) {
			// Dividing by 6.0f maps points onto the gradient, so 3 points reads it at 0.5 and
			// anything from 6 up is clamped to 1; entries with zero or fewer points get empty
			// text.
			float t = Mathf.Clamp(entry.points / 6.0f, 0.0f, 1.0f);
			this.entryPoints.color = this.entryPointsColor.Evaluate(t);
			this.entryPoints.SetText("+{0}", entry.points);
		} else {
			this.entryPoints.SetText("");
		}
	}

	private void SetCard(bool play_sound) {
		// Play sound.
		if (this._settings.Sound == SoundLevel.Full & play_sound) this._source.Play();

		// Update card preview.
		Upgrade upgrade = this.world.upgrades[this._curSelection];
		this.entryCard.SetCard(upgrade, this.world.CurrentTheme.Cover(), upgrade.price);

		// Update page count.
		this.entryPage.SetText("{0}/{1}", this._curSelection + 1, this.world.upgrades.Length);
		// Coin-priced upgrades show a number; others show hearts, with the first price.lifes
		// images active, e.g. 2 lives with 5 hearts shows the first two.
		if (upgrade.price.allowCoin) {
			this.entryCost.gameObject.SetActive(true);
			this.entryHeartFrame.gameObject.SetActive(false);
			this.entryCost.SetText("${0}", upgrade.price.coins);
		} else {
			this.entryCost.gameObject.SetActive(false);
			this.entryHeartFrame.gameObject.SetActive(true);
			for (int i = 0; i < this.entryHeartCost.Length; i += 1) {
				this.entryHeartCost[i].gameObject.SetActive(i < upgrade.price.lifes);
			}
		}
		for (int i = 0; i < this.entryCategory.Length; i += 1) {
			// Icons beyond the upgrade's own category count are hidden, and each shown icon picks
			// its sprite by the category's enum value.
			if (i < upgrade.categories.Length) {
				this.entryCategory[i].gameObject.SetActive(true);
				this.entryCategory[i].sprite = this.categories[(int)upgrade.categories[i]];
			} else {
				this.entryCategory[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Caches each preview's RectTransform at the same index for the layout code, and draws the
	/// first nut so preview sizes and colours are set before any SetPage call.
	/// </summary>
	private void Awake() {
		// Initial state.
		this._curPage = 0;
		this._curCount = this.nuts.Length;
		this._curSelection = 0;
		this._source = this.GetComponent<AudioSource>();
		this._settings = Settings.Instance;
		this._previews = new RectTransform[this.previews.Length];
		for (int i = 0; i < this._previews.Length; i += 1) this._previews[i] = this.previews[i].GetComponent<RectTransform>();
		this.SetEntry(this.nuts[0], false);
	}
}
