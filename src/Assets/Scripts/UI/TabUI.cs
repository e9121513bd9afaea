/*
 * Shows which tab is the current page and whether the page-left and page-right gamepad prompts
 * appear.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabUI : MonoBehaviour
{
    public ButtonUI[] tabs;
    public Image leftPrompt;
    public Image rightPrompt;
    
    public void SetPage(int page, bool navigation)
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].SetToggled(i == page);
            // The tab bounces only when the page was changed by navigation.
            if (navigation && i == page)
                tabs[i].Animate(true, false);
        }
        
        leftPrompt.gameObject.SetActive(Platform.HasGamepadInput);
        rightPrompt.gameObject.SetActive(Platform.HasGamepadInput);
        
        if (Platform.HasGamepadInput)
        {
            Sprite prompt = SteamManager.GetPrompt(Platform.ActiveControllerType, ActionType.MenuPageLeft, false);
            // If no prompt sprite exists for the active controller, the previous sprite stays.
            if (prompt != null)
                leftPrompt.sprite = prompt;
            prompt = SteamManager.GetPrompt(Platform.ActiveControllerType, ActionType.MenuPageRight, false);
            if (prompt != null)
                rightPrompt.sprite = prompt;
        }
    }
}
