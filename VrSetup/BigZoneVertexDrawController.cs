/*
 * Lets the user draw a floor outline with a controller ray. Each ray is cast against a horizontal
 * plane at MainScript.Instance.currentVisionGroundY, and only hits closer than MAX_DISTANCE count.
 * Releasing on empty floor adds a point. Moving shows a trailing segment. Gripping a marker drags
 * it, and holding B removes the newest point. Releasing on any marker closes the loop and measures
 * the area, which either restarts the drawing or unlocks the buttons. points, currentPointIndex,
 * the marker names and lineRenderer are kept in step by every method, and willAppear resets them
 * before a new outline is drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Outline screen: the user clicks floor points with a controller, clicking an existing vertex
/// closes the loop, and the area decides the next screen.
/// </summary>
public class BigZoneVertexDrawController : BaseController
{
    /// <summary>
    /// Compared with the Plane.Raycast enter value; Unity's Ray normalises its direction, so this
    /// is a distance along the ray in world units.
    /// </summary>
    static readonly float MAX_DISTANCE = 5;

    /// <summary>
    /// Its authored size is captured in Awake and written back in reloadSaveAreaData.
    /// </summary>
    public GameObject bgImage;
    private Vector2 bgSize;

    /// <summary>
    /// Next and Redraw stay grayed and disabled from willAppear until an outline of sufficient area
    /// is closed.
    /// </summary>
    public GameObject btnNext;
    public GameObject btnRedraw;
    public GameObject vertexPrefab;
    public LineRenderer lineRenderer;
    public Transform vertexParentNode;

    /// <summary>
    /// Outline points in click order; vertex "Vertex_k" always stands for points[k-1].
    /// </summary>
    List<Vector3> points = new List<Vector3>();
    // 当前顶点序号
    private int currentPointIndex = -1;
    // 按钮原始颜色
    private Color originalNextBtnColor;
    private Color originalRedrawBtnColor;
    
    // 主手柄
    MainScript.AimType mainAim = MainScript.AimType.Left;
    /// <summary>
    /// Set on a Down from a hand other than mainAim and read on the following Up to decide whether
    /// that release may place a point.
    /// </summary>
    bool changeMainAim = false;

    // 开始画图
    bool startDraw = false;
    // 顶点拖动状态
    bool isVertexDraged = false;

    // 当前触发的顶点
    GameObject currentHitGameObj = null;

    // 圈定区域的面积
    float areaSize = 0f;

    // 删除的时间间隔
    float intervalTime = 0.5f;
    // 协程返回值
    Coroutine destoryVertexCoroutine = null;

    void Awake()
    {
        RectTransform rectTransform = bgImage.GetComponent<RectTransform>();
        bgSize = rectTransform.sizeDelta;
        // The colours are read here so setButtonEnabled can restore them after setButtonUnenabled
        // has painted both buttons gray.
        originalNextBtnColor = btnNext.GetComponent<Image>().color;
        originalRedrawBtnColor = btnRedraw.GetComponent<Image>().color;
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // 顶点在拖动中
        if (isVertexDraged && currentHitGameObj != null)
        {
            // The vertex number comes from the object name, which must stay "Vertex_" plus a
            // number starting at 1.
            int vertexIndex = int.Parse(currentHitGameObj.name.Replace("Vertex_", "")) - 1;
            // 获取绘制顶点的平面（地面）
            Plane groundPlane = new Plane(new Vector3(0, 1, 0), new Vector3(1, MainScript.Instance.currentVisionGroundY, 1));

            // 创建射线
            Ray ray = new Ray(MainScript.Instance.GetControllerPos(mainAim), MainScript.Instance.GetControllerForward(mainAim));
            // Plane.Raycast returns false for a ray parallel to the floor or one pointing away
            // from it, so the vertex then stays where it was.
            if (groundPlane.Raycast(ray, out float enter))
            {
                // 计算沿射线的距离
                float distance = enter;
                if (distance < MAX_DISTANCE)
                {
                    Vector3 hitPoint = ray.GetPoint(enter);
                    // The stored point is overwritten in place, so the dragged vertex keeps its
                    // position in the outline order.
                    points[vertexIndex] = hitPoint;
                    // The stored point keeps the floor height while the marker sits at local y =
                    // 0.
                    hitPoint.y = 0;
                    currentHitGameObj.transform.localPosition = hitPoint;
                    // The whole line is rebuilt from points. If the loop was already closed, the
                    // closing segment back to points[0] is dropped by this resize.
                    if (points.Count > 1)
                    {
                        lineRenderer.positionCount = points.Count;
                        lineRenderer.SetPositions(points.ToArray());
                    }
                }
            }
        }
    }

    public void On_BigZoneVertexDraw_Redraw()
    {
        // 状态重置
        points.Clear();
        currentPointIndex = -1;
        // Turning startDraw back on re-enables onTouchMove and the button handler after a closed
        // outline.
        startDraw = true;
        isVertexDraged = false;
        // A count of zero removes every drawn segment, including the closing one.
        lineRenderer.positionCount = 0;

        // 删除所有顶点
        for (int i = vertexParentNode.childCount - 1; i >= 0; i--)
        {
            Transform subnode = vertexParentNode.GetChild(i);
            if (subnode.name.StartsWith("Vertex_"))
            {
                GameObject.Destroy(subnode.gameObject);
            }
        }
        // 禁用按钮
        setButtonUnenabled();
    }

    public void On_BigZoneVertexDraw_Next()
    {
        // Points are handed over before the markers are destroyed, so the next screen sees the
        // outline.
        MainScript.Instance.RefreshGroundPosList(points);
        // 删除所有顶点
        for (int i = vertexParentNode.childCount - 1; i >= 0; i--)
        {
            Transform subnode = vertexParentNode.GetChild(i);
            if (subnode.name.StartsWith("Vertex_"))
            {
                GameObject.Destroy(subnode.gameObject);
            }
        }
        // 进入下一个阶段
        if(areaSize > 6)
        {
            // 安全区太大，开启Spatial Scanning
            MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_spatial_scanning);
        }
        else
        {
            MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_create_finish);
        }
    }

    override public void willAppear()
    {
        base.willAppear();
        setButtonUnenabled();

        // A new list is used instead of clearing, so a list handed off earlier is not emptied.
        points = new List<Vector3>();
        currentPointIndex = -1;
        lineRenderer.positionCount = 0;
        areaSize = 0f;
        isVertexDraged = false;
        // startDraw is switched on here, so input is accepted as soon as the screen appears.
        startDraw = true;
    }

    override public void willBack()
    {
        // startDraw and areaSize are not touched here; willAppear resets them on the next visit.
        base.willBack();
        // 清空所有顶点
        points.Clear();
        currentPointIndex = -1;
        // 连接线
        lineRenderer.positionCount = 0;
        for (int i = vertexParentNode.childCount - 1; i >= 0; i--)
        {
            Transform subnode = vertexParentNode.GetChild(i);
            if (subnode.name.StartsWith("Vertex_"))
            {
                GameObject.Destroy(subnode.gameObject);
            }
        }
    }

    override public void reloadSaveAreaData(PvrGuardian data)
    {
        bgImage.GetComponent<RectTransform>().sizeDelta = bgSize;
    }

    override public void onDealWithGenericButtonEvent(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, PVR.pvrButton buttonNum, MainScript.EventType eventType, GameObject hitGameObject)
    {
        // Once finishDrawVertex has closed the outline, grip drags and B deletions are ignored
        // until Redraw or willAppear.
        if (!startDraw)
        {
            return;
        }

        switch (eventType)
        {
            case MainScript.EventType.Down:
                // grip键，且击中了顶点
                if (buttonNum == PVR.pvrButton.GripTrigger && points.Count > 0 && hitGameObject != null && mainAim == aimType)
                {
                    dealWithGripDown(rayPos, rayDirection, hitGameObject);
                }
                // b 键
                else if (buttonNum == PVR.pvrButton.HomeTrigger && aimType == MainScript.AimType.Right)
                {
                    // Holding B deletes the last vertex at once and then every intervalTime
                    // seconds until it is released.
                    if (destoryVertexCoroutine == null)
                    {
                        // destoryVertexCoroutine is non-null exactly while B is held, which is
                        // what the Up branch checks.
                        destoryVertexCoroutine = StartCoroutine(ExecuteDestoryVertexWithInterval());
                    } else
                    {
                        Debug.Log("Error: 此时不应该存在协程已经初始化的情况, B Down");
                    }
                }
                break;
            case MainScript.EventType.Up:
                if (buttonNum == PVR.pvrButton.HomeTrigger && aimType == MainScript.AimType.Right)
                {
                    if (destoryVertexCoroutine != null)
                    {
                        StopCoroutine(destoryVertexCoroutine);
                        // !!! 防止起多个携程，必须要这行代码
                        destoryVertexCoroutine = null;
                    }
                    else
                    {
                        Debug.Log("Error: 此时不应该存在协程未初始化的情况, B Up");
                    }
                }
                // 顶点拖动结束
                if (buttonNum == PVR.pvrButton.GripTrigger && mainAim == aimType)
                {
                    // Clearing both fields lets Move events draw the trailing segment again.
                    isVertexDraged = false;
                    currentHitGameObj = null;
                }
                break;
        }
    }

    private void dealWithGripDown(Vector3 rayPos, Vector3 rayDirection, GameObject hitGameObject)
    {
        if (!hitGameObject.name.StartsWith("Vertex_"))
        {
            return;
        }
        isVertexDraged = true;
        currentHitGameObj = hitGameObject;
    }

    override public bool onTouchMove(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, MainScript.EventType eventType, GameObject hitGameObject)
    {
        // 没有击中绘制区域
        if (hitGameObject != null && hitGameObject.name != "Canvas_big_zone_vertex_draw" && !hitGameObject.name.StartsWith("Vertex_"))
        {
            return false;
        }

        if (!startDraw)
        {
            return false;
        }
        switch (eventType)
        {
            case MainScript.EventType.Down:
                // A press with the other hand only swaps the drawing hand, and its release places
                // no point unless none exist yet.
                if (aimType == MainScript.AimType.Head || mainAim == aimType)
                {
                    // 点击的是头，不切换绘制点的aim
                    changeMainAim = false;
                }
                else {
                    // 切换绘制aim
                    mainAim = aimType;
                    changeMainAim = true;
                }
                return true;
            case MainScript.EventType.Up:
                // A release on empty space adds a point; a release on any vertex closes the
                // outline.
                if (hitGameObject == null)
                {
                    // 打开可绘制开关
                    if (!changeMainAim || points.Count == 0)
                    {
                        // The point is cast from the releasing aim. Example: the right hand
                        // presses while left is mainAim, so mainAim becomes right and that release
                        // adds nothing, unless the outline is still empty.
                        drawVertex(aimType, rayPos, rayDirection);
                    }
                } else if (hitGameObject.name.StartsWith("Vertex_"))
                {
                    // 结束绘制
                    finishDrawVertex();
                }
                return true;
            case MainScript.EventType.Move:
                if (aimType == mainAim && !isVertexDraged)
                {
                    drawMoveVertex(rayPos, rayDirection);
                }
                return true;
        }
        return false;
    }

    // 绘制点检测+连线
    private void drawVertex(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection)
    {
        // 获取绘制顶点的平面（地面）
        Plane groundPlane = new Plane(new Vector3(0, 1, 0), new Vector3(1, MainScript.Instance.currentVisionGroundY, 1));

        // 创建射线
        Ray ray = new Ray(rayPos, rayDirection);
        if (groundPlane.Raycast(ray, out float enter))
        {
            // 计算沿射线的距离
            float distance = enter;
            if (distance < MAX_DISTANCE)
            {
                // For the first point currentPointIndex is at or below zero, so it becomes 1.
                // After B has removed every point it is 0, and ++ also yields 1.
                Vector3 hitPoint = ray.GetPoint(enter);
                // 顶点数目 + 1
                if (currentPointIndex < 0)
                {
                    // The first point is 1, matching the "Vertex_" numbering.
                    currentPointIndex = 1;
                } else
                {
                    currentPointIndex++;
                }
                // 创建预制体
                if (vertexPrefab != null)
                {
                    GameObject vertex = GameObject.Instantiate(vertexPrefab, hitPoint, Quaternion.identity, vertexParentNode);
                    // The name number equals points.Count after the Add below. destroyVertex and
                    // the drag in Update rely on this match.
                    vertex.name = "Vertex_" + currentPointIndex.ToString();

                    points.Add(hitPoint);
                    // 画线
                    if (currentPointIndex != 1)
                    {

                        lineRenderer.positionCount = points.Count;
                        lineRenderer.SetPositions(points.ToArray());
                    }
                }
                else
                {
                    Debug.Log("未添加顶点预制体！！");
                }

            }
        }
    }

    // 绘制点检测+连线
    private void drawMoveVertex(Vector3 rayPos, Vector3 rayDirection)
    {
        // Before the first point there is nothing to draw a trailing segment from.
        if (currentPointIndex < 0)
        {
            // currentPointIndex stays at or above 0 after the first point, even once B has emptied
            // points, so an empty list can still reach this preview.
            return;
        }
        // 获取绘制顶点的平面（地面）
        Plane groundPlane = new Plane(new Vector3(0, 1, 0), new Vector3(1, MainScript.Instance.currentVisionGroundY, 1));

        // 创建射线
        Ray ray = new Ray(rayPos, rayDirection);
        if (groundPlane.Raycast(ray, out float enter))
        {
            // 计算沿射线的距离
            float distance = enter;
            if (distance < MAX_DISTANCE)
            {
                Vector3 hitPoint = ray.GetPoint(enter);
                
                // 形成temp点集合
                List<Vector3> tempPoints = new List<Vector3>(points);
                tempPoints.Add(hitPoint);
                lineRenderer.positionCount = tempPoints.Count;
                // This rebuild also replaces any stale line left after destroyVertex removed a
                // point.
                lineRenderer.SetPositions(tempPoints.ToArray());
            }
        }
    }


    private void finishDrawVertex()
    {
        // 闭合
        lineRenderer.positionCount = points.Count + 1;
        // Repeats the first point to close the loop without adding it to points.
        lineRenderer.SetPosition(lineRenderer.positionCount - 1, points[0]);
        // Drawing input stops here until On_BigZoneVertexDraw_Redraw or willAppear turns startDraw
        // back on.
        startDraw = false;
        // 按钮设置成可用
        areaSize = getDrawArea();
        Debug.Log("顶点绘制结束，面积为" + areaSize.ToString());
        // Outlines under 1.5 square units are rejected and the drawing starts over.
        if (areaSize < 1.5)
        {
            MainScript.Instance.ShowToast(LocalizationManager.Instance.GetLocalizationData("tip_safearea_too_small"), 3000);
            On_BigZoneVertexDraw_Redraw();
            return;
        }
        setButtonEnabled();
    }

    // 计算面积
    private float getDrawArea()
    {
        List<Vector2> CWPoints = new List<Vector2>();
        foreach (Vector3 point in points)
        {
            // 舍去Y轴坐标
            Vector2 worldPoint = new Vector2(point.x, point.z);
            CWPoints.Add(worldPoint);
        }
        int n = CWPoints.Count;
        float area = 0;
        // Sums signed triangles fanned from point 0, which gives the shoelace area. Example:
        // (0,0),(2,0),(2,2),(0,2) gives crosses 4 and 4, halved to 4. With fewer than 3 points the
        // loop does not run and the area is 0.
        for (int i = 1; i < n - 1; i++)
        {
            Vector2 p1 = CWPoints[0];
            Vector2 p2 = CWPoints[i];
            Vector2 p3 = CWPoints[i + 1];
            float crossProduct = CrossProduct(p2 - p1, p3 - p1);
            area += crossProduct;
        }
        area *= 0.5f;
        // Absolute value, so the result does not depend on clockwise or counter-clockwise drawing.
        return Mathf.Abs(area);
    }

    private float CrossProduct(Vector2 v1, Vector2 v2)
    {
        // The z component of the 3D cross product; it is positive when v2 lies counter-clockwise
        // from v1.
        return v1.x * v2.y - v1.y * v2.x;
    }

    private void setButtonUnenabled()
    {
        // 设置颜色以及禁止点击
        btnNext.GetComponent<Image>().color = Color.gray;
        // Both enabled and interactable are switched off, and setButtonEnabled restores both.
        btnNext.GetComponent<Button>().enabled = false;
        btnNext.GetComponent<Button>().interactable = false;
        btnRedraw.GetComponent<Image>().color = Color.gray;
        btnRedraw.GetComponent<Button>().enabled = false;
        btnRedraw.GetComponent<Button>().interactable = false;
    }

    private void setButtonEnabled()
    {
        // 恢复颜色以及允许点击
        btnNext.GetComponent<Image>().color = originalNextBtnColor;
        btnNext.GetComponent<Button>().enabled = true;
        btnNext.GetComponent<Button>().interactable = true;
        btnRedraw.GetComponent<Image>().color = originalRedrawBtnColor;
        btnRedraw.GetComponent<Button>().enabled = true;
        btnRedraw.GetComponent<Button>().interactable = true;
    }

    private void destroyVertex()
    {
        if (points.Count > 0)
        {
            // The last point's marker is named by points.Count, found by that name.
            string targetVertexName = "Vertex_" + points.Count.ToString();
            // Searched from the end because the newest marker is usually the last child.
            for (int i = vertexParentNode.childCount - 1; i >= 0; i--)
            {
                Transform subnode = vertexParentNode.GetChild(i);
                if (subnode.name == targetVertexName)
                {
                    GameObject.Destroy(subnode.gameObject);
                    break;
                }
            }
            points.RemoveAt(points.Count - 1);
            // Keeps the counter equal to points.Count once a point exists, so the next new marker
            // reuses the freed name.
            currentPointIndex--;
        }
      
    }

    // 协程
    IEnumerator ExecuteDestoryVertexWithInterval()
    {
        // The loop ends only through StopCoroutine when B is released. When points is empty, each
        // pass does nothing.
        while (true)
        {
            destroyVertex();
            yield return new WaitForSeconds(intervalTime);
        }
    }
}
