using UnityEngine;

public partial class ProgressUI
{
    public override bool Navigate(Vector2 direction) { return false; }
    private void UpdateSizes() { }
}
