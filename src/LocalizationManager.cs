using UnityEngine;

/// <summary>
/// Root of a key/value table of interface text, in the shape JsonUtility fills.
/// </summary>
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
