using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ButtonScript's twin for a UI toggle: ray hover and press swap the sprites directly.
/// </summary>
public class ToggleScript : MonoBehaviour
{
    private Sprite normalSprite;
    private GameObject toggleObject;
    private Toggle toggle;
    private Image image;
    // Start is called before the first frame update
    void Start()
    {
        toggleObject = gameObject;
        toggle = toggleObject.GetComponent<Toggle>();
        image = toggleObject.GetComponent<Image>();
        // Cached before any status change so that Normal can restore the starting sprite.
        normalSprite = image.sprite;
        Vector2 rtSize = toggleObject.GetComponent<RectTransform>().sizeDelta;
        // Same ray collider as ButtonScript: the RectTransform size, 0.01 deep.
        BoxCollider boxCollider = toggleObject.AddComponent<BoxCollider>();
        boxCollider.size = new Vector3(rtSize.x, rtSize.y, 0.01f);
        boxCollider.center = new Vector3(0, 0, 0);
    }

    public void setButtonStatus(MainScript.ButtonStatus buttonStatus)
    {
        // Does nothing before Start has run or while the toggle is disabled.
        if (image == null)
        {
            return;
        }
        if (!toggle.enabled)
        {
            return;
        }
        switch (buttonStatus)
        {
            case MainScript.ButtonStatus.Normal:
                image.sprite = normalSprite;
                break;
            case MainScript.ButtonStatus.Hover:
                image.sprite = toggle.spriteState.highlightedSprite;
                break;
            case MainScript.ButtonStatus.Press:
                image.sprite = toggle.spriteState.pressedSprite;
                break;
        }
    }
}
