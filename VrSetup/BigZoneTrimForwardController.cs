/*
 * Lets the user move and turn the stationary forward cross with a controller ray. A press on
 * "Cross_Origin" starts Point mode: each frame the controller ray meets the ground height, and the
 * cross's X and Z follow the hit when it is less than 5 units from the controller horizontally. A
 * press on an object whose name ends in "_Line" starts Line mode: the controller's frame-to-frame
 * yaw is added to the cross's rotation. Releasing ends either mode. The cross's child colliders
 * are on while this view is shown and off when leaving it or pressing Next.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BigZoneTrimForwardController : BaseController
{
    public GameObject bgImage;
    private Vector2 bgSize;

    enum CatchMode
    {
        None,
        Line,
        Point,
    }

    /// <summary>
    /// Set by the press handler, read every frame in Update, and reset to None on release or when
    /// the view appears.
    /// </summary>
    private CatchMode currentCatchMode;
    private MainScript.AimType currentAimType;
    private Quaternion lastRotation;
    /// <summary>
    /// True until the first Line frame after a press has recorded the controller's rotation.
    /// </summary>
    private bool needInitRotation = true;

    private static readonly float MAX_DISTANCE = 5f;

    void Awake()
    {
        RectTransform rectTransform = bgImage.GetComponent<RectTransform>();
        bgSize = rectTransform.sizeDelta;
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (currentCatchMode == CatchMode.Point)
        {
            Vector3 rayPos = MainScript.Instance.GetControllerPos(currentAimType);
            Vector3 rayDirection = MainScript.Instance.GetControllerForward(currentAimType);
            float currentVisionGroundY = MainScript.Instance.currentVisionGroundY;
            // A ray level with the ground never meets it, so that frame is skipped.
            if (Math.Abs(rayDirection.y) > Mathf.Epsilon)
            {
                // Distance along the ray to the ground height. For example, a controller at y 1.2,
                // ground at 0 and direction y -0.6 give t = 2. A negative t means the ray points
                // away from the ground.
                float t = (currentVisionGroundY - rayPos.y) / rayDirection.y;
                if (t >= 0)
                {
                    Vector3 newPosition = rayPos + t * rayDirection;
                    Vector3 deltaPos = newPosition - rayPos;
                    // 忽略Y方向，我们只关心XZ平面上的位置变动
                    Vector3 deltaPosXZ = new Vector3(deltaPos.x, 0, deltaPos.z);
                    // 判断偏移量大小是否小于最大距离
                    if (deltaPosXZ.magnitude < MAX_DISTANCE)
                    {
                        // 更新MainScript.Instance.forwardCross_stationary的位置
                        Vector3 forwardCrossStationaryPosition = MainScript.Instance.forwardCross_stationary.transform.localPosition;
                        forwardCrossStationaryPosition.x = newPosition.x;
                        forwardCrossStationaryPosition.z = newPosition.z;
                        MainScript.Instance.forwardCross_stationary.transform.localPosition = forwardCrossStationaryPosition;
                    }
                }
            }
        }
        else if (currentCatchMode == CatchMode.Line)
        {
            // 初始化
            if (needInitRotation)
            {
                // The first frame only records the rotation, so the cross does not jump by the
                // controller's whole current orientation.
                lastRotation = MainScript.Instance.GetControllerRotation(currentAimType);
                needInitRotation = false;
                return;
            }
            // 获取从上一次记录的方向到当前方向的旋转值
            Quaternion deltaRotation = MainScript.Instance.GetControllerRotation(currentAimType) * Quaternion.Inverse(lastRotation);
            // 仅保留y轴上的旋转
            Vector3 deltaRotationEulerAngles = deltaRotation.eulerAngles;
            // Only the yaw of the delta is kept, so tilting or rolling the controller does not tip
            // the cross.
            Quaternion yRotation = Quaternion.Euler(0, deltaRotationEulerAngles.y, 0);
            // 使旋转应用于MainScript.Instance.forwardCross_stationary
            Quaternion newRotation = MainScript.Instance.forwardCross_stationary.transform.localRotation;
            // Multiplying on the right turns the cross about its own up axis.
            newRotation *= yRotation;
            MainScript.Instance.forwardCross_stationary.transform.localRotation = newRotation;
            // 更新lastRotation为当前的旋转状态，以备下一帧继续使用
            lastRotation = MainScript.Instance.GetControllerRotation(currentAimType);
        }
    }

    override public void willAppear()
    {
        base.willAppear();
        // Clears any drag left over from an earlier visit.
        currentCatchMode = CatchMode.None;
        needInitRotation = true;
        // 十字架可以交互
        for (int i = MainScript.Instance.forwardCross_stationary.transform.childCount - 1; i >= 0; i--)
        {
            MainScript.Instance.forwardCross_stationary.transform.GetChild(i).GetComponent<BoxCollider>().enabled = true;
        }
    }

    override public void willBack()
    {
        base.willBack();
        // 十字架不可以交互
        for (int i = MainScript.Instance.forwardCross_stationary.transform.childCount - 1; i >= 0; i--)
        {
            MainScript.Instance.forwardCross_stationary.transform.GetChild(i).GetComponent<BoxCollider>().enabled = false;
        }
    }

    override public void reloadSaveAreaData(PvrGuardian data)
    {
        bgImage.GetComponent<RectTransform>().sizeDelta = bgSize;
    }

    override public bool onTouchMove(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, MainScript.EventType eventType, GameObject hitGameObject)
    {
        // Events on any other object go to other handlers; a release there, or on nothing, still
        // ends the drag.
        bool otherObject = hitGameObject != null && hitGameObject.name != "Canvas_big_zone_trim_forward" && !hitGameObject.name.EndsWith("_Line") && hitGameObject.name != "Cross_Origin";
        if (otherObject && eventType != MainScript.EventType.Up)
        {
            return false;
        }

        // A press starts a mode. A release ends it and counts as handled only if it landed on this
        // view's own objects or on nothing. Other events are not handled here.
        switch (eventType)
        {
            case MainScript.EventType.Down:
                onTrimForwardFireDown(aimType, hitGameObject);
                return true;
            case MainScript.EventType.Up:
                currentCatchMode = CatchMode.None;
                needInitRotation = true;
                return !otherObject;
        }
        return false;
    }

    private void onTrimForwardFireDown(MainScript.AimType aimType, GameObject hitGameObject)
    {
        // A press that hits nothing starts no drag.
        if (hitGameObject == null)
        {
            return;
        }

        currentAimType = aimType;
        // A press on the canvas itself records the hand but leaves the mode unchanged.
        if (hitGameObject.name.EndsWith("_Line"))
        {
            currentCatchMode = CatchMode.Line;
        }
        else if (hitGameObject.name == "Cross_Origin")
        {
            currentCatchMode = CatchMode.Point;
        }
    }

    // 确认面朝前方
    public void On_BigZoneTrimForward_Next()
    {
        // When only the forward direction is being reset, the area is saved and finished at once,
        // without moving to mode choice.
        if (MainScript.Instance.GetOnlyResetForward())
        {
            MainScript.Instance.BigZoneSaveAndFinish();
            return;
        }
        // 十字架不可以交互
        for (int i = MainScript.Instance.forwardCross_stationary.transform.childCount - 1; i >= 0; i--)
        {
            MainScript.Instance.forwardCross_stationary.transform.GetChild(i).GetComponent<BoxCollider>().enabled = false;
        }

        MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_choose_mode);
    }
}
