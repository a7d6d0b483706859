/*
 * Holds localized strings for one active language, read from a JSON config of items that each have
 * an id plus zh, en and ja texts. Init must run first: it creates the table and the list, stores
 * the config text, and lets LoadConfig fill the table with the active language's text for each id.
 * LoadLanguage later reads the language choice from a registry value under the current user,
 * rebuilds the table from the stored config, then runs the callbacks added through Register.
 * GetLocalizationData looks strings up by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shape of one config entry parsed by JsonUtility; the field names must match the JSON keys.
/// </summary>
[Serializable]
public class LanguageItem
{
    public string id;
    public string zh;
    public string en;
    public string ja;
}

/// <summary>
/// Root JSON object, whose items sit under a key named list.
/// </summary>
[Serializable]
public class LanguageConfig
{
    public List<LanguageItem> list;
}

public class LocalizationManager
{
    public class LanguageContent
    {
        public Dictionary<string, string> m_LanguageCfgTabel;
    }

    /// <summary>
    /// Created on first access to Instance, but Init still has to be called on it.
    /// </summary>
    static LocalizationManager m_Instance;
    public static LocalizationManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new LocalizationManager();
            }

            return m_Instance;
        }
    }

    /// <summary>
    /// Stays English until LoadLanguage reads a recognized value.
    /// </summary>
    private Language m_Language = Language.en;
    public Language Language
    {
        get { return m_Language; }
    }

    private List<string> m_LanguageList;

    /// <summary>
    /// Kept so LoadLanguage can rebuild the table after the language changes.
    /// </summary>
    private string m_ConfigContent;

    private Dictionary<string, string> m_LanguageCfgTabel;

    private System.Action m_Callback;

    SizeType systemFontSizeType = SizeType.Normal;

    /// <summary>
    /// Replaces the table and the language list with new empty ones, then loads the given config in
    /// the current language.
    /// </summary>
    public void Init(string configContent)
    {
        m_LanguageList = new List<string>();

        m_ConfigContent = configContent;

        m_LanguageCfgTabel = new Dictionary<string, string>();

        LoadConfig(configContent);
    }

    public Language getLanguage()
    {
        return m_Language;
    }

    /// <summary>
    /// Registry values 0, 1 and 2 select zh, en and ja. Any other number keeps the current
    /// language, and a missing key also keeps it but still reloads. If the value is absent or not
    /// an int, the cast throws, so the table is not rebuilt and no callback runs; the error is only
    /// logged.
    /// </summary>
    public void LoadLanguage()
    {
        try
        {
            Microsoft.Win32.RegistryKey localKey;
            localKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Belmetro");

            if (localKey != null)
            {
                object language = localKey.GetValue("Language");
                localKey.Close();

                switch ((int)language)
                {
                    case 0:
                        m_Language = Language.zh;
                        break;
                    case 1:
                        m_Language = Language.en;
                        break;
                    case 2:
                        m_Language = Language.ja;
                        break;
                }
            }

            LoadConfig(m_ConfigContent);

            if (m_Callback != null)
            {
                m_Callback();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("访问注册表时出错：" + ex.Message);
        }
    }

    public void LoadConfig(string content)
    {
        if (!string.IsNullOrEmpty(content))
        {
            // Cleared first so a language switch replaces every entry instead of colliding with
            // the old ones.
            m_LanguageCfgTabel.Clear();

            LanguageConfig languageConfig = JsonUtility.FromJson<LanguageConfig>(content);

            // A duplicate id throws out of AddDataToTabel and leaves the table holding only the
            // items before it.
            foreach (LanguageItem languageItem in languageConfig.list)
            {
                switch (m_Language)
                {
                    case Language.zh:
                        AddDataToTabel(languageItem.id, languageItem.zh);
                        break;
                    case Language.en:
                        AddDataToTabel(languageItem.id, languageItem.en);
                        break;
                    case Language.ja:
                        AddDataToTabel(languageItem.id, languageItem.ja);
                        break;
                    default:
                        break;
                }
            }
        }
        else
        {
            Debug.Log("LocalizationManager LoadConfig null");
        }
    }


    /// <summary>
    /// 设置语言类型
    /// </summary>
    /// <param name="languages">类型列表，可以多个类型</param>
    public void SetLanguageList(params string[] languages)
    {
        // Appends to the list; null or empty input is ignored and duplicates are kept.
        if (null != languages && languages.Length > 0)
        {
            for (int index = 0; index < languages.Length; ++index)
            {
                m_LanguageList.Add(languages[index]);
            }
        }
    }

    public SizeType GetSystemFontSizeType()
    {
        return systemFontSizeType;
    }

    /// <summary>
    /// 通过语言表中的键值对来获取数据。
    /// </summary>
    /// <param name="key">键</param>
    /// <returns>数据</returns>
    public string GetLocalizationData(string key)
    {
        // Values are in the language that was active at the last LoadConfig.
        string value;
        //尝试获取数据，如果存在则返回。
        if (m_LanguageCfgTabel.TryGetValue(key, out value))
        {
            return value;
        }

        else
        {
            //数据不存在时抛出异常。
            throw new Exception(string.Format("获取数据失败,key:{0}不存在！", key));
        }
    }

    /// <summary>
    /// Callbacks are combined into one delegate. Adding the same one twice runs it twice after each
    /// reload, and Unregister removes one copy.
    /// </summary>
    public void Register(System.Action callback)
    {
        m_Callback += callback;
    }

    public void Unregister(System.Action callback)
    {
        m_Callback -= callback;
    }

    /// <summary>
    /// 向数据表插入数据
    /// </summary>
    /// <param name="key">数据索引</param>
    /// <param name="data">存入数据</param>
    void AddDataToTabel(string key, string data)
    {
        //判断数据表中是否已含有key。
        if (m_LanguageCfgTabel.ContainsKey(key))
        {
            //待插入的键已存在时抛出异常。
            throw new Exception(string.Format("key:{0}已经存在，请检查配置表中的键值重复项！", key));
        }

        m_LanguageCfgTabel.Add(key, data);
    }
}
