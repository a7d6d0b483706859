/*
 * Swaps a UI button's sprite by hand from a status value. Start gives the button a thin
 * BoxCollider sized to its rect, so a 3D ray can hit it, and keeps the Image's current sprite as
 * the normal look. setButtonStatus then shows that normal sprite or the Button's highlighted or
 * pressed sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonScript : MonoBehaviour
{
    private Sprite normalSprite;
    private GameObject buttonObject;
    private Button button;
    private Image image;
    // Start is called before the first frame update
    void Start()
    {
        buttonObject = gameObject;
        button = buttonObject.GetComponent<Button>();
        image = buttonObject.GetComponent<Image>();
        // The sprite found at Start is kept as the Normal look, because setButtonStatus overwrites
        // image.sprite later.
        normalSprite= image.sprite;
        Vector2 rtSize = buttonObject.GetComponent<RectTransform>().sizeDelta;
        BoxCollider boxCollider = buttonObject.AddComponent<BoxCollider>();
        // The box is 0.01 deep so the flat rect gets a hit volume; a 200×80 rect gets a
        // 200×80×0.01 box in local units.
        boxCollider.size = new Vector3(rtSize.x, rtSize.y, 0.01f);
        boxCollider.center = new Vector3(0, 0, 0);
    }

    public void setButtonStatus(MainScript.ButtonStatus buttonStatus)
    {
        // image is null until Start has run, so calls made before then change nothing.
        if (image == null)
        {
            return;
        }
        // While the Button is disabled, the sprite it shows stays as it is.
        if (!button.enabled)
        {
            return;
        }
        switch(buttonStatus) 
        {
            case MainScript.ButtonStatus.Normal:
                image.sprite = normalSprite;
                break;
            case MainScript.ButtonStatus.Hover:
                image.sprite = button.spriteState.highlightedSprite;
                break;
            case MainScript.ButtonStatus.Press:
                image.sprite = button.spriteState.pressedSprite;
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
