/*
 * Confirmation screen for skipping border creation. Back pops it, while Skip pops it and then
 * pushes the spatial-scanning screen, so it is not left under the new view. The background size is
 * restored on a guardian reload.
 */
using UnityEngine;

public class BigZoneSkipCreateBorderController : BaseController
{
    public GameObject bgImage;
    private Vector2 bgSize;

    void Awake()
    {
        RectTransform rect = bgImage.GetComponent<RectTransform>();
        bgSize = rect.sizeDelta;
    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        RectTransform rect = bgImage.GetComponent<RectTransform>();
        rect.sizeDelta = bgSize;
    }

    //-----------------------------按钮回调-----------------------------
    public void On_BigZoneSkipCreate_Back() {
        MainScript.Instance.PopView();
    }

    public void On_BigZoneSkipCreate_Skip() {
        MainScript.Instance.PopView();
        MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_spatial_scanning);
    }
}
