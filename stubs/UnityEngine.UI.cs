// Stand-in for Unity's UI, scene and ads modules (UnityEngine.UI, UnityEngine.SceneManagement,
// UnityEngine.Advertisements): plain components that keep what the scripts set, on the engine stand-in.
namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public float alpha = 1;
		/// <summary>Keeps the target alpha; nothing is drawn.</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { this.alpha = alpha; }
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class InputField : Behaviour
	{
		public string text = "";
	}

	public class Scrollbar : Behaviour
	{
		public float value = 1;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
	}
}

namespace UnityEngine.Advertisements
{
	/// <summary>Ad service stand-in: always ready, and showing an ad prints a line.</summary>
	public static class Advertisement
	{
		public static bool IsReady() { return true; }
		public static void Show() { Engine.Output("ad: shown"); }
	}
}
