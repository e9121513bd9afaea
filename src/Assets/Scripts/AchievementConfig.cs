/*
 * Component that exposes the achievement definitions as an inspector-editable array.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementConfig : MonoBehaviour {
	public AchievementDefinition[] achievements;
}
