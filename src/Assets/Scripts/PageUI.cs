/*
 * Defines the hooks MainMenuUI calls on whichever page is open; the bool results tell it whether
 * to move focus or change the layout.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class PageUI : MonoBehaviour {
	[Header("Page")]
	public TabUI tabs = null;
	public abstract bool SetPage(int page, bool navigation);
	public abstract void UpdatePage(int amount, bool navigation);
	public abstract bool Navigate(Vector2 direction);
	public abstract void Submit();
	public abstract void SecondaryAction();
	public abstract void TertiaryAction();
	public abstract bool RootNavigation();
	public abstract bool UpdateOrientation(bool vertical);
}
