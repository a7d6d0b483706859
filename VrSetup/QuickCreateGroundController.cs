/*
 * Lets the user set the ground height of a quick-mode safe area. The height is taken either
 * continuously while this view is visible or once when a trigger is released. In Update, the
 * lowest connected controller height, or in head-only mode the head height, is passed each frame
 * to MainScript's automatic adjustment. A release event on this canvas calls
 * onQuickCreateGround_Fire, which applies that controller's height, less a small offset, without
 * saving it. Next commits the height and leaves the view, while Back restores the previous height.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// 快速边界-调整地面高度 （调整地面高度时用到的这个界面）
/// </summary>
public class QuickCreateGroundController : BaseController
{
    public GameObject bgImage;          // 背景图片
    public GameObject btnNext;          // 下一步

    public GameObject imageLogo;

    private Vector2 bgSize;             // 背景默认大小

    public VideoPlayer videoPlayer;
    public VideoClip videoAlps;
    public VideoClip videoFuji;
    public TextLocalization explainText;
    void Awake()
    {
        // The background size is cached once so reset can restore it after a visit has changed it.
        RectTransform rt = bgImage.GetComponent<RectTransform>();
        bgSize = rt.sizeDelta;
    }

    private void Start()
    {
    }

    private void Update()
    {
        // 未连接控制器时调整
        InputSystem.ControllerType controllType = InputSystem.GetControllerType();
        if (controllType == InputSystem.ControllerType.HEAD)
        {
            explainText.SetKey("create_ground_tip_no_contorller");

            float headHeight = MainScript.Instance.GetHeadPos().y;
            // firePosY starts at float.MaxValue, so the first frame uses the head height. After a
            // fire, the lower of the two heights is used.
            float newFireHeight = Mathf.Min(firePosY, headHeight);
            if (MainScript.Instance.ChangeSafeAreaYPosAuto(newFireHeight, headHeight))
            {
                // Once the automatic change reports true, firePosY is reset to the head height, so
                // later frames in head mode follow min(head at that moment, current head).
                firePosY = headHeight;
            }
        }
        else
        { 
            // 连接了控制器时调整

            // 检测每次调整手柄的高度
            explainText.SetKey("create_ground_tip2");

            bool leftConnected = PVR.Unity.PVRSession.instance.isDeviceConnected(PVR.pvrTrackedDeviceType.LeftController);
            bool rightConnected = PVR.Unity.PVRSession.instance.isDeviceConnected(PVR.pvrTrackedDeviceType.RightController);
            if (!leftConnected && !rightConnected)
            {
                // Without a tracked controller nothing is adjusted this frame, and the previous
                // height stays.
                return;
            }
            // float.MaxValue lets the Min below ignore a side that is not connected. Example: left
            // absent and right at 0.42 gives 0.42.
            float leftY = float.MaxValue;
            float rightY = float.MaxValue;
            if (leftConnected)
            {
                leftY = MainScript.Instance.GetFireControllerPosY(MainScript.AimType.Left);
            }
            if (rightConnected)
            {
                rightY = MainScript.Instance.GetFireControllerPosY(MainScript.AimType.Right);
            }

            float newFireHeight = Mathf.Min(leftY, rightY);
            float headHeight = MainScript.Instance.GetHeadPos().y;
            if (MainScript.Instance.ChangeSafeAreaYPosAuto(newFireHeight, headHeight))
            {
                firePosY = headHeight;
            }
        }
    }
    public override void willAppear()
    {
        base.willAppear();
        videoPlayer.clip = videoAlps;
        // Each visit starts from the head height, not from a fire height of an earlier visit.
        firePosY = float.MaxValue;
    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        this.reset();
    }


    /// <summary>
    /// 重置恢复快速创建时初始状态:
    /// 1. 调整 bg 的高度
    /// </summary>
    public void reset()
    {
        bgImage.GetComponent<RectTransform>().sizeDelta = bgSize;
        MainScript.SetButtonGreen(btnNext);
    }

    public void onQuickCreateGround_Next()
    {
        // The height is committed before the view is popped, so the previous view sees the new
        // ground.
        MainScript.Instance.DoneAdjustSafeAreaYPos(true);

        MainScript.Instance.PopView();
    }

    public override void willBack()
    {
        // Leaving through Back discards the adjusted height and puts the last saved ground height
        // back.
        MainScript.Instance.RestoreLastSafeAreaPosY();
    }

    // 快速边界时调整地面高度
    private float firePosY = float.MaxValue;
    public void onQuickCreateGround_Fire(MainScript.AimType aimType)
    {
        Debug.Log("onQuickCreateGround_Fire:" + aimType);
        InputSystem.ControllerType controllType = InputSystem.GetControllerType();
        if (controllType == InputSystem.ControllerType.HEAD)
        {
            firePosY = MainScript.Instance.GetHeadPos().y;
        }
        else
        {
            firePosY = MainScript.Instance.GetFireControllerPosY(aimType);
        }

        // The fired height is lowered by 0.04. Example: a controller at 0.30 sets the ground to
        // 0.26.
        firePosY -= 0.04f;

        float headHeight = MainScript.Instance.GetHeadPos().y;
        MainScript.Instance.ChangeSafeAreaYPosWithoutSave(firePosY, headHeight, true, false);
        MainScript.SetButtonGreen(btnNext);
    }

    public override bool onTouchMove(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, MainScript.EventType eventType, GameObject hitGameObject)
    {
        // A hit on another named object is refused. A null hit is still handled, so a release over
        // nothing fires too.
        if (hitGameObject != null && hitGameObject.name != "Canvas_quick_create_ground")
        {
            // 不是有效的控件，返回
            return false;
        }
        if (eventType != MainScript.EventType.Move && eventType != MainScript.EventType.None)
        {
            Debug.Log("QuickCreateGroundController: onTouchEvent:" + aimType + "," + eventType);
        }
        // Only the release event fires. Down and Move events fall through and return false.
        if (eventType == MainScript.EventType.Up)
        {
            onQuickCreateGround_Fire(aimType);
            return true;
        }

        return false;
    }
}
