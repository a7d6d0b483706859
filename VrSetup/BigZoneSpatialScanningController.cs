/*
 * Lays a grid of square tiles over the ground outline's bounding box, or over a 20-unit square
 * around the forward cross when there is no outline, then tracks which tile the head is over while
 * scanning. The tile under the head gets a normalized UV through its ScanningMode, and every other
 * tile is set back to ready. When all tiles report finished, the tiles are destroyed and the
 * finish canvas is pushed. Releasing the right HomeTrigger pauses scanning and shows the skip
 * panel, from which the user can resume, confirm or rebuild the grid. Tiles are found by the
 * child-name prefix "Scanning_Big_", and a tile's numeric suffix is its position in
 * scanningBigOrigionPosList, so the name and the list must be built together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BigZoneSpatialScanningController : BaseController
{
    public GameObject bgImage;
    /// <summary>
    /// Size of the background rect as captured in Awake, restored by reloadSaveAreaData.
    /// </summary>
    private Vector2 bgSize;

    private bool isScanning = false;
    /// <summary>
    /// Edge length of each tile; it is used for the grid spacing, the tile scale and the hit test,
    /// so changing it changes all three together.
    /// </summary>
    private static float squareSize = 4f;

    /// <summary>
    /// XZ centres of the tiles in scanningParentNode's local space, in creation order, so entry n
    /// belongs to the tile named "Scanning_Big_n".
    /// </summary>
    private List<Vector2> scanningBigOrigionPosList = new List<Vector2>();
    public GameObject squarePrefab;
    public Transform scanningParentNode;
    public GameObject scanningNode;
    public GameObject skipNode;
    public GameObject confirmNode;
    public GameObject nextButton;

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
        if (isScanning)
        {
            Vector2 headPos = new Vector2(MainScript.Instance.GetHeadPos().x, MainScript.Instance.GetHeadPos().z);
            int index = 0;
            // 头部注视点在哪个区域里
            Vector2 minCorner = new Vector2();
            Vector2 maxCorner = new Vector2();
            // Checks tiles in creation order and takes the first one whose open square holds the
            // head. For example, a tile centred at (2,0) with size 4 matches x in (0,4) and y in
            // (-2,2). If no tile matches, index ends at the list count, so no tile name matches it
            // and every tile goes to ready.
            foreach (var pos in scanningBigOrigionPosList)
            {
                float minX = pos.x - squareSize / 2;
                float maxX = pos.x + squareSize / 2;
                float maxY = pos.y + squareSize / 2;
                float minY = pos.y - squareSize / 2;
                if (headPos.x > minX && headPos.x < maxX && headPos.y > minY && headPos.y < maxY)
                {
                    minCorner = new Vector2(minX, minY);
                    maxCorner = new Vector2(maxX, maxY);
                    break;
                }
                index++;
            }
            // 更新状态
            bool isAllScanningFinished = true;
            // Every tile is checked for completion, not only the active one, so scanning continues
            // until the whole grid is done.
            for (int i = 0; i < scanningParentNode.childCount; i++)
            {
                Transform subnode = scanningParentNode.GetChild(i);
                if (subnode.name.StartsWith("Scanning_Big_"))
                {
                    if (subnode.name == "Scanning_Big_" + index.ToString())
                    {
                        // For example, a head at (3,1) in a tile spanning (0,-2) to (4,2) gives a
                        // UV of (0.75, 0.75).
                        Vector2 uv = calculateUV(headPos, minCorner, maxCorner);
                        subnode.gameObject.GetComponent<ScanningMode>().GoToScanning(uv);
                    }
                    else
                    {
                        subnode.gameObject.GetComponent<ScanningMode>().GoToReady();
                    }
                    // 是否继续扫描
                    if (!subnode.gameObject.GetComponent<ScanningMode>().GetScanningFinished())
                    {
                        isAllScanningFinished = false;
                    }
                }
            }
            // 是否继续扫描
            if (isAllScanningFinished)
            {
                // 扫描结束
                isScanning = false;
                // Destroys the tiles and switches to the finish canvas.
                On_BigZoneSpatialScanning_Skip_Child_Confirm();
            }
        }
    }

    public void On_BigZoneSpatialScanning_Start()
    {
        // Hides this panel and turns off its collider while the user walks the area.
        isScanning = true;
        this.gameObject.GetComponent<Canvas>().enabled = false;
        this.gameObject.GetComponent<BoxCollider>().enabled = false;
    }

    public void On_BigZoneSpatialScanning_Skip_Next()
    {
        // The next button stays disabled until the trigger handler turns it back on.
        confirmNode.SetActive(true);
        // 按钮无法点击
        nextButton.GetComponent<Button>().enabled = false;
        nextButton.GetComponent<Button>().interactable = false;
    }

    public void On_BigZoneSpatialScanning_Skip_Back()
    {
        // Discards every tile and its progress, then builds a fresh grid; scanning stays off until
        // Start is called again.
        recycleScanningResources();
        willAppear();
    }

    public void On_BigZoneSpatialScanning_Skip_Child_Back()
    {
        // Resumes with the existing tiles, so progress made before the pause is kept.
        isScanning = true;
        this.gameObject.GetComponent<Canvas>().enabled = false;
        this.gameObject.GetComponent<BoxCollider>().enabled = false;
        for (int i = 0; i < scanningParentNode.childCount; i++)
        {
            Transform subnode = scanningParentNode.GetChild(i);
            if (subnode.name.StartsWith("Scanning_Big_"))
            {
                subnode.GetComponent<ScanningMode>().ContinueScanning();
            }
        }

    }

    public void On_BigZoneSpatialScanning_Skip_Child_Confirm()
    {
        recycleScanningResources();
        MainScript.Instance.forwardCross_stationary.SetActive(true);
        MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_create_finish);
    }

    override public void reloadSaveAreaData(PvrGuardian data)
    {
        // The guardian data is not read; only the background size from Awake is restored.
        bgImage.GetComponent<RectTransform>().sizeDelta = bgSize;
    }

    override public void willAppear()
    {
        MainScript.Instance.forwardCross_stationary.SetActive(false);
        scanningNode.SetActive(true);
        skipNode.SetActive(false);
        isScanning = false;
        // The grid is rebuilt each time the view appears, but scanning waits for
        // On_BigZoneSpatialScanning_Start.
        fillSafeArea();
    }

    override public void willBack()
    {
        recycleScanningResources();
        MainScript.Instance.forwardCross_stationary.SetActive(true);
    }

    override public void onDealWithGenericButtonEvent(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, PVR.pvrButton buttonNum, MainScript.EventType eventType, GameObject hitGameObject)
    {
        // Button events are ignored unless a scan is running.
        if (!isScanning)
        {
            return;
        }
        // B 键
        if (buttonNum == PVR.pvrButton.HomeTrigger && eventType == MainScript.EventType.Up && aimType == MainScript.AimType.Right)
        {
            // 停止扫描
            isScanning = false;
            // Pauses every tile, swaps the scanning panel for the skip panel with the confirm node
            // hidden, and makes the panel visible and clickable again.
            for (int i = 0; i < scanningParentNode.childCount; i++)
            {
                Transform subnode = scanningParentNode.GetChild(i);
                if (subnode.name.StartsWith("Scanning_Big_"))
                {
                    subnode.GetComponent<ScanningMode>().StopScanning();
                }
            }
            scanningNode.SetActive(false);
            skipNode.SetActive(true);
            confirmNode.SetActive(false);
            // 按钮可交互
            nextButton.GetComponent<Button>().enabled = true;
            nextButton.GetComponent<Button>().interactable = true;

            this.gameObject.GetComponent<Canvas>().enabled = true;
            this.gameObject.GetComponent<BoxCollider>().enabled = true;
        }
    }

    private Vector2 calculateUV(Vector2 point, Vector2 minCorner, Vector2 maxCorner)
    {
        // Linear position inside the tile on each axis: 0 at the min corner and 1 at the max
        // corner.
        float u = (point.x - minCorner.x) / (maxCorner.x - minCorner.x);
        float v = (point.y - minCorner.y) / (maxCorner.y - minCorner.y);
        return new Vector2(u, v);  // 返回UV坐标

    }

    // 回收扫描中使用到的资源
    private void recycleScanningResources()
    {
        // Only children with the tile prefix are destroyed; other children of the parent are left.
        // Clearing the list makes the next grid's indices start again at 0.
        for (int i = scanningParentNode.childCount - 1; i >= 0; i--)
        {
            Transform subnode = scanningParentNode.GetChild(i);
            if (subnode.name.StartsWith("Scanning_Big_"))
            {
                GameObject.Destroy(subnode.gameObject);
            }
        }
        scanningBigOrigionPosList.Clear();
    }

    // 计算方形，始终和地面保持水平
    private void fillSafeArea()
    {
        Vector3 eulerAngles = MainScript.Instance.forwardCross_stationary.transform.localRotation.eulerAngles;
        Quaternion rotation = Quaternion.Euler(0, eulerAngles.y, 0);
        // 强制和大地保持水平
        rotation = Quaternion.identity;
        // 安全区顶点找出最大最小点
        float minX = float.MaxValue;
        float minZ = float.MaxValue;
        float maxX = float.MinValue;
        float maxZ = float.MinValue;
        List<Vector3> vertexList = MainScript.Instance.GetGroundPosList();
        // With no outline points, a 20×20 square centred on the cross is used.
        if (vertexList.Count == 0)
        {
            // 给一个正方形
            Vector3 originPos = MainScript.Instance.forwardCross_stationary.transform.localPosition;
            minX = originPos.x - 10f;
            maxX = originPos.x + 10f;
            minZ = originPos.z - 10f;
            maxZ = originPos.z + 10f;
        }
        else
        {
            // Axis-aligned bounding box of the outline on the ground (X and Z).
            for (int i = 0; i < vertexList.Count; i++)
            {
                if (vertexList[i].x < minX) minX = vertexList[i].x;
                if (vertexList[i].z < minZ) minZ = vertexList[i].z;
                if (vertexList[i].x > maxX) maxX = vertexList[i].x;
                if (vertexList[i].z > maxZ) maxZ = vertexList[i].z;
            }
        }
        float boundWidth = maxX - minX;
        float boundHeight = maxZ - minZ;
        Vector3 offset = new Vector3((maxX + minX) / 2, 0, (maxZ + minZ) / 2);
        // For example, a 10×6 box gives 3 tiles across and 2 deep. The loop below then runs rings
        // 0 and 1 (3/2 with integer division), giving 9 tiles. The 20×20 fallback gives rings 0 to
        // 2, which is 25 tiles reaching exactly ±10.
        int numInWidth = Mathf.CeilToInt(boundWidth / squareSize);
        int numInHeight = Mathf.CeilToInt(boundHeight / squareSize);
        int index = 0;
        // Builds square rings outward from the centre, where ring n holds the cells with |i| or
        // |j| equal to n, so lower indices lie nearer the middle.
        for (int n = 0; n <= Mathf.Max(numInWidth, numInHeight) / 2; n++)
        {
            for (int i = -n; i <= n; i++)
            {
                for (int j = -n; j <= n; j++)
                {
                    if (Mathf.Abs(i) == n || Mathf.Abs(j) == n)
                    {
                        Vector3 partOffset = new Vector3(i * squareSize, 0, j * squareSize);
                        Vector3 finalPos = offset + rotation * partOffset;
                        // Drops tiles that lie wholly beyond the bounding box; edge tiles may still
                        // stick out past the outline.
                        if (Mathf.Abs(partOffset.x) - squareSize / 2f >= boundWidth / 2f || Mathf.Abs(partOffset.z) - squareSize / 2f >= boundHeight / 2f)
                        {
                            continue;
                        }

                        // 创建一个方块
                        GameObject square = GameObject.Instantiate(squarePrefab, finalPos, rotation, scanningParentNode);
                        square.name = "Scanning_Big_" + index.ToString();
                        index++;

                        square.transform.localScale = new Vector3(squareSize, squareSize, squareSize);
                        Vector3 localPosition = square.transform.localPosition;
                        localPosition.y = 0;
                        square.transform.localPosition = localPosition;
                        scanningBigOrigionPosList.Add(new
                            Vector2(localPosition.x, localPosition.z));
                    }
                }
            }
        }
    }
}
