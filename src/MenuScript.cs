using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// The menu's shared actions that the game screens call.
/// </summary>
public class MenuScript : MonoBehaviour
{
	const string storeUrl = "market://details?id=com.example.xiangqi";

	public static void rate()
	{
		Application.OpenURL(storeUrl);
	}

	public static void shareWithFriends()
	{
		Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u=" + System.Uri.EscapeDataString(storeUrl));
	}

	public static void ShowInterstitial()
	{
		if (Advertisement.IsReady())
			Advertisement.Show();
	}
}
