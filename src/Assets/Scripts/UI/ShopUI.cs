/*
 * Runs the upgrade shop window. Purchase, reroll and close buttons are passed to World, and a
 * failed purchase or reroll makes the coin or life counter twitch. World fills the shop through
 * ConfigureShop, SetCard, SetEmpty, SetMoney, SetLives and SetReroll. Configure must run before
 * any slot method, because it creates the empty-slot array and resets the last-emptied index. Show
 * slides the window in or out with one coroutine at a time. When the slide in ends, SelectAndClear
 * moves gamepad focus to a card that is not empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopUI : MonoBehaviour
{
	[Header("Components")]
	public RectTransform window;
	public TextMeshProUGUI title;
	public TextMeshProUGUI money;
	public RectTransform moneyFrame;
	public TextMeshProUGUI lives;
	public RectTransform lifeFrame;
	public TextMeshProUGUI rerollText;
	public ButtonUI rerollButton;
	public Image backgroundImage;
    public RectTransform backgroundTransform;
    public RectTransform cardsFrame;
    public RectTransform statsFrame;
    public Vector2[] cardPositions;
    public Sprite[] backgroundSprites;

    [Header("Cards")]
	public CardUI[] cards;
	public Image[] empties;

	[Header("Animation")]
	public Vector2[] windowPositions;
	public float windowAnimation;
	public PulseFrame[] moneyPulse;
	public PulseFrame[] moneyTwitch;
	public PulseFrame[] lifePulse;
	public PulseFrame[] lifeTwitch;
	
	private Settings _settings;
	private World _world;
	private ShopType _type;
	private RectTransform _moneyTransform;
	private RectTransform _lifeTransform;
	/// <summary>
	/// Marks which card slots are empty. It is indexed the same way as cards and empties.
	/// </summary>
	private bool[] _empty;
	/// <summary>
	/// The slot emptied most recently, or -1 when there is none. Focus searches start here.
	/// </summary>
	private int _last;

	private Coroutine _coroutineShow;
	
	
	public void Configure(World world)
	{
		this._world = world;
		this._empty = new bool[empties.Length];
		this._last = -1;
	}
	

	/// <summary>
	/// Starts at _last, or at 0, and steps left or right with wrap-around past empty slots. It
	/// selects the first filled card it finds. With 3 cards, _last=2 and left=false: slot 2 is
	/// empty, so it moves to 0; if 0 is filled it is selected. If every slot is empty, nothing is
	/// selected after cards.Length steps.
	/// </summary>
	public void SelectAndClear(bool left)
	{
		SelectionUtils.ShouldAnimate = false;
		for (int i = 0; i < cards.Length; i++)
			cards[i].Deselect();

		int index = _last;
		if (index < 0)
			index = 0;
		
		for (int i = 0; i < cards.Length; i++)
		{
			if (_empty[index])
			{
				if (left)
				{
					if (index == 0)
						index = cards.Length - 1;
					else
						index--;
				}
				else
				{
					if (index == cards.Length - 1)
						index = 0;
					else
						index++;
				}
			}
			else
			{
                cards[index].Select();
                return;
			}
		}
    }
	

	/// <summary>
	/// A successful purchase empties the slot. A failure caused by coins or lives twitches that
	/// counter.
	/// </summary>
	public void ButtonPurchase(int index)
	{
		PurchaseResult result = _world.PurchaseUpgrade(index);
		switch (result)
		{
			case PurchaseResult.Success:
				SetEmpty(index);
                break;

            case PurchaseResult.Coins:
				StartCoroutine(SelectionUtils.AnimateTwitch(moneyFrame, moneyTwitch));
				break;
			
			case PurchaseResult.Lives:
				StartCoroutine(SelectionUtils.AnimateTwitch(lifeFrame, lifeTwitch));
				break;
			
			default:
				break;
		}
    }
	
	
	/// <summary>
	/// A false result from World means the reroll was refused, so the coin counter twitches.
	/// </summary>
	public void ButtonReroll()
	{
        if (!_world.RerollShopUpgrades())
			StartCoroutine(SelectionUtils.AnimateTwitch(moneyFrame, moneyTwitch));
    }
	
	
	public void ButtonClose()
	{
        _world.CloseShopUpgrades();
	}
	
	
	public void Show(bool show, bool animated)
	{
		// Any running slide is stopped first, so two slides never move the window at once.
		if (_coroutineShow != null)
			StopCoroutine(_coroutineShow);

		if (show)
		{
			gameObject.SetActive(true);
			// With no emptied slot, the focus search after showing starts from the first card.
			_last = -1;
			// Cards stay disabled during the slide in. The coroutine turns them on when it ends.
			if (animated)
			{
				window.localPosition = windowPositions[0];
				_coroutineShow = StartCoroutine(LerpWindowPosition(windowAnimation, windowPositions[0], windowPositions[1], true));
				for (int i = 0; i < cards.Length; i++)
					cards[i].SetInteractable(false);
			}
			else
			{
                window.localPosition = windowPositions[1];
                for (int i = 0; i < cards.Length; i++)
					cards[i].SetInteractable(true);
			}
		}
		else
		{
			if (animated)
			{
				window.localPosition = windowPositions[1];
				// Hiding takes 0.65 of the show time. The object is turned off only when the slide
				// ends.
				_coroutineShow = StartCoroutine(LerpWindowPosition(windowAnimation * 0.65f, windowPositions[1], windowPositions[0], false));
			}
			else
				gameObject.SetActive(false);

            for (int i = 0; i < cards.Length; i++)
				cards[i].SetInteractable(false);
		}
	}
	
	
	/// <summary>
	/// Starter shops hide the stats frame and use index 0 for card position and background. Regular
	/// shops, and any other type, use index 1 and show the round.
	/// </summary>
	public void ConfigureShop(int round, ShopType type)
	{
		this._type = type;
		switch (_type)
		{
			case ShopType.Starter:
				title.text = "Choose One!";
				statsFrame.gameObject.SetActive(false);
				cardsFrame.gameObject.SetActive(true);
                cardsFrame.localPosition = cardPositions[0];
                backgroundImage.sprite = backgroundSprites[0];
                return;
			
			case ShopType.Regular:
			default:
				title.SetText("Round {0}", round);
				statsFrame.gameObject.SetActive(true);
				cardsFrame.gameObject.SetActive(true);
                cardsFrame.localPosition = cardPositions[1];
                backgroundImage.sprite = backgroundSprites[1];
                return;
		}
	}
	
	
	public void SetMoney(int num_coins, bool animate)
	{
		money.SetText("{0}", num_coins);
		if (animate)
			StartCoroutine(SelectionUtils.AnimatePulse(_moneyTransform, moneyPulse));
	}
	
	
	public void SetLives(int num_lives, bool animate)
	{
		lives.SetText("{0}", num_lives);
		if (animate)
			StartCoroutine(SelectionUtils.AnimatePulse(_lifeTransform, lifePulse));
    }
	
	
	public void SetReroll(int coins)
	{
		// A price of 0 shows FREE instead of an amount.
		if (coins == 0)
			rerollText.SetText("Reroll\n<size=43>FREE!</size>");
		else
			rerollText.SetText("Reroll\n$<size=43>{0}</size>", coins);
	}
	
	
	public void SetCard(int index, Upgrade upgrade, Sprite cover, UpgradePrice upgrade_price, bool reroll)
	{
		cards[index].gameObject.SetActive(true);
		cards[index].SetCard(upgrade, cover, upgrade_price);
		empties[index].gameObject.SetActive(false);
		_empty[index] = false;
		// A rerolled card loses its selection and the EventSystem focus is cleared, so no stale
		// card stays highlighted.
		if (reroll)
		{
			cards[index].Deselect();
			cards[index].RerollTwitch();
			EventSystem.current.SetSelectedGameObject(null);
		}
    }


    public void SetCardPrice(int index, UpgradePrice price)
    {
        cards[index].SetPrice(price);
    }
	
	
	public void SetEmpty(int index)
	{
		cards[index].gameObject.SetActive(false);
		empties[index].gameObject.SetActive(true);
		_empty[index] = true;
		// Recording this slot makes the next focus search start from where the purchase happened.
		_last = index;
		EventSystem.current.SetSelectedGameObject(null);
    }
	
	
	/// <summary>
	/// Moves the window from start to end over time seconds. On the last frame t/time can pass 1,
	/// which Vector2.Lerp clamps. The window is then set exactly to end.
	/// </summary>
	private System.Collections.IEnumerator LerpWindowPosition(float time, Vector2 start, Vector2 end, bool active)
	{
		float t = 0.0f;
		while (t < time)
		{
			t += Time.deltaTime;
			window.localPosition = Vector2.Lerp(start, end, t / time);
			yield return null;
		}
        window.localPosition = end;
		gameObject.SetActive(active);
		for (int i = 0; i < cards.Length; i++)
			cards[i].SetInteractable(active);
		// After a slide in, focus goes to the first filled card, searching rightward.
		if (active)
			SelectAndClear(false);

        _coroutineShow = null;
	}
	
	
	private void Awake()
	{
        _moneyTransform = money.GetComponent<RectTransform>();
        _lifeTransform = lives.GetComponent<RectTransform>();
        _settings = Settings.Instance;
        _coroutineShow = null;
    }
}
