/*
 * Shows the world's active upgrades three per page on cards, with paging that wraps around.
 * Configure must supply the world before Reset. Reset reads the upgrade array and count, colours
 * each category counter as empty or filled, works out the last page index and draws page 0.
 * Horizontal input turns a page and animates the matching arrow button. SetPage then redraws the
 * counter and cards, playing the sound only on page turns.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UpgradeUI : MonoBehaviour
{
    public CardUI[] cards;
    public ButtonUI[] navigation;
    public Image[] categoryIcons;
    public TextMeshProUGUI[] categoryCounts;
    public TextMeshProUGUI pageNumber;
    public Color textColorEmpty;
    public Color textColorFilled;
    public Color imageColorEmpty;
    public Color imageColorFilled;

    private World _world;
    private AudioSource _source;
	private Settings _settings;
    private Upgrade[] _upgrades;
    private int _numActive;
    private int _lastPage;
    private int _page;


    public void Configure(World world)
    {
        _world = world;
    }
    
    
    public void Reset()
    {
        _upgrades = _world.ActiveUpgrades;
        _numActive = _world.NumActiveUpgrades;
        // Up to three upgrades fit on a single page, so the counter reads n/n.
        if (_numActive < 4)
        {
            pageNumber.SetText("{0}/{1}", _numActive, _numActive);
            _lastPage = 0;
        }
        else
        {
            pageNumber.SetText("{0}/{1}", 3, _numActive);
            // For example, 7 upgrades give (7 - 1) / 3 = 2, so pages 0, 1 and 2 show upgrades 1–3,
            // 4–6 and 7.
            _lastPage = (_numActive - 1) / 3;
        }
        
        int[] categories = _world.UpgradeCategories;
        for (int i = 0; i < categories.Length; i++)
        {
            if (categories[i] == 0)
            {
                categoryIcons[i].color = imageColorEmpty;
                categoryCounts[i].color = textColorEmpty;
            }
            else
            {
                categoryIcons[i].color = imageColorFilled;
                categoryCounts[i].color = textColorFilled;
            }
            categoryCounts[i].SetText("{0}", categories[i]);
        }

        // Both arrows are disabled when everything fits on one page.
        navigation[0].SetDisabled(_lastPage == 0);
        navigation[1].SetDisabled(_lastPage == 0);
        
        _page = 0;
        // Passing false keeps the reset silent.
        SetPage(false);
    }
    
    
    public void PageLeft()
    {
        if (_lastPage == 0)
            return;

        // Paging left from the first page wraps to the last one.
        if (_page == 0)
            _page = _lastPage;
        else
            _page--;
        
        SetPage(true);
    }
    
    
    public void PageRight()
    {
        if (_lastPage == 0)
            return;

        if (_page == _lastPage)
            _page = 0;
        else
            _page++;

        SetPage(true);
    }
    
    
    public void Navigate(Vector2 direction)
    {
        if (direction.x < 0.0f)
        {
            PageLeft();
            navigation[0].Animate(true, false);
        }
        else if (direction.x > 0.0f)
        {
            PageRight();
            navigation[1].Animate(true, false);
        }
    }


    private void SetPage(bool play_sound)
    {
		// Sound plays only when the caller asks for it and the sound setting is Full.
		if (play_sound && _settings.Sound == SoundLevel.Full)
			_source.Play();
        
        if (_numActive < 4)
            pageNumber.SetText("{0}/{1}", _numActive, _numActive);
        else
        {
            // The counter shows the position of the last visible upgrade. For example, page 2 of 7
            // gives 9, which is clamped to 7 and shows "7/7".
            int last_shown = (_page + 1) * 3;
            if (last_shown > _numActive)
                last_shown = _numActive;
            pageNumber.SetText("{0}/{1}", last_shown, _numActive);
        }
        
        for (int i = 0; i < 3; i++)
        {
            int upgrade_index = _page * 3 + i;
            // Slots 0 to 2 of the current page are read before the null check, so the array must
            // reach index _page * 3 + 2. A null slot hides its card.
            if (_upgrades[upgrade_index] == null)
            {
                cards[i].gameObject.SetActive(false);
                continue;
            }
            cards[i].gameObject.SetActive(true);
            cards[i].SetCard(_upgrades[upgrade_index], _world.CurrentTheme.Cover(), _upgrades[upgrade_index].price);
        }
    }
    

    private void Awake()
    {
        _settings = Settings.Instance;
        _source = GetComponent<AudioSource>();
	}
}
