/*
 * Singleton that turns guardian text into a PvrGuardian and writes one back to disk. Loading
 * splits the text on newlines, passes each line to PvrGuardian.importLine, then fills defaults for
 * a ground height near zero and for an invalid size type. Saving writes exportContent as UTF-8
 * without a byte order mark.
 */
using System.Text;
using UnityEngine;
using System.IO;
using UnityEngine.Events;

internal class ConfigReader 
{
    /*
    1. 单例
    */
    private static ConfigReader instance = new ConfigReader();
    private ConfigReader()
    {
    }

    public static ConfigReader getInstance()
    {
        return instance;
    }



    /**
     * 从资源文件 Text/pxr_guardian 加载
     */
    public PvrGuardian loadConfig(string filePath)
    {
        string content = Resources.Load<TextAsset>("Text/pxr_guardian").text;
        return loadContent(content);
    }

    public PvrGuardian loadContent(string content)
    {
        PvrGuardian pvrGuardian = new PvrGuardian();
        // Splitting on '\n' alone leaves a trailing '\r' on each line of CRLF text, and importLine
        // receives it as is.
        foreach (string line in content.Split('\n'))
        {
            pvrGuardian.importLine(line);
        }
        //关键数据校验，缺省
        if (pvrGuardian.cGroundY < 0.000001 && pvrGuardian.cGroundY > -0.000001)
        {
            pvrGuardian.cGroundY = PvrGuardian.initGroundY;
        }
        if (pvrGuardian.cSizeType == PvrGuardian.SizeType.Invalid)
        {
            pvrGuardian.cSizeType = PvrGuardian.SizeType.Middle;
        }

        return pvrGuardian;
    }

    public void saveConfig(PvrGuardian pvrGuardian, string filePath)
    {      
        // The parent directory is created first, since FileMode.Create cannot create missing
        // directories.
        string fileDirectory=Path.GetDirectoryName(filePath); 
        if (!Directory.Exists(fileDirectory))
        {
            Directory.CreateDirectory(fileDirectory);
        }
        string content = pvrGuardian.exportContent();
        Debug.Log("saveConfig exportDone");
        // FileMode.Create truncates an existing file, so the old contents are fully replaced.
        FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
        //这个参数控制是否add identification字节头；
        UTF8Encoding nouft8 = new UTF8Encoding(false);
        StreamWriter streamWriter = new StreamWriter(fs, nouft8);
        streamWriter.Write(content);
        streamWriter.Flush();
        streamWriter.Close();
        fs.Close();
    }
}
