/*
 * Loads key/value text pairs from a JSON file once into a dictionary and answers lookups, falling
 * back to the key itself when an entry is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Holds the interface text, loaded from StreamingAssets/localizedText.json; one instance lives across
/// scenes.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
	public static LocalizationManager instance;
	Dictionary<string, string> localizedText;

	void Awake()
	{
		// Any second copy, for example one from reloading a scene, destroys itself, so the first
		// instance and its loaded dictionary stay.
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		localizedText = new Dictionary<string, string>();
		string json = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "localizedText.json"));
		// If a key appears more than once, the later entry overwrites the earlier one.
		foreach (LocalizationItem item in JsonUtility.FromJson<LocalizationData>(json).items)
			localizedText[item.key] = item.value;
	}

	public string GetLocalizedValue(string key)
	{
		string value;
		// A missing key returns the key itself, so the raw key shows on screen instead of an
		// error.
		return localizedText.TryGetValue(key, out value) ? value : key;
	}
}

[System.Serializable]
public class LocalizationData
{
	public LocalizationItem[] items;
}

[System.Serializable]
public class LocalizationItem
{
	public string key;
	public string value;
}
