using UnityEngine;

/// <summary>
/// The online lobby's menu; the game sets isBackFromGame when it returns there.
/// </summary>
public class PUNMenu : MonoBehaviour
{
	public static bool isBackFromGame;
}
