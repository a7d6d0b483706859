/*
 * Runs a VR guardian setup scene. It waits until the tracking session is ready and the head pose
 * is tracked, then turns off the runtime's own room boundary and recenter. It quits at once when
 * the SLAM tracking mode reads 0, and otherwise opens the ground-height or forward-direction
 * canvas. Canvases switch through a push/pop stack of views, whose BaseController receives appear,
 * back and controller events, while controller hits on objects with the Button_ prefix become
 * hover, press and click states. The ground height lives in currentGroundY and can be snapshotted
 * and restored. The collected outline points are mirrored into the SDK's Z-reversed frame and
 * passed to calibrateRoomSpace before the application quits.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Assertions;
using PVR.Unity;
using PVR;

public class MainScript : MonoBehaviour
{
    /// <summary>
    /// Public static access point, assigned in Awake; it is null before any instance has awoken.
    /// </summary>
    public static MainScript Instance;


    /// <summary>
    /// Controller input phases passed to DealControllerEvent and DealGenericControllerButton. In
    /// dealButtonEvent a Move paired with a Down second phase counts as a press, and an Up paired
    /// with Down or Click fires the click.
    /// </summary>
    public enum EventType
    {
        None,
        Move,
        Down,
        Up,
        Click,
    }

    /// <summary>
    /// Declaration order is a priority: updateButtonDict compares these values, so Press outranks
    /// Hover, which outranks Normal, when several events hit the same button.
    /// </summary>
    public enum ButtonStatus
    {
        Normal,
        Hover,
        Press,
    }

    /// <summary>
    /// Head has no branch in the controller getters, so GetControllerPos and GetControllerForward
    /// return a zero vector for it. GetControllerRotation returns an all-zero quaternion rather
    /// than identity, and GetFireControllerPosY reads the right controller.
    /// </summary>
    public enum AimType
    {
        Left,
        Right,
        Head,
    }

    /// <summary>
    /// Holds the views left by SwitchViewWithPush, and PopView restores the most recent one. The
    /// view on screen is kept apart in m_currentView and is not on the stack.
    /// </summary>
    private Stack<GameObject> m_viewStack = new Stack<GameObject>();

    public float aimInterval = 3.0f;

    //0 check, 1 init
    private int m_setConfig;

    /// <summary>
    /// Filled by initGuardian with the config file path under the persistent data folder.
    /// </summary>
    private string m_configFilePath = "";

    //game node
    public List<GameObject> allButtons;
    /// <summary>
    /// Its local position and rotation are the head pose used for grid follow, the floor marker
    /// centre, posture heights and the saved origin.
    /// </summary>
    public GameObject headObj;
    /// <summary>
    /// Moved to the head every frame and turned by updateCheckRotate, so the panels follow large
    /// head turns.
    /// </summary>
    public GameObject canvasRoot;
    /// <summary>
    /// switchView sets each of these canvases active only when it is the requested view. Only the
    /// first six can be reached by name through GetGameObjectByViewName.
    /// </summary>
    public GameObject canvas_choose_mode;
    public GameObject canvas_quick_mode;
    public GameObject canvas_quick_create_ground;
    public GameObject canvas_custom_create_ground;
    public GameObject canvas_custom_create_border;
    public GameObject canvas_custom_done;
	public GameObject canvas_big_zone_create_ground;
    public GameObject canvas_big_zone_create_forward;
    public GameObject canvas_big_zone_trim_forward;
    public GameObject canvas_big_zone_choose_mode;
    public GameObject canvas_big_zone_vertex_draw;
    public GameObject canvas_big_zone_safe_tips;
    public GameObject canvas_big_zone_spatial_scanning;
    public GameObject canvas_big_zone_create_finish;
    /// <summary>
    /// Parent of the ring and cylinder markers built by ShowCurrentSafeAreaFast. Its X and Z follow
    /// the head in Update, while its Y is the ground height.
    /// </summary>
    public GameObject safeAreaGrid;
    /// <summary>
    /// Parent of the pooled floor markers; updateCurrentSafeAreaYPos places it 0.1 below the ground
    /// height.
    /// </summary>
    public GameObject safeAreaFloor;
    public GameObject controllerRight;
    public GameObject controllerLeft;
    public ToastController toastController;
    /// <summary>
    /// Template cloned by getOneUnusedPoint when the marker pool is empty.
    /// </summary>
    public GameObject basePointer;
    public GameObject forwardCross_follow;
    /// <summary>
    /// Its local rotation and position become the origin yaw and position passed to
    /// calibrateRoomSpace in BigZoneSaveAndFinish.
    /// </summary>
    public GameObject forwardCross_stationary;
    /// <summary>
    /// Last non-null view given to switchView. HideAllView leaves it unchanged, so the next
    /// SwitchViewWithPush still pushes the hidden view.
    /// </summary>
    private GameObject m_currentView;

    /// <summary>
    /// Created by initGuardian in Start; it must exist before any method reads pose, size or save
    /// fields from it.
    /// </summary>
    private PvrGuardian m_pvrGuardian;

    //headObj
    private float m_lastRotateY;
    /// <summary>
    /// True while the canvas turn tween runs; updateCheckRotate starts no new turn until
    /// onRotateComplete clears it.
    /// </summary>
    private bool m_isRotating;
    private bool m_isContinueRotateCheck;
    /// <summary>
    /// Ground heights saved per posture by DoneAdjustSafeAreaYPos in quick mode.
    /// </summary>
    private float m_standY;
    private float m_sitY;

    /// <summary>
    /// Set by checkCommandLineArgs. When true, Update opens the forward view first and never places
    /// the grid and floor at zero.
    /// </summary>
    private bool onlyResetForward;

    private long m_stopTicket;
    /// <summary>
    /// Set by finishProgram so that Update returns at once while the application closes, including
    /// in the editor, where Application.Quit does nothing.
    /// </summary>
    private bool m_isWaitingFinish;
    //transform
    public float currentGroundY;//center point pos y of the boundary shape
    /// <summary>
    /// Y of the floor mesh, which sits 0.1 below the Y passed to updateCurrentSafeAreaYPos whenever
    /// the floor is updated.
    /// </summary>
    public float currentVisionGroundY;
    /// <summary>
    /// Camera Y paired with currentGroundY when that value was last set; it is snapshotted and
    /// restored together with it.
    /// </summary>
    public float groundRelateCameraYPos;
    /// <summary>
    /// Guards the one-time placement of floor and grid at Y zero in Update.
    /// </summary>
    private bool isGroundInited = false;
    /// <summary>
    /// Snapshot written by RecordOriginGrounddY and DoneAdjustSafeAreaYPos and read back by
    /// RestoreLastSafeAreaPosY.
    /// </summary>
    private float originGroundY;
    private float originGroundRelativeCameraY;

    /// <summary>
    /// Throttles the head pose log in Update to once every 3 seconds of real time.
    /// </summary>
    private float m_lastPrintCameraPositionTime = 0;

    /// <summary>
    /// Read once from the runtime config in Update. A value of 0 makes the program quit, and
    /// BigZoneSaveAndFinish writes 2 after calibration.
    /// </summary>
    private int m_slamTrackingMode;
    public int GetSlamTrackingMode(){
        return m_slamTrackingMode;
    }

    public bool GetOnlyResetForward(){
        return onlyResetForward;
    }

    /// <summary>
    /// Loads the localization text from Resources at Text/localization and gives it to
    /// LocalizationManager. It also hides the toast and resets m_setConfig, so the first tracked
    /// Update runs the setup step.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        var textAsset = Resources.Load<TextAsset>(@"Text\localization");
        if (textAsset != null)
        {
            Debug.Log("[VrGuardian] Successed to load localization file.");
        }
        else
        {
            Debug.LogError("[VrGuardian] Failed to load localization file.");
        }
        LocalizationManager.Instance.Init(textAsset.text);
        LocalizationManager.Instance.LoadLanguage();
        toastController.hide();
        m_setConfig = 0;
    }

    // Use this for initialization
    void Start()
    {
        // Keeps Update and tracking running when the window loses focus.
        Application.runInBackground = true;
        Debug.Log("Set run in background true");
        GetAllButtons();
        // initGuardian must run before updatePos and UpdateSize, which write into the guardian
        // object it creates; the Stand and Middle values it sets are what those two calls apply.
        initGuardian();
        updatePos(m_pvrGuardian.gPoseType);
        UpdateSize(m_pvrGuardian.cSizeType);

        // Baseline yaw for updateCheckRotate; after each turn it is replaced by the canvas yaw.
        m_lastRotateY = headObj.transform.localEulerAngles.y;
 
    }

    // Update is called once per frame
    private bool m_check6dof;
    /// <summary>
    /// Each frame, in this order: stop while finishing, wait for the session and a tracked head,
    /// run setup once, place the ground once, log the pose, keep the canvas facing the user, and
    /// slide the grid under the head.
    /// </summary>
    void Update()
    {
        if (m_isWaitingFinish)
        {
            return;
        }

        if (!PVRSession.instance.ready)
        {
            return;
        }

        if(!m_check6dof)
        {
            //Wait until there is a valid 6dof positional tracking signal
            if (PVRSession.instance.headPoseState.StatusFlags == 0)
            {
                return;
            }
            m_check6dof = true;
        }
        // Runs on the first tracked frame only. m_setConfig goes to 1 here, so the config writes
        // and the opening view push happen once.
        if (m_setConfig == 0)
        {
            m_setConfig = 1;
            // Turns off the runtime's own boundary and recenter while this setup runs.
            PVRSession.instance.client.setIntConfig("disable_room_boundary", 1);
            PVRSession.instance.client.setIntConfig("disable_recenter", 1);

            m_slamTrackingMode = PVRSession.instance.client.getIntConfig("slam_tracking_mode", 0);
            // Tracking mode 0 ends the program before any view opens.
            if (m_slamTrackingMode == 0)
            {
                finishProgram();
                return;
            }

            checkCommandLineArgs();
            if (this.onlyResetForward)
            {
                SwitchViewWithPush(canvas_big_zone_create_forward);
            }
            else
            {
                SwitchViewWithPush(canvas_big_zone_create_ground);
            }
        }

        // Skipped in forward-only mode; otherwise, the first time through, the grid goes to Y 0
        // and the floor to -0.1.
        if (!isGroundInited && !onlyResetForward)
        {
            isGroundInited = true;
            updateCurrentSafeAreaYPos(0, true, true);
        }
        

        if (Time.realtimeSinceStartup - m_lastPrintCameraPositionTime > 3)
        {
            Debug.Log("vrguardian 6dof pos camera:" + GetHeadPos().ToString() + ", rotation:" + GetHeadRotation().ToString());
            m_lastPrintCameraPositionTime = Time.realtimeSinceStartup;
        }

        updateCheckRotate();

        // Only X and Z follow the head; Y keeps the ground height set elsewhere.
        var tmpPos = safeAreaGrid.transform.localPosition;
        tmpPos.x = GetHeadPos().x;
        tmpPos.z = GetHeadPos().z;
        safeAreaGrid.transform.localPosition = tmpPos;
    }

    /// <summary>
    /// Back action: returns to the previous view, and does nothing when the stack is empty.
    /// </summary>
    public void onBack()
    {
        PopView();
    }

    private float m_lastUpdatePointTime;
    /// <summary>
    /// Rebuilds the floor markers around the head at most every 0.1 s of real time. The outer
    /// radius is the guardian size radius but never below 1, so a size radius of 0.6 still shows
    /// markers out to 1.
    /// </summary>
    public void UpdateFloorPoint()
    {
        
        var curTime = Time.realtimeSinceStartup;
        if (curTime - m_lastUpdatePointTime > 0.1f)
        {
            var checkPos = new Vector3(GetHeadPos().x, 0, GetHeadPos().z);

            var radius = m_pvrGuardian.getSizeRadius();
            // Snapping is relative to the origin, so the markers stay on one fixed 0.2 lattice as
            // the head moves.
            var list = getSelfAreaGround(checkPos, new Vector3(0, 0, 0), radius < 1 ? 1 : radius);
            updatePointPos(list);

            m_lastUpdatePointTime = curTime;
        }

    }

    /// <summary>
    /// Destroys every child of the floor whose name starts with BasePointer, inactive pooled ones
    /// included. It empties both lists, so later calls instantiate fresh markers.
    /// </summary>
    public void HideFloorPoint()
    {
        foreach (Transform t in safeAreaFloor.transform)
        {
            if (t.name.StartsWith("BasePointer"))
            {
                Destroy(t.gameObject);
            }
        }

        m_pointerList.Clear();
        m_unusedPointerList.Clear();
    }


    /// <summary>
    /// Reconciles the shown markers with posList. A marker whose position matches an entry keeps it
    /// and claims it, unmatched markers return to the pool, and each still-unclaimed entry gets a
    /// marker. Matching works because positions are recomputed identically from the same snapped
    /// lattice, so a small head move reuses most markers.
    /// </summary>
    private void updatePointPos(List<CheckPos> posList)
    {
        //clear all unuseable point
        foreach (var pos in posList)
        {
            pos.isUsed = false;
        }

        // Removals are gathered first because returnPointer edits m_pointerList, which this loop
        // is still walking.
        var removeList = new List<GameObject>();
        foreach (var p in m_pointerList)
        {
            var pos = findPos(p.transform.localPosition, posList);
            if (pos != null)
            {
                pos.isUsed = true;
            }
            else
            {
                removeList.Add(p);
            }
        }

        foreach (var removeP in removeList)
        {
            returnPointer(removeP);
        }

        //add new point for currentPos
        foreach (var pos in posList)
        {
            if (!pos.isUsed)
            {
                var o = getOneUnusedPoint();

                o.transform.localPosition = pos.pos;
                pos.isUsed = true;

                o.SetActive(true);

                // New markers start almost flat and grow in X and Z to 0.02 over one second; Y
                // stays at 0.001.
                o.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
                o.transform.DOScaleX(0.02f, 1);
                o.transform.DOScaleZ(0.02f, 1);

                m_pointerList.Add(o);
            }
        }
    }

    /// <summary>
    /// Takes the oldest pooled marker, or clones basePointer under the floor when the pool is
    /// empty. The caller positions and activates it.
    /// </summary>
    private GameObject getOneUnusedPoint()
    {
        if (m_unusedPointerList.Count > 0)
        {
            var resultPointer = m_unusedPointerList[0];
            m_unusedPointerList.RemoveAt(0);

            return resultPointer;
        }

        var pointer = Instantiate(basePointer);
        pointer.transform.parent = safeAreaFloor.transform;

        return pointer;
    }

    /// <summary>
    /// Moves a marker from the live list to the pool and deactivates it; the object is kept for
    /// reuse, not destroyed.
    /// </summary>
    private void returnPointer(GameObject pointer)
    {
        m_unusedPointerList.Add(pointer);
        m_pointerList.Remove(pointer);
        pointer.SetActive(false);
    }

    /// <summary>
    /// Linear search that returns the first entry within isSamePoint's tolerance, or null.
    /// </summary>
    private CheckPos findPos(Vector3 findPos, List<CheckPos> posList)
    {
        foreach (var pos in posList)
        {
            if (isSamePoint(findPos, pos.pos))
            {
                return pos;
            }
        }

        return null;

    }

    /// <summary>
    /// The per-axis tolerance of 0.000001 is tight enough that in practice only identically
    /// computed grid positions match.
    /// </summary>
    private bool isSamePoint(Vector3 pos1, Vector3 pos2)
    {
        if (Mathf.Abs(pos1.x - pos2.x) < 0.000001 && Mathf.Abs(pos1.y - pos2.y) < 0.000001 && Mathf.Abs(pos1.z - pos2.z) < 0.000001)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds a 29 by 29 grid of points 0.2 apart around currentPos, snapped to the 0.2 lattice
    /// relative to originPos. It then keeps only the points in a ring between 0.5 and radius from
    /// the snapped centre. Every point takes originPos.y.
    /// </summary>
    private List<CheckPos> getSelfAreaGround(Vector3 currentPos, Vector3 originPos, float radius)
    {
        var resultList = new List<CheckPos>();

        float distanceX = currentPos.x - originPos.x;
        float distanceZ = currentPos.z - originPos.z;

		//对齐到0.2的格子
        float nearValueX = getNearValue(distanceX);
        float nearValueZ = getNearValue(distanceZ);

		//对齐后的位置
        Vector3 newCenterPos = new Vector3(originPos.x + nearValueX, originPos.y, originPos.z + nearValueZ);

		
        // Offsets i and j run from 0 to 14, and the branches mirror them into quadrants without
        // repeats. +i+j is always added, -i-j unless both are zero, and the mixed-sign points only
        // when both are nonzero. That gives 225 + 224 + 196 + 196 = 841 points, reaching 2.8
        // either side of the centre.
        for (int i = 0; i < 15; i++)
        {
            for (int j = 0; j < 15; j++)
            {
                var newPos = new Vector3(newCenterPos.x + i * 0.2f, newCenterPos.y, newCenterPos.z + j * 0.2f);
                resultList.Add(new CheckPos(newPos));

                if (i > 0 && j > 0)
                {
                    var newPos2 = new Vector3(newCenterPos.x + i * 0.2f, newCenterPos.y, newCenterPos.z - j * 0.2f);
                    resultList.Add(new CheckPos(newPos2));
                }

                if (!(i == 0 && j == 0))
                {
                    var newPos3 = new Vector3(newCenterPos.x - i * 0.2f, newCenterPos.y, newCenterPos.z - j * 0.2f);
                    resultList.Add(new CheckPos(newPos3));
                }

                if (i > 0 && j > 0)
                {
                    var newPos4 = new Vector3(newCenterPos.x - i * 0.2f, newCenterPos.y, newCenterPos.z + j * 0.2f);
                    resultList.Add(new CheckPos(newPos4));
                }
            }
        }

        //过滤不在圆内的点
        resultList = clipToRound(resultList, newCenterPos, 0.5f, radius);

        return resultList;
    }

    /// <summary>
    /// Snaps to a multiple of 0.2 by truncating toward zero: 0.47 gives (int)2.35 = 2, so 0.4, and
    /// -0.47 gives -0.4.
    /// </summary>
    private float getNearValue(float value)
    {
        return (int)(value * 5) / 5f;
    }

    /// <summary>
    /// Keeps points strictly between the two radii, so the snapped centre itself and points exactly
    /// 0.5 away are dropped. No grid point lies beyond 2.8 on an axis, so radii above about 3.96
    /// keep the whole square.
    /// </summary>
    private List<CheckPos> clipToRound(List<CheckPos> posList, Vector3 centerPos, float minRadius, float maxRadius)
    {
        var resultList = new List<CheckPos>();
        foreach (var pos in posList)
        {
            var distance = (pos.pos - centerPos).magnitude;
            if (distance > minRadius && distance < maxRadius)
            {
                resultList.Add(pos);
            }
        }

        return resultList;
    }

    /// <summary>
    /// DeltaAngle(cur, last) is last minus cur. Turning the head 60 degrees to a higher yaw gives
    /// -60, which passes the 45 degree threshold, so startRotate spins the canvas by +60. Turns of
    /// 45 degrees or less leave the canvas in place.
    /// </summary>
    private void updateCheckRotate()
    {
        canvasRoot.transform.position = GetHeadPos();
        var curY = headObj.transform.localEulerAngles.y;
        // The signed turn in -180..180, so a small turn across 0 (350 to 10) stays small.
        var deltaRotateY = Mathf.DeltaAngle(curY, m_lastRotateY);

        if (!m_isRotating)
        {
            if (deltaRotateY < -45 || deltaRotateY > 45)
            {
                startRotate(deltaRotateY);
            }
        }

    }

    /// <summary>
    /// Tweens the canvas yaw by the negated delta over 0.3 s; m_isRotating blocks new turns until
    /// the tween finishes.
    /// </summary>
    private void startRotate(float deltaRotateY)
    {
        canvasRoot.transform.DOBlendableRotateBy(new Vector3(0, -deltaRotateY, 0), 0.3f).SetEase(Ease.InOutSine).OnComplete(onRotateComplete);
        m_isRotating = true;
        m_isContinueRotateCheck = true;
    }

    /// <summary>
    /// After the turn, the canvas yaw rather than the head yaw becomes the reference, so the next
    /// check measures how far the head has moved away from the panels.
    /// </summary>
    private void onRotateComplete()
    {
        m_lastRotateY = canvasRoot.transform.localEulerAngles.y;
        m_isRotating = false;
    }

    private bool isZero(float value)
    {
        return Mathf.Abs(value) < 0.000001f;
    }

    /// <summary>
    /// Activates only the canvas equal to view and hides the rest; null hides them all. A non-null
    /// view also becomes m_currentView, its BaseController (if any) gets willAppear and the
    /// guardian data, and the button list is rebuilt, since it depends on which objects are active.
    /// </summary>
    private void switchView(GameObject view)
    {
        canvas_choose_mode.SetActive(canvas_choose_mode == view);
        canvas_quick_mode.SetActive(canvas_quick_mode == view);
        canvas_quick_create_ground.SetActive(canvas_quick_create_ground == view);
        canvas_custom_create_ground.SetActive(canvas_custom_create_ground == view);
        canvas_custom_create_border.SetActive(canvas_custom_create_border == view);
        canvas_custom_done.SetActive(canvas_custom_done == view);
    	canvas_big_zone_create_ground.SetActive(canvas_big_zone_create_ground == view);
        canvas_big_zone_create_forward.SetActive(canvas_big_zone_create_forward == view);
        canvas_big_zone_trim_forward.SetActive(canvas_big_zone_trim_forward == view);
        canvas_big_zone_choose_mode.SetActive(canvas_big_zone_choose_mode == view);
        canvas_big_zone_vertex_draw.SetActive(canvas_big_zone_vertex_draw == view);
        canvas_big_zone_safe_tips.SetActive(canvas_big_zone_safe_tips == view);
        canvas_big_zone_spatial_scanning.SetActive(canvas_big_zone_spatial_scanning == view);
        canvas_big_zone_create_finish.SetActive(canvas_big_zone_create_finish == view);

        // if a view (not null) is switch to then record it as current view
        if(view != null){
          m_currentView = view;

          var controller = view.GetComponent<BaseController>();
          if (controller != null)
          {
              controller.willAppear();
              controller.reloadSaveAreaData(m_pvrGuardian);
          }

          GetAllButtons();
        }
    }

    /// <summary>
    /// Local position of the head object: the frame in which the ground Y, the grid and the saved
    /// origin are measured.
    /// </summary>
    public Vector3 GetHeadPos()
    {
        return headObj.transform.localPosition;
    }

    public Quaternion GetHeadRotation()
    {
        return headObj.transform.localRotation;
    }

    /// <summary>
    /// Returns a world-space position, unlike the local head pose.
    /// </summary>
    public Vector3 GetControllerPos(AimType type)
    {
        Vector3 resultV3 = new Vector3();

        if (type == AimType.Left)
        {
            resultV3 = controllerLeft.transform.position;
        }
        else if (type == AimType.Right)
        {
            resultV3 = controllerRight.transform.position;
        }

        return resultV3;
    }

    public Quaternion GetControllerRotation(AimType type)
    {
        Quaternion resultQ = new Quaternion();
        if (type == AimType.Left)
        {
            resultQ = controllerLeft.transform.rotation;
        }
        else if (type == AimType.Right)
        {
            resultQ = controllerRight.transform.rotation;
        }

        return resultQ;
    }
    public Vector3 GetControllerForward(AimType type)
    {
        Vector3 resultV3 = new Vector3();

        if (type == AimType.Left)
        {
            resultV3 = controllerLeft.transform.forward;
        }
        else if (type == AimType.Right)
        {
            resultV3 = controllerRight.transform.forward;
        }

        return resultV3;
    }

    /// <summary>
    /// Only these six canvases are reachable by name; any other string, including the big zone
    /// canvas names, gives null.
    /// </summary>
    public GameObject GetGameObjectByViewName(string viewName)
    {
        switch (viewName)
        {
            case "Canvas_custom_create_ground":
                return canvas_custom_create_ground;
            case "Canvas_quick_create_ground":
                return canvas_quick_create_ground;
            case "Canvas_custom_create_border":
                return canvas_custom_create_border;
            case "Canvas_choose_mode":
                return canvas_choose_mode;
            case "Canvas_custom_done":
                return canvas_custom_done;
            case "Canvas_quick_mode":
                return canvas_quick_mode;
        }

        return null;
    }

    public void ShowToast(string str, int time)
    {
        toastController.showToast(str, time);
    }

    public void HideToast()
    {
        toastController.hide();
    }

    /// <summary>
    /// Unknown names are ignored, and the view and stack stay unchanged.
    /// </summary>
    public void SwitchViewWithPush(string viewName)
    {
        var go = GetGameObjectByViewName(viewName);
        if (go != null)
        {
            SwitchViewWithPush(go);
        }
    }

    /// <summary>
    /// Pushes the current view, if any, before showing the new one, so PopView can return to it.
    /// </summary>
    public void SwitchViewWithPush(GameObject view)
    {
        if (m_currentView != null)
        {
            m_viewStack.Push(m_currentView);
        }

        switchView(view);
    }

    /// <summary>
    /// Hides every canvas without clearing m_currentView or the stack.
    /// </summary>
    public void HideAllView()
    {
        switchView(null);
    }

    /// <summary>
    /// Removes every ring and cylinder marker under the grid.
    /// </summary>
    public void HideCurrentSafeArea()
    {
		int i = 0;
		// Destroy is deferred to the end of the frame, so childCount does not shrink while the
		// index walks the children.
		while (i < safeAreaGrid.transform.childCount) {
			UnityEngine.Object.Destroy (safeAreaGrid.transform.GetChild (i++).gameObject);
		}

    }

    /// <summary>
    /// Tells the current view's BaseController that it is being left, then shows the popped view
    /// without pushing anything.
    /// </summary>
    public void PopView()
    {
        if (m_viewStack.Count > 0)
        {
            var curr = m_currentView.GetComponent<BaseController>();
            if (curr != null)
            {
                curr.willBack();
            }

            var view = m_viewStack.Pop();
            switchView(view);
        }
    }

    /// <summary>
    /// Collects objects tagged HoverControl. FindGameObjectsWithTag finds only active objects, and
    /// SetButtonStatusAll resets this list on each call.
    /// </summary>
    public void GetAllButtons()
    {
        allButtons = new List<GameObject>(GameObject.FindGameObjectsWithTag("HoverControl"));
        foreach (GameObject o in allButtons)
        {
            if (!o.activeInHierarchy)
            {
                allButtons.Remove(o);
            }
        }
        Debug.Log("[VrGuardian] getAllButtons find:"+allButtons.Count+" buttons");
    }

    private void updatePos(PvrGuardian.PosType pos)
    {
        m_pvrGuardian.gPoseType = pos;
    }

    public void UpdateSize(PvrGuardian.SizeType size)
    {
        m_pvrGuardian.setSizeType(size);
    }

    /// <summary>
    /// Loads the guardian settings from pxr_guardian.txt in the persistent data folder, then forces
    /// the pose to Stand and the size to Middle whatever the file held.
    /// </summary>
    private void initGuardian()
    {
        m_configFilePath = Application.persistentDataPath + "/pxr_guardian.txt";
        m_pvrGuardian = ConfigReader.getInstance().loadConfig(m_configFilePath);
        m_pvrGuardian.gPoseType = PvrGuardian.PosType.Stand;
        m_pvrGuardian.cSizeType = PvrGuardian.SizeType.Middle;
    }

    /// <summary>
    /// Example: posY -1.6 with both flags set puts the grid at -1.6 and the floor mesh and
    /// currentVisionGroundY at -1.7. With neither flag set, nothing moves.
    /// </summary>
    private void updateCurrentSafeAreaYPos(float posY, bool needUpdateFloor, bool needUpdateGrid)
    {
        if (needUpdateFloor)
        {
            Vector3 tmpPos = safeAreaFloor.transform.localPosition;
            tmpPos.y = posY - 0.1f;
            currentVisionGroundY = posY - 0.1f;
            safeAreaFloor.transform.localPosition = tmpPos;
        }

        if (needUpdateGrid)
        {
            Vector3 tmpPos2 = safeAreaGrid.transform.localPosition;
            tmpPos2.y = posY;
            safeAreaGrid.transform.localPosition = tmpPos2;
        }
    }

    /// <summary>
    /// Only lowers the ground. With currentGroundY at -1.6, yPos -1.7 is taken and returns true,
    /// while -1.5 returns false. Only the floor mesh moves; the grid keeps its Y.
    /// </summary>
    public bool ChangeSafeAreaYPosAuto(float yPos, float relateCameraYPos)
    {
        if (currentGroundY < yPos)
        {
            //如果你的手高于地面高度，会一直贴着手变高，因此直接返回false忽略不生效
            return false;
        }

        currentGroundY = yPos;
        groundRelateCameraYPos = relateCameraYPos;
        updateCurrentSafeAreaYPos(currentGroundY, true, false);

        return true;
    }

    /// <summary>
    /// Sets the ground and camera Y unconditionally and leaves the snapshot alone, so
    /// RestoreLastSafeAreaPosY can still undo it.
    /// </summary>
    public void ChangeSafeAreaYPosWithoutSave(float yPos, float relateCameraYPos, bool needUpdateFloor, bool needUpdateGrid)
    {
        currentGroundY = yPos;
        groundRelateCameraYPos = relateCameraYPos;
        updateCurrentSafeAreaYPos(currentGroundY, needUpdateFloor, needUpdateGrid);
    }

    //点击站/坐后，默认判断地面高度并存储
    //1. 站着，初始为 头部与地板距离为-1.6
    //2. 坐着,  初始为 头部与地板距离为-1.3
    public void OnPostureSelectd(PvrGuardian.PosType posType)
    {
        var pos = GetHeadPos();
        m_pvrGuardian.gPoseType = posType;

        //仅当进行手动微调时，站立坐的修改需要保存，自动修改时不保存ground-Y
        float headPosY = pos.y;
        // Example: standing with the head at 1.7 gives ground 0.1; sitting with the head at 1.2
        // gives -0.1. Grid and floor both move.
        if (posType == PvrGuardian.PosType.Stand)
        {
            float newY = headPosY - 1.6f;
            ChangeSafeAreaYPosWithoutSave(newY, headPosY, true, true);

            Debug.Log("onPostureSelectd Set cGroundY for stand:" + newY + ", headPosY:" + headPosY);
        }
        else
        {
            float newY = headPosY - 1.3f;
            ChangeSafeAreaYPosWithoutSave(newY, headPosY, true, true);

            Debug.Log("onPostureSelectd Set cGroundY for sit:" + newY + ", headPosY:" + headPosY);
        }
    }

    /// <summary>
    /// Rebuilds the grid preview. It clears the old children, draws a thin ring at the size-based
    /// radius around the grid origin, and places one cylinder per ground point returned for 30
    /// degree spacing, each yawed 30 degrees less than the one before, starting at 90.
    /// </summary>
    public void ShowCurrentSafeAreaFast()
    {
        Vector3 center = new Vector3(0, 0, 0);
        var posList = m_pvrGuardian.getGroundPointBySizeTypeWithAngleSpacing(30, 0, center);

		int i = 0;
		while (i < safeAreaGrid.transform.childCount) {
			UnityEngine.Object.Destroy (safeAreaGrid.transform.GetChild (i++).gameObject);
		}
		var showRadius = PvrGuardian.getDistanceFromSize(m_pvrGuardian.cSizeType);
        // 7200 segments make 14400 vertices, within the 16-bit index limit of a default mesh.
        var ring = DrawRing("圆", Vector3.zero, 360 * 20, showRadius, 0.025f);
        ring.transform.parent = safeAreaGrid.transform;
        ring.transform.localPosition = Vector3.zero;

        // Loaded once per call and cloned for each ground point.
        GameObject cubePrefab = (GameObject)Resources.Load("Prefabs/SafeAreaClinder");

        var currentIndex = 0;
        foreach (var pos in posList)
        {
            var cube = Instantiate(cubePrefab);
            //计算Y的朝向

            //index 0:90 1:60, 2:30, 3, 0, 4:-30, 5:-60, 6:-90
            int rotationY = 90 - (currentIndex * 30);

            cube.transform.Rotate(0, rotationY, 0, Space.Self);

            cube.transform.parent = safeAreaGrid.transform;
            cube.transform.localPosition = pos;

            currentIndex++;


        }
    }

    /// <summary>
    /// Builds a flat ring mesh with its own emissive material. Vertices 0..segments-1 form the
    /// outer circle at innerRadius + thickness and the next segments form the inner one, with two
    /// triangles per segment. With 4 segments: outer 0..3, inner 4..7; segment 0 gives (0,1,5) and
    /// (0,5,4), and the last wraps to (3,0,4) and (3,4,7).
    /// </summary>
    public static GameObject DrawRing(string name, Vector3 center, int segments, float innerRadius, float thickness)
    {
        Material lineMaterial = new Material(Shader.Find("Standard"));
        lineMaterial.name = "Ring Material";
        lineMaterial.EnableKeyword("_EMISSION");
        // Scaling by 200 makes the emission far brighter than the base colour.
        lineMaterial.SetColor("_EmissionColor", new Color(0, 1f, 1f) * 200);

        GameObject circle = new GameObject();
        circle.name = name;
        var mf = circle.AddComponent<MeshFilter>();
        var renderer = circle.AddComponent<MeshRenderer>();
        renderer.material = lineMaterial;

        var mesh = mf.mesh;
        mesh.Clear();
        Vector3[] vertices = getVerticesFromCenter(center, segments, innerRadius);
        var verticesList = new List<Vector3>(getVerticesFromCenter(center, segments, innerRadius + thickness));
        verticesList.AddRange(vertices);
        Vector3[] orderVertices = verticesList.ToArray();

        mesh.vertices = orderVertices;

        // Two triangles of three indices each per segment.
        int[] triangles = new int[segments * 2 * 3];
        int triCount = 0;
        for (int i = 0; i < segments; i++)
        {
            if (i != segments - 1)
            {
                triangles[triCount + 0] = i;
                triangles[triCount + 1] = i + 1;
                triangles[triCount + 2] = segments + 1 + i;
                triangles[triCount + 3] = i;
                triangles[triCount + 4] = segments + 1 + i;
                triangles[triCount + 5] = segments + 0 + i;
            }
            else
            {
                triangles[triCount + 0] = i;
                triangles[triCount + 1] = 0;
                triangles[triCount + 2] = segments;
                triangles[triCount + 3] = i;
                triangles[triCount + 4] = segments;
                triangles[triCount + 5] = segments + 0 + i;
            }
            triCount = triCount + 6;
        }

        mesh.triangles = triangles;
        return circle;
    }

    /// <summary>
    /// Spaces the points evenly with a step of 2π/segments. Point 0 lies on +Z and X follows the
    /// sine, so the point a quarter of the way round sits on +X. It logs the step on each call.
    /// </summary>
    private static Vector3[] getVerticesFromCenter(Vector3 center, int segments, float radius)
    {
        var verticesArr = new Vector3[segments];
        float angle = 2 * Mathf.PI / segments;
        Debug.Log("angle=" + angle);
        for (int i = 0; i < segments; i++)
        {
            float x = center.x + radius * Mathf.Sin(angle * i);
            float z = center.y + radius * Mathf.Cos(angle * i);
            verticesArr[i] = new Vector3(x, center.y, z);
        }
        return verticesArr;
    }

    /// <summary>
    /// Takes a snapshot before an adjustment, so RestoreLastSafeAreaPosY can undo it.
    /// </summary>
    public void RecordOriginGrounddY()
    {
        originGroundY = currentGroundY;
        originGroundRelativeCameraY = groundRelateCameraYPos;
        Debug.Log("安全区记录临时Y:" + originGroundY);
    }

    /// <summary>
    /// Reverts to the last snapshot and moves both floor and grid there.
    /// </summary>
    public void RestoreLastSafeAreaPosY()
    {
        currentGroundY = originGroundY;
        groundRelateCameraYPos = originGroundRelativeCameraY;

        Debug.Log("安全区还原Y:" + currentGroundY);

        updateCurrentSafeAreaYPos(currentGroundY, true, true);
    }

    /// <summary>
    /// Commits the current height. Quick mode also keeps it as the stand or sit height for the
    /// current posture, and every call updates the snapshot so a later restore returns here.
    /// </summary>
    public void DoneAdjustSafeAreaYPos(bool isQuick)
    {
        if (isQuick)
        {
            if (m_pvrGuardian.gPoseType == PvrGuardian.PosType.Stand)
            {
                m_standY = currentGroundY;
            }
            else
            {
                m_sitY = currentGroundY;
            }
        }

        //保存
        originGroundY = currentGroundY;
        originGroundRelativeCameraY = groundRelateCameraYPos;
    }



    /// <summary>
    /// Any AimType other than Left, including Head, reads the right controller.
    /// </summary>
    public float GetFireControllerPosY(AimType aimType)
    {
        var go = controllerRight;
        if (aimType == AimType.Left)
        {
            go = controllerLeft;
        }

        return go.transform.position.y;
    }

    /// <summary>
    /// Stores a boundary outline made of the guardian's ground points at 5 degree spacing around
    /// the head, at the current ground height; SaveAndFinish later writes this list.
    /// </summary>
    public void SeralizeGroundPointAndShowBySizeType()
    {
        var pos = GetHeadPos();
        var posList = m_pvrGuardian.getGroundPointBySizeTypeWithAngleSpacing(5, currentGroundY, pos);
        RefreshGroundPosList(posList);
    }

    public void SetBoundaryType(PvrGuardian.BoundaryType boundaryType)
    {
        m_pvrGuardian.gBoundaryType = boundaryType;
    }

    /// <summary>
    /// Logs, stamps the stop time in milliseconds and sets m_isWaitingFinish before asking the
    /// application to quit.
    /// </summary>
    private void finishProgram()
    {
        Debug.Log("[PCVR] VRGuardain finish!");
        m_stopTicket = (long)(Time.realtimeSinceStartup * 1000);
        m_isWaitingFinish = true;

        Application.Quit();
    }

    /// <summary>
    /// Fills the guardian's mesh colour (the green of SetButtonGreen with alpha 0xa0/255), a
    /// trigger distance of 0.2, a UV scale of 2 and the head rotation as origin. It then calibrates
    /// the room from m_groundPosList around the head and quits, without changing the tracking mode.
    /// </summary>
    public void SaveAndFinish()
    {
        m_pvrGuardian.gMeshColor_R = 0x34 / 255.0f;
        m_pvrGuardian.gMeshColor_G = 0xc9 / 255.0f;
        m_pvrGuardian.gMeshColor_B = 0;
        m_pvrGuardian.gMeshColor_A = 0xa0 / 255.0f;

        m_pvrGuardian.gTriggerDistance = 0.2f;

        var rotation = GetHeadRotation();
        m_pvrGuardian.gOriginPoint_Rotation_X = rotation.x;
        m_pvrGuardian.gOriginPoint_Rotation_Y = rotation.y;
        m_pvrGuardian.gOriginPoint_Rotation_Z = rotation.z;
        m_pvrGuardian.gOriginPoint_Rotation_W = rotation.w;

        m_pvrGuardian.gUVScale = 2;

        SetBoundaryData(m_groundPosList);

        finishProgram();
    }

    /// <summary>
    /// Sets the same guardian fields, but the origin pose comes from the stationary forward cross,
    /// and the tracking mode is set to 2 after calibration.
    /// </summary>
    public void BigZoneSaveAndFinish()
    {
        m_pvrGuardian.gMeshColor_R = 0x34 / 255.0f;
        m_pvrGuardian.gMeshColor_G = 0xc9 / 255.0f;
        m_pvrGuardian.gMeshColor_B = 0;
        m_pvrGuardian.gMeshColor_A = 0xa0 / 255.0f;

        m_pvrGuardian.gTriggerDistance = 0.2f;

        var rotation = this.forwardCross_stationary.transform.localRotation;
        m_pvrGuardian.gOriginPoint_Rotation_X = rotation.x;
        m_pvrGuardian.gOriginPoint_Rotation_Y = rotation.y;
        m_pvrGuardian.gOriginPoint_Rotation_Z = rotation.z;
        m_pvrGuardian.gOriginPoint_Rotation_W = rotation.w;

        m_pvrGuardian.gUVScale = 2;

        // Each point keeps X and takes -Z as its second coordinate, so (1, 0, 2) becomes (1, -2).
        pvrVector2f[] points = new pvrVector2f[m_groundPosList.Count];
        int i = 0;
        foreach (var pos in m_groundPosList)
        {
            pvrVector2f point;
            point.x = pos.x;
            point.y = -pos.z;
            points[i] = point;
            i++;
        }

        //SDK坐标系和unity的Z轴相反
        rotation.x *= -1;
        rotation.y *= -1;
        // Negating X and Y mirrors the rotation across Z, which reverses the yaw: a 30 degree yaw
        // becomes -30, read back by eulerAngles as 330, so radY is about 5.76.
        var yAngle = rotation.eulerAngles.y;
        var radY = Mathf.Deg2Rad * yAngle;

        pvrVector3f originPosition;
        originPosition.x = this.forwardCross_stationary.transform.localPosition.x;
        originPosition.y = currentGroundY;
        originPosition.z = -1 * this.forwardCross_stationary.transform.localPosition.z;

        Debug.Log("[PCVR] Call calibrateRoomSpace, floor height is " + originPosition.y);
        // i equals the number of converted points, so the whole array is passed.
        pvrResult result = PVRSession.instance.client.calibrateRoomSpace(originPosition, radY, points, (uint)i);
        Debug.Log("[PCVR] Call calibrateRoomSpace, result = " + result);

        // Written only after calibration; its result is logged, not checked.
        result = PVRSession.instance.client.setIntConfig("slam_tracking_mode", 2);
        Debug.Log("[PCVR] Call setIntConfig slam_tracking_mode, result = " + result);

        HideCurrentSafeArea();
        finishProgram();
    }

    /// <summary>
    /// Also re-enables the Button component, which dealButtonEvent requires before it reacts.
    /// </summary>
    public static void SetButtonGreen(GameObject button)
    {
        var image = button.GetComponent<Image>();
        //color from html #34c900
        image.color = new Color(0x34 / 255.0f, 0xc9 / 255.0f, 0x00 / 255.0f);
        button.GetComponent<Button>().enabled = true;
    }

    /// <summary>
    /// Disabling the Button component makes dealButtonEvent ignore this object unless it also
    /// carries a Toggle.
    /// </summary>
    public static void SetButtonGray(GameObject button)
    {
        var image = button.GetComponent<Image>();
        image.color = Color.gray;
        button.GetComponent<Button>().enabled = false;
    }


    //boundary data
    public class CheckPos
    {
        public Vector3 pos;
        /// <summary>
        /// Claim flag, used only inside updatePointPos, that pairs each grid position with at most
        /// one marker.
        /// </summary>
        public bool isUsed = false;

        public CheckPos(Vector3 pos)
        {
            this.pos = pos;
            this.isUsed = false;
        }
    };

    /// <summary>
    /// Markers currently shown on the floor; m_unusedPointerList holds deactivated ones for reuse.
    /// </summary>
    List<GameObject> m_pointerList = new List<GameObject>();
    List<GameObject> m_unusedPointerList = new List<GameObject>();

    /// <summary>
    /// Boundary outline written by SaveAndFinish and BigZoneSaveAndFinish and replaced by
    /// RefreshGroundPosList.
    /// </summary>
    List<Vector3> m_groundPosList = new List<Vector3>();

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<Vector3> GetGroundPosList()
    {
        return m_groundPosList;
    }

    /// <summary>
    /// Clears the old list object before adopting the caller's list by reference. Anyone still
    /// holding the list from GetGroundPosList sees it emptied, and later edits to groundPosList
    /// show here.
    /// </summary>
    public void RefreshGroundPosList(List<Vector3> groundPosList)
    {
        m_groundPosList.Clear();
        m_groundPosList = groundPosList;
    }

    /// <summary>
    /// Converts the points to the SDK frame and takes the origin from head X and -Z at the ground
    /// height. The yaw comes from the mirrored head rotation, as in BigZoneSaveAndFinish; the
    /// method then calibrates and clears the grid preview.
    /// </summary>
    private void SetBoundaryData(List<Vector3> groundPosList)
    {
        pvrVector2f[] points = new pvrVector2f[groundPosList.Count];
        int i = 0;
        foreach (var pos in groundPosList)
        {
            pvrVector2f point;
            point.x = pos.x;
            point.y = -pos.z;
            points[i] = point;
            i++;
        }

        //SDK坐标系和unity的Z轴相反
        var rotation = GetHeadRotation();

        rotation.x *= -1;
        rotation.y *= -1;
        var yAngle = rotation.eulerAngles.y;
        var radY = Mathf.Deg2Rad * yAngle;

        pvrVector3f originPosition;
        originPosition.x = GetHeadPos().x;
        originPosition.y = currentGroundY;
        originPosition.z = -1 * GetHeadPos().z;

        //以头部所在位置为原点，计算其他点的坐标
        //再根据头部位置和和头部偏转角，矫正boundary平面到正面朝向的正确位置
        //share coordinate system to unity
        pvrResult result = PVRSession.instance.client.calibrateRoomSpace(
            originPosition,
            radY,
            points,
            (uint)i);

        Debug.Log("[PCVR] Call calibrateRoomSpace, result = " + result);

        HideCurrentSafeArea();
    }

    /// <summary>
    /// Passes a raw controller button event to the current view's controller, if it has one, with
    /// the controller's world position and forward.
    /// </summary>
    public void DealGenericControllerButton(AimType aimType, GameObject controllerGo, GameObject hitGameObject, pvrButton buttonNum, EventType eventType)
    {
        var viewController = m_currentView.GetComponent<BaseController>();
        if (viewController != null)
        {
            viewController.onDealWithGenericButtonEvent(
            aimType,
            controllerGo.transform.position,
            controllerGo.transform.forward,
            buttonNum,
            eventType,
            hitGameObject
            );
        }
    }

    /// <summary>
    /// The current view's controller sees every event first and consumes it by returning true from
    /// onTouchMove. Only otherwise do hits on objects with the Button_ prefix update the status map
    /// and possibly click. Without a current view, nothing happens.
    /// </summary>
    public void DealControllerEvent(AimType aimType, GameObject controllerGo, GameObject hitGameObject, Vector3 hitPoint,
                                    EventType eventType, EventType eventType2, ref Dictionary<GameObject, ButtonStatus> buttonStatusDict)
    {
        if (m_currentView == null)
        {
            return;
        }

        var viewController = m_currentView.GetComponent<BaseController>();

        if (viewController != null && viewController.onTouchMove(
            aimType,
            controllerGo.transform.position,
            controllerGo.transform.forward,
            eventType,
            hitGameObject
            ))
        {
            return;
        }

        if (hitGameObject != null && hitGameObject.name.StartsWith("Button_"))
        {
            dealButtonEvent(hitGameObject, eventType, eventType2, ref buttonStatusDict);
        }
    }

    /// <summary>
    /// Resets every collected button to Normal, then applies each map entry; entries for objects
    /// not in allButtons have no effect.
    /// </summary>
    public void SetButtonStatusAll(Dictionary<GameObject, ButtonStatus> buttonStatusDict)
    {
        //default button, all set to Normal
        setButtonStatus(allButtons, null, ButtonStatus.Normal);

        foreach (var button in buttonStatusDict.Keys)
        {
            var buttonStatus = buttonStatusDict[button];
            setButtonStatus(allButtons, button, buttonStatus);
        }
    }

    /// <summary>
    /// With a null hoverButton, sets every item to Normal and returns null; otherwise sets only the
    /// first matching item and returns it.
    /// </summary>
    private GameObject setButtonStatus(List<GameObject> buttonList, GameObject hoverButton,
                                        ButtonStatus buttonStatus)
    {
        foreach (GameObject item in buttonList)
        {

            if (hoverButton != null)
            {
                if (item == hoverButton)
                {
                    setButtonStatus(item, buttonStatus);

                    return item;
                }
            }
            else
            {
                setButtonStatus(item, ButtonStatus.Normal);
            }
        }

        return null;
    }

    /// <summary>
    /// ButtonScript takes precedence over ToggleScript, and an object with neither is left alone.
    /// </summary>
    private void setButtonStatus(GameObject btnObject, ButtonStatus status)
    {
        var buttonScript = btnObject.GetComponent<ButtonScript>();
        if (buttonScript != null)
        {
            buttonScript.setButtonStatus(status);
            return;
        }

        var toggleScript = btnObject.GetComponent<ToggleScript>();
        if (toggleScript != null)
        {
            toggleScript.setButtonStatus(status);
            return;
        }
    }

    /// <summary>
    /// Acts on enabled, interactable Buttons or on any Toggle. The event pair is mapped to a status
    /// and merged into the map, and a click fires on Click or on an Up following Down or Click.
    /// </summary>
    private void dealButtonEvent(GameObject hitGameObject, EventType eventType, EventType eventType2,
                                 ref Dictionary<GameObject, ButtonStatus> buttonStatusDict)
    {
        if (eventType == EventType.Down || eventType == EventType.Up || eventType == EventType.Click)
        {
            Debug.Log("dealButtonEvent:" + eventType + ", eventType2:" + eventType2);
        }

        var button = hitGameObject.GetComponent<Button>();
        var toggle = hitGameObject.GetComponent<Toggle>();
        if ((button != null && button.interactable && button.enabled) || toggle != null)
        {
            var name = hitGameObject.name;

            ButtonStatus buttonStatus = ButtonStatus.Normal;

            // Example: Move with second phase Down gives Press, Move with anything else gives
            // Hover, and Up gives Normal.
            switch (eventType)
            {
                case EventType.Move:
                    if (eventType2 == EventType.Down)
                    {
                        buttonStatus = ButtonStatus.Press;
                    }
                    else
                    {
                        buttonStatus = ButtonStatus.Hover;
                    }
                    break;
                case EventType.Down:
                    buttonStatus = ButtonStatus.Press;
                    break;
                case EventType.Up:
                case EventType.Click:
                case EventType.None:
                    buttonStatus = ButtonStatus.Normal;
                    break;
                default:
                    break;
            }

            if (buttonStatusDict != null)
            {
                updateButtonDict(ref buttonStatusDict, hitGameObject, buttonStatus);
            }


            //it has fired
            if ((eventType == EventType.Up && (eventType2 == EventType.Down || eventType2 == EventType.Click)) || eventType == EventType.Click)
            {
                onButtonClicked(hitGameObject);
            }
        }
    }

    /// <summary>
    /// A Button invokes its onClick listeners; a Toggle is only ever switched on here, never off.
    /// </summary>
    private bool onButtonClicked(GameObject gameObject)
    {
        var button = gameObject.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.Invoke();
            return true;
        }

        var toggle = gameObject.GetComponent<Toggle>();
        if (toggle != null)
        {
            toggle.isOn = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Keeps the highest status per object while the map lives. A Hover after a Press on the same
    /// button leaves Press, and a Press after a Hover replaces it.
    /// </summary>
    private void updateButtonDict(ref Dictionary<GameObject, ButtonStatus> buttonStatusDict, GameObject button, ButtonStatus buttonStatus)
    {
        if (buttonStatusDict.ContainsKey(button))
        {
            var oldStatus = buttonStatusDict[button];
            if (buttonStatus > oldStatus)
            {
                buttonStatusDict[button] = buttonStatus;
            }
        }
        else
        {
            buttonStatusDict[button] = buttonStatus;
        }
    }

    /// <summary>
    /// Sets onlyResetForward when the exact argument -ResetFroward is present; when async GPU
    /// readback is unsupported, no arguments are read.
    /// </summary>
    private void checkCommandLineArgs(){
        // Only when readback is supported
        if (SystemInfo.supportsAsyncGPUReadback)
        {
            // GetCommandLineArgs() return an array from system command line input, including program name at first item
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if(arg == "-ResetFroward"){ //use this option to only run forware angle calibration proc 
                    this.onlyResetForward = true;
                    break;
                }
            }
        }
    }
}
