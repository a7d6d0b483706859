/*
 * Skip-scanning screen with a two-step confirm. Next shows a confirmation node and disables
 * itself. The node's Back pops the screen, and Confirm pushes the finish screen. Each time the
 * screen appears, the node is hidden and Next is re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using PVR.Unity;
using PVR;

public class BigZoneSkipScanningController : BaseController
{
    public GameObject bgImage;
    public GameObject confirmNode;
    public GameObject nextButton;
    private Vector2 bgSize;

    void Awake()
    {
        RectTransform rect = bgImage.GetComponent<RectTransform>();
        bgSize = rect.sizeDelta;
    }

    void Start()
    {
        
    }
	
    // Update is called once per frame
    void Update()
    {

    }

    public override void willAppear()
    {
        confirmNode.SetActive(false);
        nextButton.GetComponent<Button>().enabled = true;
    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        RectTransform rect = bgImage.GetComponent<RectTransform>();
        rect.sizeDelta = bgSize;
    }

    //-----------------------------按钮回调-----------------------------
    public void On_BigZoneSkipScanning_Next() {
        confirmNode.SetActive(true);
        // Only the Button component's enabled flag is cleared here; willAppear sets it back.
        nextButton.GetComponent<Button>().enabled = false;
    }

    public void On_BigZoneSkipScanning_Child_Back() {
        MainScript.Instance.PopView();
    }

    public void On_BigZoneSkipScanning_Child_Confirm() {
        MainScript.Instance.SwitchViewWithPush(MainScript.Instance.canvas_big_zone_create_finish);
    }
}
