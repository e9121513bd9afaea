/*
 * Handles layout and directional input for ProgressUI's score page. Navigate scrolls global scores
 * only on page 2 while the mode list is collapsed. UpdateSizes picks frame offsets and the mode
 * position from the local or global arrays.
 */
using UnityEngine;

public partial class ProgressUI
{
    public override bool Navigate(Vector2 direction)
    {
        if (_page != 2 || mode.IsExpanded) {
            return false;
        }
        if (direction.y > 0f) {
            return scores.ScrollGlobalUp();
        }
        else if (direction.y < 0f) {
            return scores.ScrollGlobalDown();
        }
        return false;
    }

    private void UpdateSizes()
    {
        // Index 0 holds the landscape entries, index 1 the vertical ones.
        int index = _vertical ? 1 : 0;
        if (_page == 2) {
            scoreFrame.offsetMin = globalSizeMin[index];
            scoreFrame.offsetMax = globalSizeMax[index];
            modeFrame.anchoredPosition = globalMode[index];
        }
        else {
            scoreFrame.offsetMin = localSizeMin[index];
            scoreFrame.offsetMax = localSizeMax[index];
            modeFrame.anchoredPosition = localMode[index];
        }
        scores.UpdateOrientation(_vertical);
    }
}
