/*
 * Screen for picking quick or custom setup. On appear it gives the left and right image buttons
 * their hover, press and selected sprites. Its click handlers push the next canvas by name through
 * MainScript.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChooseModeController : BaseController
{
    public Button buttonImageLeft;
    public Button buttonImageRight;

    public Sprite imageLeftAlps1;
    public Sprite imageLeftAlps2;

    public Sprite imageRightAlps1;
    public Sprite imageRightAlps2;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    public override void willAppear() 
    {
        base.willAppear();
        // Highlighted and selected use the second sprite and pressed uses the first.
        // ButtonScript.setButtonStatus reads highlightedSprite and pressedSprite from a Button's
        // spriteState.
        SpriteState leftState = new SpriteState();
        leftState.highlightedSprite = imageLeftAlps2;
        leftState.pressedSprite = imageLeftAlps1;
        leftState.selectedSprite = imageLeftAlps2;
        buttonImageLeft.spriteState = leftState;


        SpriteState rightState = new SpriteState();
        rightState.highlightedSprite = imageRightAlps2;
        rightState.pressedSprite = imageRightAlps1;
        rightState.selectedSprite = imageRightAlps2;
        buttonImageRight.spriteState = rightState;

    }

    /// <summary>
    /// Reloading saved data only calls reset, whose body is empty.
    /// </summary>
    public override void reloadSaveAreaData(PvrGuardian data)
    {
        reset();

    }

    public void reset() 
    {
    }

    public void onChooseMode_QuickModeClicked()
    {
        MainScript.Instance.SwitchViewWithPush("Canvas_quick_mode");
    }

    public void onChooseMode_CustomModeClicked() 
    {
        // The ground height is recorded through MainScript only on the custom path, before the
        // ground screen opens.
        MainScript.Instance.RecordOriginGrounddY();
        MainScript.Instance.SwitchViewWithPush("Canvas_custom_create_ground");
    }
}
