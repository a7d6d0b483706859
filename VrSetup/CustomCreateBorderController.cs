/*
 * Lets the user draw a custom boundary on the floor with a head or controller ray. onTouchMove
 * projects each ray onto the horizontal plane at the current ground height, clamped to a circle
 * around the head, and moves a marker there; it also starts, feeds or ends a stroke. Update stores
 * the latest hit in a point list and LineRenderer once it has moved more than 0.05 in x/z. On
 * release, drawDone merges a second stroke into the first, replaces the points with the scan
 * result and rejects areas under 1.5. Otherwise it enables Next, which hands the points to
 * MainScript and picks the next screen by area.
 */
using PVR.PXR_Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomCreateBorderController : BaseController
{
    public GameObject bgImage;
    public GameObject btnRedraw;
    public GameObject btnNext;

    public GameObject text1;

    public GameObject imageLogo;

    public Text titleText;
    public GameObject textDrawTip;
    public GameObject textReDrawTip;
    public GameObject drawDoneTip;

    public LineRenderer lineRender;
    public LineRenderer lineRender2;

    public GameObject drawGroundPointHead;
    public GameObject drawGroundPointLeft;
    public GameObject drawGroundPointRight;

    /// <summary>
    /// Set once a shape is accepted; a stroke started while this is true becomes a second stroke
    /// (isSecondTime) that drawDone merges into the first.
    /// </summary>
    private bool isDrawDone = false;
    private Vector2 bgSize;
    /// <summary>
    /// Latest clamped floor point from drawMove; Update compares it with lastPlanePoint, the last
    /// point actually stored.
    /// </summary>
    private Vector3 lastHitPoint;
    /// <summary>
    /// The aim source that started the stroke; moves and releases from other sources neither feed
    /// nor end it.
    /// </summary>
    private MainScript.AimType drawAimType;
    private bool isDrawing = false;
    private bool isSecondTime = false;

    public TextLocalization explainText;
    private float areaSize = 0.0f;

    private GrahamScan grahamScan = new GrahamScan();
    /// <summary>
    /// Radius around the head's ground position within which floor points are kept; hits farther
    /// out are pulled back onto this circle.
    /// </summary>
    private static float maxDistance = 5;

    /// <summary>
    /// collideList holds the first stroke and, after drawDone, the final shape; collideList2 holds
    /// a stroke drawn after a shape was accepted.
    /// </summary>
    private List<Vector3> collideList;
    private List<Vector3> collideList2;

    private Vector3 lastPlanePoint = new Vector3();


    static private Ray ray;

    void Awake()
    {
        // The starting background size is saved so reset can restore it.
        RectTransform rt = bgImage.GetComponent<RectTransform>();
        bgSize = rt.sizeDelta;
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    public void initData()
    {
        areaSize = 0.0f;
        showDrawDoneTip(false);
    }
    /// <summary>
    /// Switches between the drawing and redraw tips and picks the title key; the parameter hides
    /// the isDrawDone field, which is not changed here.
    /// </summary>
    public void showDrawDoneTip(bool isDrawDone)
    {
        drawDoneTip.SetActive(isDrawDone);
        textDrawTip.SetActive(!isDrawDone);
        textReDrawTip.SetActive(isDrawDone);
        if (isDrawDone) 
        {
            titleText.text = LocalizationManager.Instance.GetLocalizationData("create_security_boundary_expand_title");
        } else 
        {
            titleText.text = LocalizationManager.Instance.GetLocalizationData("create_security_boundary_title");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (InputSystem.GetControllerType() == InputSystem.ControllerType.HEAD)
        {
            explainText.SetKey("create_ground_draw_no_contorller");
        }
        else
        {
            explainText.SetKey("create_ground_draw");
        }
        //在画线过程中
        if (isDrawing)
        {
            bool isNeedAddPoint = false;

            // Height is ignored in this spacing test. Going from (0,0,0) to (0.03,0,0.04) gives
            // exactly 0.05, which is not more, so nothing is added.
            if (GetDistance(lastPlanePoint, lastHitPoint) > 0.05)
            {
                isNeedAddPoint = true;
            }
            if (isNeedAddPoint)
            {
                // A second stroke goes to collideList2 and lineRender2, so lineRender keeps
                // showing the accepted shape.
                if (isSecondTime)
                {
                    addPoint(lastHitPoint, ref collideList2, ref lineRender2);
                }
                else
                {
                    addPoint(lastHitPoint, ref collideList, ref lineRender);
                }
            }
        }
    }

    public override void willAppear()
    {
        base.willAppear();
        initData();
    }

    public override void willBack()
    {
        reset();
        drawGroundPointHead.SetActive(false);
        drawGroundPointLeft.SetActive(false);
        drawGroundPointRight.SetActive(false);
    }

    //算法
    static float[] CalPlaneLineIntersectPoint(float[] planeVector, float[] planePoint, float[] lineVector, float[] linePoint, float maxRadius)
    {
        float[] intersectionPoint = new float[3];

        float vp1, vp2, vp3, n1, n2, n3, v1, v2, v3, m1, m2, m3;

        vp1 = planeVector[0];
        vp2 = planeVector[1];
        vp3 = planeVector[2];

        n1 = planePoint[0];
        n2 = planePoint[1];
        n3 = planePoint[2];

        v1 = lineVector[0];
        v2 = lineVector[1];
        v3 = lineVector[2];
        m1 = linePoint[0];
        m2 = linePoint[1];
        m3 = linePoint[2];

        float vpt, t;
        // vpt is the dot product of the line direction and the plane normal. Zero means the line
        // is parallel to the plane, and null is returned.
        vpt = v1 * vp1 + v2 * vp2 + v3 * vp3;

        if (vpt == 0)
        {
            intersectionPoint = null;
        }
        else
        {
            // For plane y=0 with normal (0,3,0) and a line from (0,2,0) in direction (1,-1,0): vpt
            // = -3 and t = (-2·3)/-3 = 2, giving (2,0,0).
            t = ((n1 - m1) * vp1 + (n2 - m2) * vp2 + (n3 - m3) * vp3) / vpt;
            intersectionPoint[0] = m1 + v1 * t;
            intersectionPoint[1] = m2 + v2 * t;
            intersectionPoint[2] = m3 + v3 * t;
        }
        return intersectionPoint;
    }


    public static bool GetPlaneIntersectPoint(Vector3 origin, Vector3 dir, float plane, ref Vector3 outPos)
    {
        float[] planeVector, planePoint, pos, direction, outPoint;

        // Only the direction of this normal matters, because its length cancels in t, so the plane
        // is the horizontal plane y = plane.
        planeVector = new float[] { 0, 3, 0 };
        planePoint = new float[] { 0, plane, 0 };
        direction = new float[] { dir.x, dir.y, dir.z };
        pos = new float[] { origin.x, origin.y, origin.z };

        outPoint = CalPlaneLineIntersectPoint(planeVector, planePoint, direction, pos,0);
        if (outPoint == null)
        {
            return false;
        }
        outPos = new Vector3(outPoint[0], outPoint[1], outPoint[2]);
        return true;
    }

    /// <summary>
    /// Returns the point at maxDistance from pos1 toward pos2. For pos1 (0,0,0), pos2 (6,0,8) and
    /// maxDistance 5, the result is (3,0,4).
    /// </summary>
    Vector3 getSubPoint(Vector3 pos1, Vector3 pos2,float maxDistance)
    {
        Vector3 direction = pos2 - pos1;
        Vector3 normalDirection = direction.normalized;

        Vector3 resultPoint = pos1 + normalDirection * maxDistance;

        return resultPoint;
    }

    bool getNextPoint(Vector3 position, Vector3 direction, float floorY,Vector3 originalPos,float maxRadius, ref Vector3 outPos)
    {
        // Rays pointing upward are rejected here; a level ray passes this test but fails the
        // parallel check in the intersection.
        if (direction.y > 0.0001)
        {
            return false;
        }

        
        Vector3 crossPoint = new Vector3();


        if (!GetPlaneIntersectPoint(position, direction, floorY, ref crossPoint))
        {
            return false;
        }
        // In onTouchMove both points sit at ground height, so this 3D distance is effectively
        // horizontal.
        float distance = Vector3.Distance(crossPoint, originalPos);
        if (distance > maxRadius)
        {
            Vector3 subPoint = getSubPoint(originalPos, crossPoint, maxRadius);
            outPos = subPoint;
        } else
        {
            outPos = crossPoint;
        }
        return true;
    }

    private void addPoint(Vector3 point,ref List<Vector3> vectorList, ref LineRenderer tempLineRender)
    {
        // Each stroke holds at most 254 points; later points are dropped without notice.
        if (vectorList.Count >= 254)
        {
            return;
        }
        vectorList.Add(point);
        // Moves only when a point is stored, and Update's spacing test measures from it.
        lastPlanePoint = point;
        Debug.Log("Add point:" + point + ", count:"+ vectorList.Count);

        // The whole list is re-sent each time, so the drawn line always matches the list.
        tempLineRender.positionCount = vectorList.Count;
        tempLineRender.SetPositions(vectorList.ToArray());
    }

    //求两点之间的距离
    public double GetDistance(Vector3 startPoint, Vector3 endPoint)
    {
        // Measures distance in the x/z plane only.
        double x = Math.Abs(endPoint.x - startPoint.x);
        double z = Math.Abs(endPoint.z - startPoint.z);

        return Math.Sqrt(x * x + z * z);
    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        reset();
    }

    public GameObject getDrawGroundPoint(MainScript.AimType aimType)
    {
        GameObject groundMarkObjct = null;
        switch(aimType)
        {
            case MainScript.AimType.Left:
                groundMarkObjct = drawGroundPointLeft;
                break;
            case MainScript.AimType.Right:
                groundMarkObjct = drawGroundPointRight;
                break;
            // Head and any unlisted aim type share the head marker.
            case MainScript.AimType.Head:
            default:
                groundMarkObjct = drawGroundPointHead;
                break;
        }
        return groundMarkObjct;
    }
    public override bool onTouchMove(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, MainScript.EventType eventType, GameObject hitGameObject)
    {
        // A release from the drawing aim ends the stroke before any projection, so the stroke
        // finishes even if the ray no longer meets the floor.
        if (drawAimType == aimType 
            && isDrawing
            && eventType == MainScript.EventType.Up)
        {
            drawDone();
            return true;
        }
        GameObject groundMarkObjct = getDrawGroundPoint(aimType);

        Vector3 hitPoint = new Vector3();
        // The clamp circle is centred on the head's x/z at ground height.
        Vector3 originPos = MainScript.Instance.GetHeadPos();
        originPos.y = MainScript.Instance.currentGroundY;
        // When the ray misses the floor, the marker is hidden and the event is not consumed.
        if (!getNextPoint(rayPos, rayDirection, MainScript.Instance.currentGroundY, originPos, maxDistance, ref hitPoint))
        {
            groundMarkObjct.SetActive(false);
            return false;
        }
        groundMarkObjct.transform.position = hitPoint;
        groundMarkObjct.SetActive(true);

        // A press that hits no object starts a stroke; a press on an object does not start one
        // here.
        if (hitGameObject == null && eventType == MainScript.EventType.Down)
        {
            drawStart(rayPos, aimType);
            return true;   
        }
        // Moves from the drawing aim only update lastHitPoint, and Update decides whether to store
        // it.
        if (isDrawing && drawAimType == aimType)
        {
            print("drawMove:" + hitPoint);
            drawMove(hitPoint);
            return true;
        }
        return false;
    }

    private void drawStart(Vector3 rayPos, MainScript.AimType aimType)
    {
        // A stroke started after an accepted shape keeps collideList and collects into a fresh
        // collideList2; otherwise collideList is replaced, discarding earlier points.
        if (isDrawDone)
        {
            isSecondTime = true;
            collideList2 = new List<Vector3>();
        } else
        {
            collideList = new List<Vector3>();
        }
        isDrawing = true;
        drawAimType = aimType;
    }

    private void drawMove(Vector3 hitPoint)
    {
        lastHitPoint = hitPoint; 
    }

    public List<Vector2> vector3ListToVector2List(List<Vector3> list)
    {
        // Maps each (x,y,z) to (x,z) for the area calculation.
        List<Vector2> vector2List = new List<Vector2>();
        foreach(Vector3 position in list)
        {
            Vector2 vector2Position = new Vector2(position.x, position.z);
            vector2List.Add(vector2Position);
        }
        return vector2List;
    }

    private void drawDone()
    {
        // useCollideList is the same list object as collideList, so AddRange appends the second
        // stroke to collideList itself.
        List<Vector3> useCollideList = collideList;
        if (isSecondTime)
        {
            useCollideList.AddRange(collideList2);
        }
        isDrawing = false;
        Debug.Log("画线结束,点数:" + (useCollideList != null ? useCollideList.Count.ToString() : "没初始化collideList"));
        // With two or fewer points nothing else happens: the stroke's line stays and isDrawDone is
        // unchanged.
        if (useCollideList.Count > 2)
        {
            //纠正用户绘制不规则图，按顺时针凸包重绘成新图形
            List<Vector3> sortedCollideList = new List<Vector3>(grahamScan.Aritmetic(useCollideList));
            Debug.Log("画线结束,凸包点数:" + sortedCollideList.Count);


            List<Vector2> hullPoints = vector3ListToVector2List(sortedCollideList);
            areaSize = GetArea(hullPoints);
            Debug.Log("画线结束,面积:" + areaSize);
            // A small area shows a toast and clears everything through
            // onCustomCreateBorder_Redraw, including a shape accepted earlier.
            if (areaSize < 1.5f)
            {
                Debug.Log("画线结束,面积太小取消");
                MainScript.Instance.ShowToast(LocalizationManager.Instance.GetLocalizationData("tip_safearea_too_small"), 3000);
                onCustomCreateBorder_Redraw();
                return;
            }

            // collideList keeps the scanned points without a closing point; that closing copy is
            // added only for the renderer.
            collideList.Clear();
            collideList.AddRange(sortedCollideList);

            if (sortedCollideList.Count > 0)
            {
                // Repeating the first point closes the drawn loop.
                sortedCollideList.Add(sortedCollideList[0]);
            }
            lineRender.positionCount = sortedCollideList.Count;
            lineRender.SetPositions(sortedCollideList.ToArray());
            // The second stroke's line is cleared because its points are now in the merged shape.
            lineRender2.positionCount = 0;
            lineRender2.SetPositions(new Vector3[0]);
            onCustomCreateBorder_DrawMapFinished();
        }
    }

    public void reset()
    {
        // Restores the background size, the buttons and the flags, and empties the first line; the
        // point lists and lineRender2 are left as they are.
        bgImage.GetComponent<RectTransform>().sizeDelta = bgSize;
        text1.SetActive(true);
        btnRedraw.SetActive(false);
        MainScript.SetButtonGray(btnNext);

        isDrawDone = false;
        isSecondTime = false;
        lineRender.positionCount = 0;
        MainScript.Instance.GetAllButtons();
    }

    public void onCustomCreateBorder_Next()
    {
        // Next does nothing until a shape has been accepted.
        if (!isDrawDone)
        {
            return;
        }
        MainScript.Instance.DoneAdjustSafeAreaYPos(false);
        // collideList here is the shape built in drawDone.
        MainScript.Instance.RefreshGroundPosList(collideList);
        MainScript.Instance.SetBoundaryType(PvrGuardian.BoundaryType.Custom);

        drawGroundPointHead.SetActive(false);
        drawGroundPointLeft.SetActive(false);
        drawGroundPointRight.SetActive(false);

        // An area of 6.5 goes to spatial scanning, while 4.0 goes straight to the finish screen.
        if (areaSize > 6)
        {
            MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_spatial_scanning);
        }
        else
        {
            MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_create_finish);
        }

    }

    public void onCustomCreateBorder_Redraw()
    {
        Debug.Log("onCustomCreateBorder_Redraw");
        // Both lists are replaced with empty ones, so nothing from earlier strokes is merged
        // later.
        collideList = new List<Vector3>();
        collideList2 = new List<Vector3>();
        lineRender.positionCount = 0;
        lineRender2.positionCount = 0;
        btnRedraw.SetActive(false);
        MainScript.SetButtonGray(btnNext);
        isDrawDone = false;
        isSecondTime = false;
        showDrawDoneTip(false);
        MainScript.Instance.GetAllButtons();
    }

    public void onCustomCreateBorder_DrawMapFinished()
    {
        btnRedraw.SetActive(true);
        MainScript.SetButtonGreen(btnNext);
        isDrawDone = true;
        showDrawDoneTip(true);
        MainScript.Instance.GetAllButtons();
    }

    static internal float GetArea(List<Vector2> points)
    {
        return CalculatePolygonArea(points);
    }

    /// <summary>
    /// Fans triangles out from points[0], sums the cross products of their edges, halves the sum
    /// and takes the absolute value, giving the area of a simple polygon in either winding. For the
    /// square (0,0),(2,0),(2,2),(0,2) the two products are 4 and 4, so the area is 4. Fewer than
    /// three points give 0.
    /// </summary>
    public static float CalculatePolygonArea(List<Vector2> points)
    {
        int n = points.Count;
        float area = 0;

        for (int i = 1; i < n - 1; i++)
        {
            Vector2 a = points[0];
            Vector2 b = points[i];
            Vector2 c = points[i + 1];

            float triangleArea = CrossProduct(b - a, c - a);
            area += triangleArea;
        }

        area *= 0.5f;

        return Mathf.Abs(area);
    }

    private static float CrossProduct(Vector2 v1, Vector2 v2)
    {
        // The z part of the 2D cross product; it is positive when v2 lies counter-clockwise from
        // v1.
        return v1.x * v2.y - v1.y * v2.x;
    }
}
