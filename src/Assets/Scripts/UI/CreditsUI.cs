using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Credits screen with tabbed pages. SetPage plays the click sound at SoundLevel.Full, moves the
/// tabs, shows only the chosen page and records it in _page; UpdatePage steps between pages 0 and 1
/// and wraps around. The other PageUI actions do nothing here.
/// </summary>
public class CreditsUI : PageUI
{
/* Variables*/
	[Header("Components")]
	public GameObject[] pages;
	private AudioSource _source;
	private Settings _settings;
	private int _page;

/* Methods */
	public void ButtonTeam()
	{
		SetPage(0, false);
	}

	public void ButtonTesters()
	{
		SetPage(1, false);
	}

	public override bool SetPage(int page, bool navigation)
	{
		if (_settings.Sound == SoundLevel.Full) { _source.Play(); }
		tabs.SetPage(page, navigation);

		for (int i = 0; i < pages.Length; i++)
		{
			pages[i].SetActive(i == page);
		}
		_page = page;
		return true;
	}

	public override void UpdatePage(int amount, bool navigation)
	{
		var page = _page + amount;

		// The step wraps over two pages: from _page 1 with amount +1 the result is 2, which
		// becomes 0; from 0 with -1 it becomes 1.
		if (page < 0) { page = 1; }
		else if (page > 1) { page = 0; }

		SetPage(page, navigation);
	}

	public override bool Navigate(Vector2 direction)
	{
		// This reports navigation as handled without moving anything. RootNavigation and
		// UpdateOrientation return false instead.
		return true;
	}

	public override void Submit()
	{}

	public override void SecondaryAction()
	{}

	public override void TertiaryAction()
	{}
	
	public override bool RootNavigation()
	{
		return false;
	}

	public override bool UpdateOrientation(bool vertical)
	{
		return false;
	}

/* Monobehavior Methods */
	private void Awake()
	{
		_source = GetComponent<AudioSource>();
		_settings = Settings.Instance;
		_page = 0;
	}
}
