using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the Text on its object to the chosen language's string for an id.
/// </summary>
public class TextLocalization : MonoBehaviour
{
    public void SetKey(string key)
    {
        // A missing id throws in GetLocalizationData.
        GetComponent<Text>().text = LocalizationManager.Instance.GetLocalizationData(key);
    }
}
