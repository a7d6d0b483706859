/*
 * Turns PVR controller and head tracking into pointer input for MainScript. Each ready frame,
 * Update polls which hand controllers are connected and whether the dashboard is open.
 * updateAimStatus then shows or hides the controller models, rays and cursors, and turns head
 * aiming on only when neither controller is connected and SLAM tracking mode is 0. LateUpdate
 * raycasts from the head aim source or from each connected controller, moves the cursors to the
 * hits and collects button states, which it hands to MainScript.SetButtonStatusAll. PVR press and
 * release callbacks raycast on the spot and set per-hand held flags, which LateUpdate reads to
 * send Down alongside every Move while a trigger is held.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PVR.Unity;
using PVR;

/// <summary>
/// updateAimStatus activates or deactivates every controller visual of both hands each frame, so
/// those fields are used even when a hand is not connected.
/// </summary>
public class InputSystem : MonoBehaviour, IPVRInputEventTarget
{
    /// <summary>
    /// Records which pointer source drove the last LateUpdate: HEAD when head aiming is enabled,
    /// HAND otherwise.
    /// </summary>
    public enum ControllerType
    {
        HEAD = 0,
        HAND,
    }

    /// <summary>
    /// Holds the outcome of one getAimHitObject raycast. ray is always filled; on a miss isHit is
    /// false, hitObject is null, and hitPoint and hitDistance keep their zero defaults.
    /// </summary>
    public class HitResult
    {
        public bool isHit;
        public float hitDistance;
        public Ray ray;
        public Vector3 hitPoint;
        public GameObject hitObject;
    }

    public HeadAimScript headAimScript;

    public GameObject controllerRightGo;
    public GameObject controllerLeftGo;

    public GameObject controllerRightRay;
    public GameObject controllerLeftRay;

    public GameObject controllerRightImage;
    public GameObject controllerLeftImage;

    public MainScript mainScript;

    public GameObject aimHelperLeftEntity;
    public GameObject aimHelperLeftPoint;
    public GameObject aimHelperRightEntity;
    public GameObject aimHelperRightPoint;
    public GameObject aimHelperHeadEntity;
    public GameObject aimHelperHeadPoint;
    public GameObject aimGroundPointHeadEntity;
    public GameObject aimGroundPointLeftEntity;
    public GameObject aimGroundPointRightEntity;

    /// <summary>
    /// Help images come in two variants. OnApplicationPause picks the Zh pair for Chinese and
    /// Japanese and the En pair for any other language.
    /// </summary>
    public Sprite spriteControllerImageLeftEn;
    public Sprite spriteControllerImageLeftZh;
    public Sprite spriteControllerImageRightEn;
    public Sprite spriteControllerImageRightZh;

    /// <summary>
    /// Update copies these flags each ready frame, and updateAimStatus and LateUpdate read them
    /// later in the same frame.
    /// </summary>
    private bool _isLeftConnected = false;
    private bool _isRightConnected = false;
    private bool _isDashBoardClose = false;
    /// <summary>
    /// Stores the last hit distance per hand, starting at 70. When a ray misses, the cursor is
    /// placed this far along the ray so it stays at the depth of the last hit.
    /// </summary>
    private float lastDistanceLeft = 70.0f;
    private float lastDistanceRight = 70.0f;
    /// <summary>
    /// Counts consecutive ready frames with neither controller connected and resets to 0 as soon as
    /// either one connects.
    /// </summary>
    private int noControllerFrames = 0;
    /// <summary>
    /// Static, so every instance shares it and GetControllerType can read it without a reference.
    /// </summary>
    private static ControllerType controllerType = ControllerType.HAND;


    /// <summary>
    /// Trigger held state per hand, set in OnButtonPress and cleared in OnButtonRelease. While it
    /// is true, LateUpdate passes Down as the second event with each Move.
    /// </summary>
    private bool _leftTriggerPress = false;
    private bool _rightTriggerPress = false;
    /// <summary>
    /// Press time in milliseconds of Time.realtimeSinceStartup, used to decide whether the release
    /// counts as a click.
    /// </summary>
    private long _leftTriggerPressTime = 0;
    private long _rightTriggerPressTime = 0;

    /// <summary>
    /// Held flags for HomeTrigger and GripTrigger. A release is only forwarded when the matching
    /// flag is set.
    /// </summary>
    private bool _leftBPress = false;
    private bool _rightBPress = false;

    private bool _leftGripPress = false;
    private bool _rightGripPress = false;
    public static ControllerType GetControllerType()
    {
        return controllerType;
    }

    /// <summary>
    /// Acts only on resume (pauseStatus false): it rereads the language setting and swaps the help
    /// image sprites to match it.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            LocalizationManager.Instance.LoadLanguage();
            Language cur_language = LocalizationManager.Instance.getLanguage();
            if (cur_language == Language.zh || cur_language == Language.ja)
            {
                controllerLeftImage.GetComponent<UnityEngine.UI.Image>().sprite = spriteControllerImageLeftZh;
                controllerRightImage.GetComponent<UnityEngine.UI.Image>().sprite = spriteControllerImageRightZh;
            }
            else
            {
                controllerLeftImage.GetComponent<UnityEngine.UI.Image>().sprite = spriteControllerImageLeftEn;
                controllerRightImage.GetComponent<UnityEngine.UI.Image>().sprite = spriteControllerImageRightEn;
            }
        }
    }

    void Start()
    {
        
    }

    /// <summary>
    /// Does nothing until the PVR session reports ready.
    /// </summary>
    void Update()
    {
        if(PVRSession.instance.ready)
        {
            bool isLeftConnected = PVRSession.instance.isDeviceConnected(pvrTrackedDeviceType.LeftController);
            bool isRightConnected = PVRSession.instance.isDeviceConnected(pvrTrackedDeviceType.RightController);
            if (!isLeftConnected && !isRightConnected)
            {
                noControllerFrames++;
            }
            else
            {
                noControllerFrames = 0;
            }
            // Comparing with 1 makes the toast appear once, on the first frame of each stretch
            // with no controller, rather than on every frame.
            if(noControllerFrames == 1 && MainScript.Instance.GetSlamTrackingMode() == 0)
            {
                MainScript.Instance.ShowToast(LocalizationManager.Instance.GetLocalizationData("tip_no_controller"), 10000);
            }
            _isLeftConnected = isLeftConnected;
            _isRightConnected = isRightConnected;

            // A missing dashboard_on entry reads as 0, which counts as closed, so the controller
            // visuals stay shown.
            int dashboardOn = PVRSession.instance.client.getIntConfig("dashboard_on", 0);
            _isDashBoardClose = dashboardOn != 1;

            // Runs after the flags are stored, so the visibility and head-aim switch that
            // LateUpdate uses reflect this frame.
            updateAimStatus();
        }
    }

    /// <summary>
    /// Runs after Update, so it sees the head-aim state that updateAimStatus set this frame. It
    /// builds a fresh status dictionary each frame, lets the raycasts fill it, and hands it to
    /// MainScript once at the end.
    /// </summary>
    void LateUpdate()
    {
        if(PVRSession.instance.ready)
        {
            Dictionary<GameObject, MainScript.ButtonStatus> buttonStatusDict = new Dictionary<GameObject, MainScript.ButtonStatus>();
            if (headAimScript.isAimEnabled())
            {
                controllerType = ControllerType.HEAD;
                HeadAimScript.HmdButtonStates status = headAimScript.InternalUpdate();
                // This is a local, so the updated value is lost each frame. A head ray that misses
                // always puts the head cursor 70 along the ray.
                float lastDistanceHead = 70.0f;

                switch (status)
                {
                    case HeadAimScript.HmdButtonStates.Normal:

                        startControllerAimRayCast(MainScript.AimType.Head, headAimScript.primaryRayFrom, aimHelperHeadEntity, aimHelperHeadPoint, ref lastDistanceHead, MainScript.EventType.Move, MainScript.EventType.None, ref buttonStatusDict);
                        break;


                    case HeadAimScript.HmdButtonStates.Down:
                        startControllerAimRayCast(MainScript.AimType.Head, headAimScript.primaryRayFrom, aimHelperHeadEntity, aimHelperHeadPoint, ref lastDistanceHead, MainScript.EventType.Down, MainScript.EventType.None, ref buttonStatusDict);
                        break;

                    case HeadAimScript.HmdButtonStates.Up:
                        // On release, the Up event carries Down as its second event.
                        startControllerAimRayCast(MainScript.AimType.Head, headAimScript.primaryRayFrom, aimHelperHeadEntity, aimHelperHeadPoint, ref lastDistanceHead, MainScript.EventType.Up, MainScript.EventType.Down, ref buttonStatusDict);
                        break;

                    default:
                        Debug.Log("undefined hmd buttons states called!");
                        break;
                }                

            }
            else
            {
                controllerType = ControllerType.HAND;
                // The pose is applied before the raycast so the ray starts from this frame's
                // controller position and rotation.
                if (_isLeftConnected)
                {
                    controllerLeftGo.transform.localPosition = MainScript.Instance.GetControllerPos(MainScript.AimType.Left);
                    controllerLeftGo.transform.localRotation = MainScript.Instance.GetControllerRotation(MainScript.AimType.Left);

                    followControllerImage(MainScript.Instance.GetControllerPos(MainScript.AimType.Left), controllerLeftImage);
                    // Move is sent every frame. The second event is Down while the trigger is
                    // held, so MainScript sees a drag, and None otherwise.
                    startControllerAimRayCast(MainScript.AimType.Left, controllerLeftGo, aimHelperLeftEntity, aimHelperLeftPoint, ref lastDistanceLeft, MainScript.EventType.Move, _leftTriggerPress ? MainScript.EventType.Down : MainScript.EventType.None, ref buttonStatusDict, controllerLeftRay);
                }

                if (_isRightConnected)
                {
                    controllerRightGo.transform.localPosition = MainScript.Instance.GetControllerPos(MainScript.AimType.Right);
                    controllerRightGo.transform.localRotation = MainScript.Instance.GetControllerRotation(MainScript.AimType.Right);

                    followControllerImage(MainScript.Instance.GetControllerPos(MainScript.AimType.Right), controllerRightImage);
                    startControllerAimRayCast(MainScript.AimType.Right, controllerRightGo, aimHelperRightEntity, aimHelperRightPoint, ref lastDistanceRight, MainScript.EventType.Move, _rightTriggerPress ? MainScript.EventType.Down : MainScript.EventType.None, ref buttonStatusDict, controllerRightRay);
                }
            }

            mainScript.SetButtonStatusAll(buttonStatusDict);
        }
    }

    /// <summary>
    /// Places the help image at the controller and turns it to face away from the canvas root. It
    /// is then scaled by a quadratic in its distance to that root: distance 1 gives -0.0416 +
    /// 1.3624 + 0.3291 = 1.6499, and distance 2 gives 2.8875.
    /// </summary>
    private void followControllerImage(Vector3 controllerPos, GameObject controllerImage)
    {
        controllerImage.transform.localPosition = controllerPos;
        Quaternion quaternion = Quaternion.LookRotation(-(mainScript.canvasRoot.transform.position - controllerImage.transform.position), Vector3.up);
        controllerImage.transform.rotation = quaternion;

        float distance = Vector3.Distance(mainScript.canvasRoot.transform.position, controllerImage.transform.position);
        float y = -0.0416f * distance * distance + 1.3624f * distance + 0.3291f;

        controllerImage.transform.localScale = new Vector3(y, y, y);
    }

    /// <summary>
    /// Handles HomeTrigger and GripTrigger. It raycasts from the given hand, with logging because
    /// the event is Down or Up, and forwards the hit object (null on a miss) to MainScript without
    /// moving any cursor.
    /// </summary>
    private void dealWithGenericControllerButton(MainScript.AimType aimType, GameObject controllerGo, pvrButton buttonNum, MainScript.EventType eventType)
    {
        HitResult result = getAimHitObject(aimType, eventType == MainScript.EventType.Down || eventType == MainScript.EventType.Up);
        mainScript.DealGenericControllerButton(aimType, controllerGo, result.hitObject, buttonNum, eventType);
    }

    /// <summary>
    /// Raycasts for one aim source and passes the hit, both events and the shared status dictionary
    /// to MainScript.DealControllerEvent, then updates the cursor and ray visuals. lastDistance is
    /// passed by ref so that a hit updates the caller's stored depth. rayGo is optional and is left
    /// untouched when null, as for the head.
    /// </summary>
    private void startControllerAimRayCast(MainScript.AimType aimType, GameObject controllerGo, GameObject aimHelperEntity, GameObject aimHelperPoint, ref float lastDistance, MainScript.EventType eventType, MainScript.EventType eventType2, ref Dictionary<GameObject, MainScript.ButtonStatus> buttonStatusDict, GameObject rayGo = null)
    {
        HitResult result = getAimHitObject(aimType, eventType == MainScript.EventType.Down || eventType == MainScript.EventType.Up);
        mainScript.DealControllerEvent(aimType, controllerGo, result.hitObject, result.hitPoint, eventType, eventType2, ref buttonStatusDict);

        // Cursor updates are skipped when either helper object is missing; the event has already
        // been sent above.
        if (aimHelperEntity != null && aimHelperPoint != null)
        {
            if(result.isHit)
            {
                aimHelperPoint.SetActive(true);
                aimHelperEntity.transform.localPosition = result.hitPoint;
                Vector3 localScale = aimHelperPoint.transform.localScale;
                // The cursor grows with distance to keep a similar apparent size: a hit at 5 gives
                // 0.008 + 0.05 = 0.058.
                localScale.x = 0.008f + result.hitDistance * 0.01f;
                localScale.y = localScale.x;
                localScale.z = localScale.x;
                aimHelperPoint.transform.localScale = localScale;
                lastDistance = result.hitDistance;

                if(rayGo != null)
                {
                    // Stretches the ray model to reach the hit: a hit at 3 gives a y scale of 0.5.
                    rayGo.transform.localScale = new Vector3(0.2f, result.hitDistance/6.0f, 0.2f);
                }
            }
            else
            {
                // On a miss the cursor entity is still moved and scaled at the last hit depth, but
                // its point is hidden and the ray returns to its full y scale of 1.0.
                Vector3 cursorPosition = result.ray.origin + result.ray.direction * lastDistance;
                aimHelperEntity.transform.localPosition = cursorPosition;
                Vector3 localScale = aimHelperPoint.transform.localScale;
                localScale.x = 0.008f + lastDistance * 0.01f;
                localScale.y = localScale.x;
                localScale.z = localScale.x;
                aimHelperPoint.transform.localScale = localScale;

                aimHelperPoint.SetActive(false);

                if (rayGo != null)
                {
                    rayGo.transform.localScale = new Vector3(0.2f, 1.0f, 0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Called from Update each ready frame. Head aim is on only when no controller is connected and
    /// SLAM tracking mode is 0. Each hand's visuals are shown only when that hand is connected and
    /// the dashboard is closed.
    /// </summary>
    public void updateAimStatus()
    {
        bool isAimEnabled = _isLeftConnected == false && _isRightConnected == false && MainScript.Instance.GetSlamTrackingMode() == 0;
        // The head helpers are toggled only when a head aim script is assigned.
        if (headAimScript != null)
        {
            headAimScript.setAimEnabled(isAimEnabled);
            aimGroundPointHeadEntity.SetActive(isAimEnabled);
            aimHelperHeadPoint.SetActive(isAimEnabled);
            aimHelperHeadEntity.SetActive(isAimEnabled);
        }

        controllerRightGo.SetActive(_isRightConnected && _isDashBoardClose);
        controllerRightRay.SetActive(_isRightConnected && _isDashBoardClose);
        controllerRightImage.SetActive(_isRightConnected && _isDashBoardClose);
        aimHelperRightEntity.SetActive(_isRightConnected && _isDashBoardClose);
        aimGroundPointRightEntity.SetActive(_isRightConnected && _isDashBoardClose);
        controllerLeftGo.SetActive(_isLeftConnected && _isDashBoardClose);
        controllerLeftRay.SetActive(_isLeftConnected && _isDashBoardClose);
        controllerLeftImage.SetActive(_isLeftConnected && _isDashBoardClose);
        aimHelperLeftEntity.SetActive(_isLeftConnected && _isDashBoardClose);
        aimGroundPointLeftEntity.SetActive(_isLeftConnected && _isDashBoardClose);
    }

    /// <summary>
    /// Casts a ray of length 20 along the forward axis of the chosen source. When needLog is set,
    /// the ray origin and the hit are written to the log, on hits only.
    /// </summary>
    public HitResult getAimHitObject(MainScript.AimType aimType, bool needLog)
    {
        HitResult hitResult = new HitResult();
        int rayLength = 20;

        GameObject controllerGo = null;

        switch (aimType)
        {
            case MainScript.AimType.Left:
                controllerGo = controllerLeftGo;
                break;

            case MainScript.AimType.Right:
                controllerGo = controllerRightGo;
                break;

            // Any aim type other than Left or Right uses the head source.
            case MainScript.AimType.Head:
            default:
                controllerGo = headAimScript.primaryRayFrom;
                break;
        }

        RaycastHit hitInfo;
        Ray ray = new Ray(controllerGo.transform.position, controllerGo.transform.forward);
        bool isHit = Physics.Raycast(ray, out hitInfo, rayLength);
        hitResult.ray = ray;

        if (needLog && isHit)
        {
            Debug.Log("探测发出， controller" + controllerGo.name + ", ray from, x:" + ray.origin.x + ", y:" + ray.origin.y + ", z:" + ray.origin.z);
            Debug.Log("探测发生了碰撞1:" + hitInfo.collider.gameObject.name + ", 距离:" + hitInfo.distance + ", x:" + hitInfo.point.x + ", y:" + hitInfo.point.y + ", z:" + hitInfo.point.z);
        }

        if (isHit)
        {
            hitResult.isHit = true;
            hitResult.hitObject = hitInfo.collider.gameObject;
            hitResult.hitPoint = hitInfo.point;
            hitResult.hitDistance = hitInfo.distance;
        }
        else
        {
            hitResult.hitObject = null;
        }

        return hitResult;
    }

    /// <summary>
    /// Dispatches per hand, with hand 0 as left and 1 as right; only the first matching branch runs
    /// and other buttons are ignored. A trigger press raycasts at once with Down and records the
    /// time. HomeTrigger and GripTrigger go through dealWithGenericControllerButton.
    /// </summary>
    public void OnButtonPress(PVRButtonEventData data)
    {
        // This dictionary is filled by the ray cast but never passed on; while the trigger is held,
        // LateUpdate's Move carries the Down that shows the press sprite.
        Dictionary<GameObject, MainScript.ButtonStatus> buttonStatusDict = new Dictionary<GameObject, MainScript.ButtonStatus>();
        if (data.hand == 0 && data.btn == pvrButton.Trigger)
        {
            _leftTriggerPress = true;
            _leftTriggerPressTime = (long)(Time.realtimeSinceStartup * 1000);
            startControllerAimRayCast(MainScript.AimType.Left, controllerLeftGo, aimHelperLeftEntity, aimHelperLeftPoint, ref lastDistanceLeft, MainScript.EventType.Down, MainScript.EventType.None, ref buttonStatusDict, controllerLeftRay);       
        }
        else if (data.hand == 1 && data.btn == pvrButton.Trigger)
        {
            _rightTriggerPress = true;
            _rightTriggerPressTime = (long)(Time.realtimeSinceStartup * 1000);
            startControllerAimRayCast(MainScript.AimType.Right, controllerRightGo, aimHelperRightEntity, aimHelperRightPoint, ref lastDistanceRight, MainScript.EventType.Down, MainScript.EventType.None, ref buttonStatusDict, controllerRightRay);
        }
        else if (data.hand == 0 && data.btn == pvrButton.HomeTrigger)
        {
            _leftBPress = true;
            dealWithGenericControllerButton(MainScript.AimType.Left, controllerLeftGo, pvrButton.HomeTrigger, MainScript.EventType.Down);
        }
        else if (data.hand == 1 && data.btn == pvrButton.HomeTrigger)
        {
            _rightBPress = true;
            dealWithGenericControllerButton(MainScript.AimType.Right, controllerRightGo, pvrButton.HomeTrigger, MainScript.EventType.Down);
        }
        else if(data.hand == 0 && data.btn == pvrButton.GripTrigger)
        {
            _leftGripPress = true;
            dealWithGenericControllerButton(MainScript.AimType.Left, controllerLeftGo, pvrButton.GripTrigger, MainScript.EventType.Down);
        }
        else if (data.hand == 1 && data.btn == pvrButton.GripTrigger)
        {
            _rightGripPress = true;
            dealWithGenericControllerButton(MainScript.AimType.Right, controllerRightGo, pvrButton.GripTrigger, MainScript.EventType.Down);
        }
    }

    /// <summary>
    /// Mirrors OnButtonPress, but each branch also requires its held flag, so a release with no
    /// recorded press is dropped.
    /// </summary>
    public void OnButtonRelease(PVRButtonEventData data)
    {
        Dictionary<GameObject, MainScript.ButtonStatus> buttonStatusDict = new Dictionary<GameObject, MainScript.ButtonStatus>();
        if (data.hand == 0 && data.btn == pvrButton.Trigger && _leftTriggerPress)
        {
            _leftTriggerPress = false;
            // A release within 1500 ms of the press adds Click as the second event. Pressed at
            // 1000 ms and released at 2200 ms gives 1200, so Click; released at 2600 ms gives
            // 1600, so None.
            MainScript.EventType eventType2 = ((long)(Time.realtimeSinceStartup * 1000) - _leftTriggerPressTime) < 1500 ? MainScript.EventType.Click : MainScript.EventType.None;
            startControllerAimRayCast(MainScript.AimType.Left, controllerLeftGo, aimHelperLeftEntity, aimHelperLeftPoint, ref lastDistanceLeft, MainScript.EventType.Up, eventType2, ref buttonStatusDict, controllerLeftRay);
            _leftTriggerPressTime = 0;
        }
        else if (data.hand == 1 && data.btn == pvrButton.Trigger && _rightTriggerPress)
        {
            _rightTriggerPress = false;
            MainScript.EventType eventType2 = ((long)(Time.realtimeSinceStartup * 1000) - _rightTriggerPressTime) < 1500 ? MainScript.EventType.Click : MainScript.EventType.None;
            startControllerAimRayCast(MainScript.AimType.Right, controllerRightGo, aimHelperRightEntity, aimHelperRightPoint, ref lastDistanceRight, MainScript.EventType.Up, eventType2, ref buttonStatusDict, controllerRightRay);
            _rightTriggerPressTime = 0;
        }

        else if (data.hand == 0 && data.btn == pvrButton.HomeTrigger && _leftBPress)
        {
            _leftBPress = false;
            dealWithGenericControllerButton(MainScript.AimType.Left, controllerLeftGo, pvrButton.HomeTrigger, MainScript.EventType.Up);
        }
        else if (data.hand == 1 && data.btn == pvrButton.HomeTrigger && _rightBPress)
        {
            _rightBPress = false;
            dealWithGenericControllerButton(MainScript.AimType.Right, controllerRightGo, pvrButton.HomeTrigger, MainScript.EventType.Up);
        }
        else if (data.hand == 0 && data.btn == pvrButton.GripTrigger && _leftGripPress)
        {
            _leftGripPress = false;
            dealWithGenericControllerButton(MainScript.AimType.Left, controllerLeftGo, pvrButton.GripTrigger, MainScript.EventType.Up);
        }
        else if (data.hand == 1 && data.btn == pvrButton.GripTrigger && _rightGripPress)
        {
            _rightGripPress = false;
            dealWithGenericControllerButton(MainScript.AimType.Right, controllerRightGo, pvrButton.GripTrigger, MainScript.EventType.Up);
        }

    }

    /// <summary>
    /// Touch, untouch and axis events are accepted but ignored.
    /// </summary>
    public void OnButtonTouch(PVRButtonEventData data)
    {
    }

    public void OnButtonUntouch(PVRButtonEventData data)
    {
    }

    public void OnAxisChange(PVRAxisEventData data)
    {
    }
}
