/*
 * Floor-height screen for the large zone. In the Auto state, Update polls the runtime's suggested
 * floor height and keeps the highest value. Once 50 frames pass without a higher value, it
 * animates the safe-area floor to that height and then switches to Free, which unlocks Next and
 * Redo. Redo enters a manual state in which, each frame, the floor follows the lower of the
 * connected controllers. An Up event on this canvas then sets the floor 4 cm below the firing
 * controller and returns to Free.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using PVR;
using PVR.Unity;

public class BigZoneCreateGroundController : BaseController
{
    /// <summary>
    /// Auto polls the suggestion, Free lets the user continue, and Artifial tracks controllers so
    /// the floor can be set by hand.
    /// </summary>
    enum FloorTestStatus {
        Auto,
        Free,
        Artifial
    }

    public GameObject bgImage;
    public GameObject btnNext;
    public GameObject btnRedo;
    private Vector2 bgSize;

    private Color originalNextBtnColor;
    private Color originalRedoBtnColor;

    private FloorTestStatus testStatus = FloorTestStatus.Auto;
    /// <summary>
    /// Starts at float.MinValue so the first suggestion, whatever its value, counts as higher and
    /// resets the frame count.
    /// </summary>
    private float floorHeight = float.MinValue;
    /// <summary>
    /// Frames since the last higher suggestion: 50 starts the move, and any higher value means the
    /// move has already started.
    /// </summary>
    private int checkFrame = 0;

    void Awake()
    {
		RectTransform rect = bgImage.GetComponent<RectTransform>();
        bgSize = rect.sizeDelta;
    }
		
    // Use this for initialization
    void Start()
    {
        // Colours are saved here so the Free branch can restore them.
        originalNextBtnColor = btnNext.GetComponent<Image>().color;
        originalRedoBtnColor = btnRedo.GetComponent<Image>().color;
    }

    /// <summary>
    /// Tween completion callback: switching to Free unlocks the buttons, and the detected height is
    /// applied through ChangeSafeAreaYPosAuto.
    /// </summary>
    void OnMoveComplete() {
        testStatus = FloorTestStatus.Free;
        float headPosY = MainScript.Instance.GetHeadPos().y;
        MainScript.Instance.ChangeSafeAreaYPosAuto(floorHeight, headPosY);
    }

    void Update() {
        MainScript.Instance.UpdateFloorPoint();
        if (testStatus == FloorTestStatus.Auto) {
            // Example: readings 0.1, 0.2, 0.2, ... reset the count at 0.2; equal readings only
            // increment it, so the move starts after 50 more frames.
            if (checkFrame < 50) {
                float newHeight = PVRSession.instance.client.getFloatConfig("suggest_floor_level_height", 0.0f);
                if (newHeight > floorHeight) {
                    floorHeight = newHeight;
                    checkFrame = 0;
                }
                else {
                    checkFrame++;
                }
            }
            else if (checkFrame == 50) {
                // The one-second move starts once; OnMoveComplete then switches to Free.
                checkFrame++;
                MainScript.Instance.safeAreaFloor.transform.DOMoveY(floorHeight, 1.0f, false).OnComplete(() => { OnMoveComplete(); });
            }
            // The buttons stay locked for the whole Auto state, including while the tween runs.
            btnNext.GetComponent<Image>().color = Color.gray;
            btnNext.GetComponent<Button>().enabled = false;
            btnNext.GetComponent<Button>().interactable = false;
            btnRedo.GetComponent<Image>().color = Color.gray;
            btnRedo.GetComponent<Button>().enabled = false;
            btnRedo.GetComponent<Button>().interactable = false;
        }
        else if (testStatus == FloorTestStatus.Free) {
            // Re-applied every frame while the state is Free.
            btnNext.GetComponent<Image>().color = originalNextBtnColor;
            btnNext.GetComponent<Button>().enabled = true;
            btnNext.GetComponent<Button>().interactable = true;
            btnRedo.GetComponent<Image>().color = originalRedoBtnColor;
            btnRedo.GetComponent<Button>().enabled = true;
            btnRedo.GetComponent<Button>().interactable = true;
        }
        else if (testStatus == FloorTestStatus.Artifial) {
            btnNext.GetComponent<Image>().color = Color.gray;
            btnNext.GetComponent<Button>().enabled = false;
            btnNext.GetComponent<Button>().interactable = false;
            btnRedo.GetComponent<Image>().color = Color.gray;
            btnRedo.GetComponent<Button>().enabled = false;
            btnRedo.GetComponent<Button>().interactable = false;

            bool leftConnected = PVRSession.instance.isDeviceConnected(pvrTrackedDeviceType.LeftController);
            bool rightConnected = PVRSession.instance.isDeviceConnected(pvrTrackedDeviceType.RightController);
            // With no controller connected, the floor is left unchanged this frame.
            if (!leftConnected && !rightConnected)
                return;

            // float.MaxValue for a disconnected side makes Mathf.Min pick the connected one; for
            // example, only the right controller at 0.9 gives 0.9.
            float leftPosY = float.MaxValue;
            float rightPosY = float.MaxValue;
            if (leftConnected) {
                leftPosY = MainScript.Instance.GetFireControllerPosY(MainScript.AimType.Left);
            }
            if (rightConnected) {
                rightPosY = MainScript.Instance.GetFireControllerPosY(MainScript.AimType.Right);
            }

            float posY = Mathf.Min(leftPosY, rightPosY);
            float headPosY = MainScript.Instance.GetHeadPos().y;
            MainScript.Instance.ChangeSafeAreaYPosAuto(posY, headPosY);
        }
    }

    public override void willAppear()
    {
        base.willAppear();

        float headPosY = MainScript.Instance.GetHeadPos().y;
        // Resets the floor to 0 without saving and restarts the 50-frame count, and the highest
        // suggestion, each time the screen appears.
        MainScript.Instance.ChangeSafeAreaYPosWithoutSave(0, headPosY, true, true);
        testStatus = FloorTestStatus.Auto;
        floorHeight = float.MinValue;
        checkFrame = 0;
    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        RectTransform rect = bgImage.GetComponent<RectTransform>();
        rect.sizeDelta = bgSize;
    }

    //-----------------------------按钮回调-----------------------------
    public void On_BigZoneCreateGround_Redo() {
        // Switches to manual tracking; Update locks the buttons from the next frame.
        testStatus = FloorTestStatus.Artifial;
    }

    public void On_BigZoneCreateGround_Next() {
        MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_create_forward);
    }

    public void On_BigZoneCreateGround_Quit() {
        Application.Quit();
        pvrResult res = PVRSession.instance.client.setIntConfig("slam_tracking_mode", 0);
        Debug.Log("[PCVR] Call setIntConfig slam_tracking_mode, result = " + res);
    }

    //-----------------------------功能函数-----------------------------
    public void onHandCreateGround_Fire(MainScript.AimType aimType) {
        // Sets the floor 4 cm below the controller reading; for example, 0.10 becomes 0.06.
        float firePosY = MainScript.Instance.GetFireControllerPosY(aimType);
        firePosY = firePosY - 0.04f;
        float headPosY = MainScript.Instance.GetHeadPos().y;
        MainScript.Instance.ChangeSafeAreaYPosWithoutSave(firePosY, headPosY, true, false);
        // Returning to Free stops per-frame controller tracking and unlocks the buttons on the
        // next Update.
        testStatus = FloorTestStatus.Free;
    }

    public override bool onTouchMove(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, MainScript.EventType eventType, GameObject hitGameObject) {
        if (hitGameObject != null && hitGameObject.name != "Canvas_big_zone_create_ground") {
            return false;
        }

        // Touches are ignored unless Redo has put the screen into manual mode.
        if (testStatus != FloorTestStatus.Artifial)
            return false;

        // Logs every event except Move and None.
        if (eventType != MainScript.EventType.Move && eventType != MainScript.EventType.None)
            Debug.Log("BigZoneCreateGroundController: onTouchEvent:" + aimType + "," + eventType);
        if (eventType == MainScript.EventType.Up) {
            onHandCreateGround_Fire(aimType);
            return true;
        }
        return false;
    }
}
