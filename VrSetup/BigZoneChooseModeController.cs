/*
 * Mode-choice screen that restores its background size on a guardian reload and, from its buttons,
 * pushes one of three next screens: vertex drawing, free border creation or safety tips.
 */
using UnityEngine;
using DG.Tweening;

public class BigZoneChooseModeController : BaseController
{
    public GameObject bgImage;
    private Vector2 bgSize;

    /// <summary>
    /// Saves the background's starting size before anything can change it, so reloadSaveAreaData
    /// can put it back.
    /// </summary>
    void Awake()
    {
        RectTransform rect = bgImage.GetComponent<RectTransform>();
        bgSize = rect.sizeDelta;
    }
	
    // Use this for initialization
    void Start()
    {
    }
	
    // Update is called once per frame
    void Update()
    {
		
    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        RectTransform rect = bgImage.GetComponent<RectTransform>();
        rect.sizeDelta = bgSize;
    }

    //-----------------------------按钮回调-----------------------------
    public void On_BigZoneChooseMode_Vertex() {
        MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_vertex_draw);
    }

    public void On_BigZoneChooseMode_Freedom() {
        MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_custom_create_border);
    }

    public void On_BigZoneChooseMode_Skip() {
        MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_safe_tips);
    }
}
