/*
 * Floor-height calibration screen. Each frame it takes a low point, either the head height or the
 * lower of the connected controllers, and passes it with the head height to
 * MainScript.ChangeSafeAreaYPosAuto. A release event sets the height from the head or the firing
 * controller, 0.04 lower, through ChangeSafeAreaYPosWithoutSave. Going back calls
 * MainScript.RestoreLastSafeAreaPosY, and Next opens the border drawing screen.
 */
using UnityEngine.Video;
using UnityEngine;
using UnityEngine.UI;

public class CustomCreateGroundController : BaseController
{
    public GameObject bgImage;
    public GameObject btnNext;
    public GameObject imageLogo;

    public VideoPlayer videoPlayer;
    public VideoClip videoAlps;
    public VideoClip videoFuji;

    public TextLocalization explainText;
    private Vector2 bgSize;
    /// <summary>
    /// Candidate floor height in head-only mode. It starts at float.MaxValue so the first frame
    /// uses the head height, and reset sets it to the current ground height.
    /// </summary>
    private float firePosY = float.MaxValue;

    void Awake()
    {
        RectTransform rt = bgImage.GetComponent<RectTransform>();
        bgSize = rt.sizeDelta;
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (InputSystem.GetControllerType() == InputSystem.ControllerType.HEAD)
        {
            explainText.SetKey("create_ground_tip_no_contorller");

            float headPosY = MainScript.Instance.GetHeadPos().y;

            // Takes the lower of the two values; firePosY 1.2 with the head at 1.6 gives 1.2.
            float tempFirePosY = Mathf.Min(firePosY, headPosY);
            bool changeResult = MainScript.Instance.ChangeSafeAreaYPosAuto(tempFirePosY, headPosY);
            if (changeResult)
            {
                // When MainScript accepts the change, firePosY moves to the current head height.
                firePosY = headPosY;
            }

        }

        else
        {
            explainText.SetKey("create_ground_tip2");
            bool hasLeftController = PVR.Unity.PVRSession.instance.isDeviceConnected(PVR.pvrTrackedDeviceType.LeftController);
            bool hasRightController = PVR.Unity.PVRSession.instance.isDeviceConnected(PVR.pvrTrackedDeviceType.RightController);
            // With no controller connected, the height is not updated this frame.
            if (!hasLeftController && !hasRightController)
            {
                return;
            }
            // A missing controller stays at float.MaxValue so Mathf.Min picks the connected one;
            // left 0.3 with no right controller gives 0.3.
            float leftControllerPosY = float.MaxValue;
            float rightControllerPosY = float.MaxValue;
            if (hasLeftController)
            {
                leftControllerPosY = MainScript.Instance.GetFireControllerPosY(MainScript.AimType.Left);
            }
            if (hasRightController)
            {
                rightControllerPosY = MainScript.Instance.GetFireControllerPosY(MainScript.AimType.Right);
            }

            float controllerPosY = Mathf.Min(leftControllerPosY, rightControllerPosY);
            float headPosY = MainScript.Instance.GetHeadPos().y;

            bool changeResult = MainScript.Instance.ChangeSafeAreaYPosAuto(controllerPosY, headPosY);
            if (changeResult)
            {
                firePosY = headPosY;
            }
        }

    }

    public override void willAppear()
    {
        base.willAppear();
        // The clip is set to videoAlps each time the screen appears.
        videoPlayer.clip = videoAlps;
    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        reset();
    }

    public void reset()
    {
        RectTransform rt = bgImage.GetComponent<RectTransform>();
        rt.sizeDelta = bgSize;


        MainScript.SetButtonGreen(btnNext);
        // After reset, head-only tracking starts from the current ground height.
        firePosY = MainScript.Instance.currentGroundY;
    }

    public void onCustomCreateGround_Next()
    {
        MainScript.Instance.SwitchViewWithPush("Canvas_custom_create_border");
    }

    public override void willBack() 
    {
        MainScript.Instance.RestoreLastSafeAreaPosY();     
    }

    public void onCustomCreateGround_Fire(MainScript.AimType aimType)
    {
        Debug.Log("onCustomCreateGround_fire:" + aimType);
        if (InputSystem.GetControllerType() == InputSystem.ControllerType.HEAD)
        {
            firePosY = MainScript.Instance.GetHeadPos().y;
        } else
        {
            firePosY = MainScript.Instance.GetFireControllerPosY(aimType);
        }
        // The sampled height is lowered by 0.04 before use; a controller at 0.10 sets 0.06.
        firePosY = firePosY - 0.04f;
        float headPosY = MainScript.Instance.GetHeadPos().y;
        
        MainScript.Instance.ChangeSafeAreaYPosWithoutSave(firePosY, headPosY,true, false);

        MainScript.SetButtonGreen(btnNext);  
    }

    public void onCustomCreateGround_Back()
    {
        MainScript.Instance.PopView();
    }

    public override bool onTouchMove(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, MainScript.EventType eventType, GameObject hitGameObject){
        // A hit on any other object is left unhandled; a null hit or a hit on this canvas itself
        // goes on.
        if (hitGameObject != null && hitGameObject.name != "Canvas_custom_create_ground")
        {
            return false;
        }
        if (eventType != MainScript.EventType.Move && eventType != MainScript.EventType.None)
        {
            Debug.Log("CustomCreateGroundController: onTouchEvent:" + aimType + "," + eventType);
        }

        // Only a release fires; press and move events are not consumed.
        if (eventType == MainScript.EventType.Up)
        {
            onCustomCreateGround_Fire(aimType);
            return true;
        }
        return false;
    }
}
