/*
 * Holds one safe-area record: its settings, its boundary as a flat list of ground points, and its
 * round trip to and from a "key = value" text file. The boundary is built in one of two ways. In
 * the first, points are sampled on a circle around the head, with the radius taken from cSizeType.
 * In the second, a caller supplies the points. Either way they are flattened into gGeometry as
 * x,y,z triples, and the origin fields are set. To load a file, call importLine once per line, and
 * it routes each recognised key to a field. exportContent writes those fields back out in keyList
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// 描述安全区数据
/// </summary>
public class PvrGuardian
{
    /// <summary>
    /// Fields keep their C# defaults, so a new record has cSizeType Invalid (radius 1.3) and a null
    /// gGeometry. gGeometry must be set by import or one of the serialise methods before
    /// exportContent, because floatArrayToString enumerates it.
    /// </summary>
    public PvrGuardian(){}

    /**
     * 场地类型
     */
    public enum BoundaryType
    {
        // 快速模板
        Fast = 0,
        // 自定义模板
        Custom = 1
    }

    /**
     * 站 坐
     */
    public enum PosType
    {
        Stand = 0,
        Sit = 1
    }

    /**
     * 场景大小, 自定义墙壁距离圆心的大小。默认大小为朝向大小的最大值（前后左右距离相同），使用者可以设置自定义大小，改大后走出安全区的空间变大，改小则反之。
     */
    public enum SizeType
    {
        /// <summary>
        /// Invalid is value 0, the enum default, and getDistanceFromSize gives it the fallback
        /// radius.
        /// </summary>
        Invalid = 0,
        Small = 1,
        Middle = 2,
        Big = 3,
    }

    /// <summary>
    /// 对应 japp 中的 PVRGuardianData
    /// </summary>
    public List<float> gGeometry;               //边界点
    public float gUVScale;                      //纹理贴图在边界上的得缩放比,由 SDK 内部提供
    public float gTriggerDistance;              //警戒距离，警戒距离牵涉到瞬移的合法检测，不要轻易修改
    public SizeType cSizeType;                  //场景大小
    public static float initGroundY = -1.6f;
    public float cGroundY;                      // 安全区地面的高度
    public BoundaryType gBoundaryType = BoundaryType.Fast;      // 场地类型
    /// <summary>
    /// Last boundary point list built or supplied. It is not in keyList, so it is neither exported
    /// nor restored by importLine.
    /// </summary>
    public List<Vector3> groundPosList;

    /// <summary>
    /// 边界线网格的颜色（横屏模式下边界网格的四个顶点颜色值有限制，其范围为：R(0,0),G(254/255),B(255/255),A(254/255)。）
    /// </summary>
    public float gMeshColor_R;      // 边界网格的颜色
    public float gMeshColor_G;
    public float gMeshColor_B;
    public float gMeshColor_A;
    public PosType gPoseType = PosType.Stand;   // 用户相对于安全区的体位偏好选择，默认站姿站式。全局参数，对所有场景生效 PosType

    /// <summary>
    /// 在空间里的原点位置，原点姿态不传的话 SDK 会取头显默认位姿进行计算
    /// </summary>
    public float gOriginPoint_Position_X;
    public float gOriginPoint_Position_Y;
    public float gOriginPoint_Position_Z;

    /// <summary>
    /// 四元数旋转
    /// </summary>
    public float gOriginPoint_Rotation_X;
    public float gOriginPoint_Rotation_Y;
    public float gOriginPoint_Rotation_Z;
    public float gOriginPoint_Rotation_W;

    /// <summary>
    /// x正方向
    /// </summary>
    public float gPositiveDirectionX_X;
    public float gPositiveDirectionX_Y;
    public float gPositiveDirectionX_Z;
    /// <summary>
    /// y正方向
    /// </summary>
    public float gPositiveDirectionY_X;
    public float gPositiveDirectionY_Y;
    public float gPositiveDirectionY_Z;
    /// <summary>
    /// z正方向
    /// </summary>
    public float gPositiveDirectionZ_X;
    public float gPositiveDirectionZ_Y;
    public float gPositiveDirectionZ_Z;
    // ------------------------ end ------------------------

    /// <summary>
    /// anchor列表
    /// </summary>
    public List<string> anchorList;

    /// <summary>
    /// 1或0, 控制顶部文件路径的显示
    /// </summary>
    public int showDebugHub;

    /// <summary>
    /// 仅仅记录， 不参与实际数据输出
    /// </summary>
    public List<string> lineList = new List<string>();

    /**
     * safearea 文件中key 的顺序与此保持一致
     * （此外，下列 key 仅仅用于与 Unity 内部通信用： anchorList[]）
     */
    private string[] keyList = new string[] { 
        "gGeometry", 
        "gUVScale", 
        "gTriggerDistance", 
        "cSizeType", 
        "cGroundY", 
        "gBoundaryType", 
        "gMeshColor_R", 
        "gMeshColor_G", 
        "gMeshColor_B", 
        "gMeshColor_A", 
        
        "gPoseType", 
         
        "gOriginPoint_Position_X", 
        "gOriginPoint_Position_Y", 
        "gOriginPoint_Position_Z", 


        "gOriginPoint_Rotation_X", 
        "gOriginPoint_Rotation_Y", 
        "gOriginPoint_Rotation_Z", 
        "gOriginPoint_Rotation_W", 
 
        "gPositiveDirectionX_X", 
        "gPositiveDirectionX_Y",
        "gPositiveDirectionX_Z", 

        "gPositiveDirectionY_X", 
        "gPositiveDirectionY_Y", 
        "gPositiveDirectionY_Z", 

        "gPositiveDirectionZ_X", 
        "gPositiveDirectionZ_Y", 
        "gPositiveDirectionZ_Z", 

        "showDebugHub"
    };

    /*
     * 根据安全区大小来设置安全区地面数据，
     * @param   currentHeadPos      用户当前头显的坐标
     * @param   cameraRelativeY     由调整手柄的高度所计算出的相对高度
     * @param   relativeGroundY     记录调整手柄的高度所计算出的相对高度
     */
    public void seralizeGroundPointBySizeType(Vector3 currentHeadPos, float cameraRelativeY, float relativeGroundY)
    {
        // cSizeType must already hold the wanted size, since the circle radius is read from it.
        // Example: Middle (1.2) and a 30° step give 12 points, so gGeometry ends with 36 floats,
        // all with y equal to relativeGroundY.
        Debug.Log("seralizeGroundPointBySizeType, relativeGroundY:" + relativeGroundY);
        cGroundY = relativeGroundY;
        gGeometry = new List<float>();
        List<Vector3> list = getGroundPointBySizeTypeWithAngleSpacing(30, relativeGroundY, currentHeadPos);
        foreach (Vector3 point in list)
        {
            gGeometry.Add(point.x);
            gGeometry.Add(point.y);
            gGeometry.Add(point.z);
        }

        // The origin takes x and z from the head, but its Y comes from cameraRelativeY rather than
        // the head height.
        gOriginPoint_Position_X = currentHeadPos.x;
        gOriginPoint_Position_Y = cameraRelativeY;
        gOriginPoint_Position_Z = currentHeadPos.z;
    }

    public void setAnchorList(List<string> newAnchorList)
    {
        anchorList = newAnchorList;
        Debug.Log("PvrGuardian: setAnchorList:" + anchorList);
    }

    /// <summary>
    /// 根据设备的坐标、设置的大小，来返回安全区的范围值
    /// </summary>
    /// <param name="headPos"></param>
    /// <returns></returns>
    public List<Vector3> getGroundPointBySizeTypeWithAngleSpacing(int angleStep, float groundPosY, Vector3 headPos)
    {
        Debug.Log("getGroundPointBySizeTypeWithAngleSpacing: angleStep" + angleStep + ", groundY" + groundPosY  + ", headPos" + headPos);
        // The circle is centred under the head in x/z, and its height is the given ground Y, not
        // the head's y.
        float x0 = headPos.x;
        float z0 = headPos.z;
        float y0 = groundPosY;

        // Example: Big gives 1.5, so with the head at (2, 1.7, 0) the point for angle 0 is (3.5,
        // groundY, 0) and the point for 90° is about (2, groundY, 1.5).
        float size = getDistanceFromSize(this.cSizeType);

        // The field is replaced on each call, and the same list object is returned, so a caller
        // that edits the result also edits groundPosList.
        groundPosList = new List<Vector3>();
        // The angle step is in degrees. A step of 0 would never end the loop, and a step above
        // 360 yields only the point at angle 0.
        for (int i = 0; i < 360; i += angleStep)
        {
            // 将角度转换为弧度  
            float angleInRadians = (float)(i * Math.PI / 180.0);
            // 计算圆上的点坐标  
            float x = x0 + size * Mathf.Cos(angleInRadians);
            float y = y0;
            float z = z0 + size * Mathf.Sin(angleInRadians);
            // Angles run counter-clockwise from +x in the x/z plane, with i = 0, step, 2·step…
            // while below 360, so 360 itself is never added twice.
            groundPosList.Add(new Vector3(x, y, z));
        }
        return groundPosList;
    }

    public void setAndSeralizeGroundPointList(List<Vector3> groundPosList, Vector3 originalPos, float relativeCameraY, float relatvieGroundY)
    {
        // The caller's list is stored by reference, not copied.
        this.groundPosList = groundPosList;
        cGroundY = relatvieGroundY;
        gGeometry = new List<float>();
        foreach (var point in this.groundPosList)
        {
            gGeometry.Add(point.x);
            // Each point's own y is ignored. Every serialised height is the ground Y that was
            // passed in, so a list with mixed heights is flattened onto one plane.
            gGeometry.Add(relatvieGroundY);
            gGeometry.Add(point.z);
        }

        gOriginPoint_Position_X = originalPos.x;
        gOriginPoint_Position_Y = relativeCameraY;
        gOriginPoint_Position_Z = originalPos.z;
    }

    public float getSizeRadius()
    {
        // Radius depends only on the current cSizeType. Changing it through setSizeType does not
        // rebuild gGeometry until a serialise method runs again.
        return getDistanceFromSize(this.cSizeType);
    }

    public void setSizeType(SizeType sizeType)
    {
        this.cSizeType = sizeType;
    }

    public static float getDistanceFromSize(SizeType size)
    {
        // Radii are 1.0, 1.2 and 1.5 for Small, Middle and Big.
        switch (size)
        {
            case SizeType.Small:
                return 1.0f;
            case SizeType.Middle:
                return 1.2f;
            case SizeType.Big:
                return 1.5f;
            default:
                // This branch covers Invalid (0, a new instance's value) and any parsed cSizeType
                // that matches no member.
                return 1.3f;
        }
    }

    /// <summary>
    /// 设置  key=Value
    /// </summary>
    /// <param name="lineStr"></param>
    public void importLine(string lineStr)
    {
        // The raw line is kept before any filtering, so comment lines, blank lines and lines with
        // unknown keys all land in lineList too.
        lineList.Add(lineStr);
        string line = lineStr.Trim();
        // lines are commented when starting with //
        if (line.StartsWith("//"))
        {
            return;
        }

        // Only lines with exactly one '=' are applied. A line with no '=', or with a second '=' in
        // its value, is skipped silently. Example: "cGroundY = -1.6" becomes key "cGroundY" and
        // value "-1.6".
        string[] kv = line.Split('=');
        if (kv.Length == 2)
        {
            string key = kv[0]?.Trim() ?? "";
            string value = kv[1]?.Trim() ?? "";
            updateKeyValue(key, value);
        }


    }

    /// <summary>
    /// 设置  key=Value
    /// </summary>
    void updateKeyValue(string key, string value)
    {
        // Unknown keys are ignored. float.Parse and int.Parse throw on malformed text and, but for
        // gGeometry, use the current culture, so a file written under a comma-decimal culture may
        // not read back the same way elsewhere.
        if (key == "gGeometry")
        {
            // Unlike the other keys, the geometry list is parsed with the invariant culture,
            // matching how floatArrayToString writes it.
            gGeometry = this.parseFloatArray(value);
        } else if (key == "gUVScale")
        {
            gUVScale = float.Parse(value);

        } else if (key == "gTriggerDistance")
        {
            gTriggerDistance = float.Parse(value);

        } else if (key == "cSizeType")
        {
            // The integer is cast without a range check, so any number is accepted into the enum
            // field.
            cSizeType = (SizeType)int.Parse(value);

        }
        else if (key == "cGroundY")
        {
            cGroundY = float.Parse(value);

        }
        else if (key == "gBoundaryType")
        {
            gBoundaryType = (BoundaryType)int.Parse(value);

        }
        else if (key == "gMeshColor_R")
        {
            gMeshColor_R = float.Parse(value);

        }
        else if (key == "gMeshColor_G")
        {
            gMeshColor_G = float.Parse(value);

        }
        else if (key == "gMeshColor_B")
        {
            gMeshColor_B = float.Parse(value);

        }
        else if (key == "gMeshColor_A")
        {
            gMeshColor_A = float.Parse(value);

        }
        else if (key == "gPoseType")
        {
            gPoseType = (PosType)int.Parse(value);

        }
        else if (key == "gOriginPoint_Position_X")
        {
            gOriginPoint_Position_X = float.Parse(value);

        }
        else if (key == "gOriginPoint_Position_Y")
        {
            gOriginPoint_Position_Y = float.Parse(value);

        }
        else if (key == "gOriginPoint_Position_Z")
        {
            gOriginPoint_Position_Z = float.Parse(value);

        }
        else if (key == "gOriginPoint_Rotation_X")
        {
            gOriginPoint_Rotation_X = float.Parse(value);

        }
        else if (key == "gOriginPoint_Rotation_Y")
        {
            gOriginPoint_Rotation_Y = float.Parse(value);

        }
        else if (key == "gOriginPoint_Rotation_Z")
        {
            gOriginPoint_Rotation_Z = float.Parse(value);

        }
        else if (key == "gOriginPoint_Rotation_W")
        {
            gOriginPoint_Rotation_W = float.Parse(value);

        }
        else if (key == "gPositiveDirectionX_X")
        {
            gPositiveDirectionX_X = float.Parse(value);

        }
        else if (key == "gPositiveDirectionX_Y")
        {
            gPositiveDirectionX_Y = float.Parse(value);

        }
        else if (key == "gPositiveDirectionX_Z")
        {
            gPositiveDirectionX_Z = float.Parse(value);

        }
        else if (key == "gPositiveDirectionY_X")
        {
            gPositiveDirectionY_X = float.Parse(value);

        }
        else if (key == "gPositiveDirectionY_Y")
        {
            gPositiveDirectionY_Y = float.Parse(value);

        }
        else if (key == "gPositiveDirectionY_Z")
        {
            gPositiveDirectionY_Z = float.Parse(value);

        }
        else if (key == "gPositiveDirectionZ_X")
        {
            gPositiveDirectionZ_X = float.Parse(value);

        }
        else if (key == "gPositiveDirectionZ_Y")
        {
            gPositiveDirectionZ_Y = float.Parse(value);

        }
        else if (key == "gPositiveDirectionZ_Z")
        {
            gPositiveDirectionZ_Z = float.Parse(value);

        }
        else if (key == "showDebugHub")
        {
            showDebugHub = int.Parse(value);

        }
    }

    /// <summary>
    /// 获取 行对应的 数值
    /// </summary>
    /// <returns></returns>
    public string getValue(string key)
    {
        // Unknown keys yield an empty string. Enums are written as their integer values, so
        // importLine can cast them back.
        switch (key)
        {
            case "gGeometry":
                return this.floatArrayToString(gGeometry);
            case "gUVScale":
                // Default ToString uses the current culture and keeps full float precision, unlike
                // the colour and geometry formats.
                return gUVScale.ToString();
            case "gTriggerDistance":
                return gTriggerDistance.ToString();
            case "cSizeType":
                return ((int)cSizeType).ToString();
            case "cGroundY":
                return cGroundY.ToString();
            case "gBoundaryType":
                return ((int)gBoundaryType).ToString();
            case "gMeshColor_R":
                // The colour channels keep at most two decimals. Example: 254/255 ≈ 0.99608 is
                // written as "1", and 0.5 is written as "0.5".
                return gMeshColor_R.ToString("0.##");
            case "gMeshColor_G":
                return gMeshColor_G.ToString("0.##");
            case "gMeshColor_B":
                return gMeshColor_B.ToString("0.##");
            case "gMeshColor_A":
                return gMeshColor_A.ToString("0.##");
            case "gPoseType":
                return ((int)gPoseType).ToString();
            case "gOriginPoint_Position_X":
                return gOriginPoint_Position_X.ToString();
            case "gOriginPoint_Position_Y":
                return gOriginPoint_Position_Y.ToString();
            case "gOriginPoint_Position_Z":
                return gOriginPoint_Position_Z.ToString();
            case "gOriginPoint_Rotation_X":
                return gOriginPoint_Rotation_X.ToString();
            case "gOriginPoint_Rotation_Y":
                return gOriginPoint_Rotation_Y.ToString();
            case "gOriginPoint_Rotation_Z":
                return gOriginPoint_Rotation_Z.ToString();
            case "gOriginPoint_Rotation_W":
                return gOriginPoint_Rotation_W.ToString();
            case "gPositiveDirectionX_X":
                return gPositiveDirectionX_X.ToString();
            case "gPositiveDirectionX_Y":
                return gPositiveDirectionX_Y.ToString();
            case "gPositiveDirectionX_Z":
                return gPositiveDirectionX_Z.ToString();
            case "gPositiveDirectionY_X":
                return gPositiveDirectionY_X.ToString();
            case "gPositiveDirectionY_Y":
                return gPositiveDirectionY_Y.ToString();
            case "gPositiveDirectionY_Z":
                return gPositiveDirectionY_Z.ToString();
            case "gPositiveDirectionZ_X":
                return gPositiveDirectionZ_X.ToString();
            case "gPositiveDirectionZ_Y":
                return gPositiveDirectionZ_Y.ToString();
            case "gPositiveDirectionZ_Z":
                return gPositiveDirectionZ_Z.ToString();
            case "showDebugHub":
                return showDebugHub.ToString();
            default:
                return "";
        }
    }

    /// <summary>
    /// 导出为文件内容
    /// </summary>
    /// <returns></returns>
    public string exportContent()
    {
        // Output has one "key = value" line per keyList entry, in that order, joined by "\n" with
        // no trailing newline. anchorList, groundPosList and lineList are not written.
        string fileContent = "";
        for (int i = 0; i < keyList.Length; i++)
        {
            string key = keyList[i];
            string value = getValue(key);
            // The " = " spacing is harmless on reload, since importLine trims both sides of the
            // split.
            appendKeyValueToFileContent(key, value, ref fileContent);
        }

        return fileContent;
    }

    /// <summary>
    /// 将字符串解析为浮点数数组
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    List<float> parseFloatArray(string value)
    {
        // An empty value splits into one empty string, which float.Parse rejects. So a gGeometry
        // line needs at least one number.
        string[] strList = value.Split(',');
        List<float> floatList = new List<float>();
        foreach (string s in strList)
        {
            float f = float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            floatList.Add(f);
        }

        return floatList;
    }


    /// <summary>
    /// 将浮点数数组序列化为字符串
    /// </summary>
    /// <param name="valueList"></param>
    /// <returns></returns>
    string floatArrayToString(List<float> valueList)
    {
        // An empty list gives "". Commas go only between values, for example "1,-1.6,0".
        string value = "";
        foreach (float v in valueList)
        {
            if (value.Length > 0)
            {
                value += ",";
            }
            // Up to five decimals are kept, so coordinates are rounded to 0.00001 on each save and
            // reload. The decimal point is '.' in every culture, since ',' separates the values.
            value += v.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);
        }

        return value;
    }

    // ====== 文本操作的工具方法 ======
    public void appendToFileContent(string text, ref string fileContent)
    {
        // The newline goes in only when content already exists, so the first piece starts the text
        // with no leading blank line.
        if (fileContent.Length > 0)
        {
            fileContent += "\n";
        }
        fileContent += text;
    }

    public void appendKeyValueToFileContent(string key, string value, ref string fileContent)
    {
        if (fileContent.Length > 0)
        {
            fileContent += "\n";
        }
        fileContent += key + " = " + value;
    }
}
