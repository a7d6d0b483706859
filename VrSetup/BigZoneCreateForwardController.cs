/*
 * Screen where the user fixes the play area's forward direction. Every frame, Update keeps a
 * follow marker at the head's horizontal position and yaw. An Up event on this canvas copies that
 * pose to a stationary marker and unlocks the Next and Trim buttons, which willAppear locks again.
 * When MainScript reports forward-only reset mode, willAppear also reads the stored room boundary,
 * lowers it to floor height and draws it as a closed loop. In that mode Back quits and Next saves
 * and finishes instead of moving on to mode choice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using PVR.Unity;
using PVR;

public class BigZoneCreateForwardController : BaseController
{
    public GameObject bgImage;
    public GameObject btnNext;
    public GameObject btnTrim;
    private Vector2 bgSize;

    /// <summary>
    /// Button colours saved in Awake so setButtonEnabled can restore them after they are greyed
    /// out.
    /// </summary>
    private Color originalNextBtnColor;
    private Color originalTrimBtnColor;

    public LineRenderer lineRenderer;
    /// <summary>
    /// Boundary points in local space; willAppear adds one extra point that repeats the first, so
    /// the line is drawn as a loop.
    /// </summary>
    private List<Vector3> pointsList = new List<Vector3>();

    void Awake()
    {
        RectTransform rect = bgImage.GetComponent<RectTransform>();
		bgSize = rect.sizeDelta;
        originalNextBtnColor = btnNext.GetComponent<Image>().color;
        originalTrimBtnColor = btnTrim.GetComponent<Image>().color;
    }
		
    // Use this for initialization
    void Start()
    {
    }
		
    // Update is called once per frame
    void Update()
    {
        // Keeps the marker's current height and takes only x and z from the head, so the marker
        // slides along at a fixed height.
        Vector3 vTempPosition = MainScript.Instance.forwardCross_follow.transform.localPosition;
        vTempPosition.x = MainScript.Instance.GetHeadPos().x;
        vTempPosition.z = MainScript.Instance.GetHeadPos().z;
        MainScript.Instance.forwardCross_follow.transform.localPosition = vTempPosition;
        // Only the yaw is used, so head pitch and roll never tilt the marker.
        Vector3 dir = MainScript.Instance.GetHeadRotation().eulerAngles;
        MainScript.Instance.forwardCross_follow.transform.localRotation = Quaternion.Euler(0, dir.y, 0);
    }

    public override void willAppear()
    {
        base.willAppear();

        MainScript.Instance.HideFloorPoint();
        MainScript.Instance.forwardCross_follow.SetActive(true);
        MainScript.Instance.forwardCross_stationary.SetActive(false);

        setButtonUnenabled();

        if (MainScript.Instance.GetOnlyResetForward()) {
            // Two calls are made: the first, with a null array, only puts the point count into
            // size; the second fills an array of that length.
            uint size = 0;
            PVRSession.instance.client.getRoomSpaceBoundary(null, ref size);
            // An empty boundary changes nothing. If the second read fails, the floor height below
            // is still applied, but no outline is drawn.
            if (size > 0) {
                pvrVector2f[] boundary = new pvrVector2f [size];
                pvrResult res = PVRSession.instance.client.getRoomSpaceBoundary(boundary, ref size);
                float eyeHeight = PVRSession.instance.client.getFloatConfig("eye_height", 0);
                float headPosY = MainScript.Instance.GetHeadPos().y;
                // The safe-area floor is set to -eyeHeight, the same y given to every boundary
                // point below.
                MainScript.Instance.ChangeSafeAreaYPosAuto(-eyeHeight, headPosY);
                if (res == pvrResult.pvr_success) {
                    pointsList = new List<Vector3>();
                    for (int i = 0; i < boundary.Length; i++) {
                        // The boundary's y becomes negated z; for example, (1.0, 2.0) with
                        // eyeHeight 1.6 becomes (1.0, -1.6, -2.0).
                        Vector3 point = new Vector3(boundary[i].x, -eyeHeight, -boundary[i].y);
                        pointsList.Add(point);
                    }
                    // A copy is passed, so the closing point added next is not in it.
                    MainScript.Instance.RefreshGroundPosList(new List<Vector3>(pointsList));

                    // Repeats the first point: with size 4 the renderer gets 5 positions and the
                    // outline closes.
                    pointsList.Add(pointsList[0]);
                    lineRenderer.positionCount = (int)size + 1;
                    lineRenderer.SetPositions(pointsList.ToArray());
                }
            }
        }
    }

    public override void willBack()
    {
        base.willBack();

        MainScript.Instance.forwardCross_follow.SetActive(false);
        MainScript.Instance.forwardCross_stationary.SetActive(false);
    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        RectTransform rect = bgImage.GetComponent<RectTransform>();
        rect.sizeDelta = bgSize;
    }

    public override bool onTouchMove(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, MainScript.EventType eventType, GameObject hitGameObject) {
        // Hits on other objects are ignored, but a null hit falls through, so a ray that hits
        // nothing also counts.
        if (hitGameObject != null && hitGameObject.name != "Canvas_big_zone_create_forward") {
            return false;
        }

        // Only a release fixes the direction; every other event is reported as not handled.
        if (eventType == MainScript.EventType.Up) {
            onHandCreateForward_Fire(aimType);
            return true;
        }
        return false;
    }

    //-----------------------------按钮回调-----------------------------
    public void On_BigZoneCreateForward_Back() {
        // In forward-only mode Back quits the application instead of returning to the previous
        // view.
        if (MainScript.Instance.GetOnlyResetForward()) {
            Application.Quit();
            return;
        }
        MainScript.Instance.onBack();
    }

    /// <summary>
    /// The follow marker is hidden before the trim screen is pushed; the stationary marker stays
    /// where it was set.
    /// </summary>
    public void On_BigZoneCreateForward_Trim() {
        MainScript.Instance.forwardCross_follow.SetActive(false);
        MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_trim_forward);
    }

    public void On_BigZoneCreateForward_Next() {
        if (MainScript.Instance.GetOnlyResetForward()) {
            MainScript.Instance.BigZoneSaveAndFinish();
        }
        else {
            MainScript.Instance.forwardCross_follow.SetActive(false);
            MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_choose_mode);
        }
    }

    //-----------------------------功能函数-----------------------------
    private void onHandCreateForward_Fire(MainScript.AimType aimType) {
        // Freezes the current follow pose into the stationary marker, which then stays put while
        // the follow marker keeps tracking the head.
        MainScript.Instance.forwardCross_stationary.transform.localPosition = MainScript.Instance.forwardCross_follow.transform.localPosition;
        MainScript.Instance.forwardCross_stationary.transform.localRotation = MainScript.Instance.forwardCross_follow.transform.localRotation;
        MainScript.Instance.forwardCross_stationary.SetActive(true);

        setButtonEnabled();
    }

    //-----------------------------外观相关-----------------------------
    private void setButtonUnenabled() {
        btnNext.GetComponent<Image>().color = Color.gray;
        btnNext.GetComponent<Button>().enabled = false;
        btnNext.GetComponent<Button>().interactable = false;
        btnTrim.GetComponent<Image>().color = Color.gray;
        btnTrim.GetComponent<Button>().enabled = false;
        btnTrim.GetComponent<Button>().interactable = false;
    }

    private void setButtonEnabled() {
        btnNext.GetComponent<Image>().color = originalNextBtnColor;
        btnNext.GetComponent<Button>().enabled = true;
        btnNext.GetComponent<Button>().interactable = true;
        btnTrim.GetComponent<Image>().color = originalTrimBtnColor;
        btnTrim.GetComponent<Button>().enabled = true;
        btnTrim.GetComponent<Button>().interactable = true;
    }
}
