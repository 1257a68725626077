/*
 * Replaces the sibling Text component's string with the localized value for key once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
	public string key;

	void Start ()
	{
        Text text = GetComponent<Text> ();

        text.text = LocalizationManager.instance.GetLocalizedValue(key);
    }
}
