/*
 * Lets the user pick the posture (stand or sit) and the safe-area size (small, middle or big) for
 * a quick-mode boundary, and refreshes the preview after every change. The toggle listeners
 * registered in Start forward each selection to MainScript. When saved data is reloaded, the
 * toggles are set from it. The start button commits the height, builds the circular boundary from
 * the chosen size, marks it Fast and pushes the done view. The adjust button records the ground Y,
 * opens the ground-height view and hides the preview.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 快速体验：识别快速体验的选项
/// </summary>
public class QuickModelController : BaseController
{
    public Toggle posToggleStand;
    public Image posBackgroundStand;
    public Toggle posToggleSit;
    public Image posBackgroundSit;
    public Toggle sizeToggleSmall;
    public Toggle sizeToggleMiddle;
    public Toggle sizeToggleBig;

    // Start is called before the first frame update
    void Start()
    {
        // The lambdas pass the toggle itself, so one handler per group can tell which option
        // changed.
        posToggleStand.onValueChanged.AddListener((value) => onPostureClicked(posToggleStand, value));
        posToggleSit.onValueChanged.AddListener((value) => onPostureClicked(posToggleSit, value));
        sizeToggleSmall.onValueChanged.AddListener((value) => onSafeAreaSizeClicked(sizeToggleSmall, value));
        sizeToggleMiddle.onValueChanged.AddListener((value) => onSafeAreaSizeClicked(sizeToggleMiddle, value));
        sizeToggleBig.onValueChanged.AddListener((value) => onSafeAreaSizeClicked(sizeToggleBig, value));
    }



    // Update is called once per frame
    void Update()
    {
    }

    public override void willAppear()
    {
        base.willAppear();

    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        // Setting isOn invokes the toggle's onValueChanged when the value changes, so once Start
        // has run this reload also reaches OnPostureSelectd and UpdateSize. A size of Invalid
        // switches on no size toggle.
        switch (data.gPoseType)
        {
            case PvrGuardian.PosType.Stand:
                posToggleStand.isOn = true; break;
            case PvrGuardian.PosType.Sit:
                posToggleSit.isOn = true; break;
        }
        switch (data.cSizeType)
        {
            case PvrGuardian.SizeType.Small:
                sizeToggleSmall.isOn = true; break;
            case PvrGuardian.SizeType.Middle:
                sizeToggleMiddle.isOn = true; break;
            case PvrGuardian.SizeType.Big:
                sizeToggleBig.isOn = true; break;
        }

        MainScript.Instance.ShowCurrentSafeAreaFast();
    }

    public void onPostureClicked(Toggle toggle, bool value)
    {
        // A change to false selects nothing, but the preview below is still refreshed, so turning
        // one toggle off and another on redraws twice.
        if (toggle == posToggleStand && value)
        {
            MainScript.Instance.OnPostureSelectd(PvrGuardian.PosType.Stand);
        }
        else if (toggle == posToggleSit && value)
        {
            MainScript.Instance.OnPostureSelectd(PvrGuardian.PosType.Sit);
        }
        MainScript.Instance.ShowCurrentSafeAreaFast();
    }

    public void onSafeAreaSizeClicked(Toggle toggle, bool value)
    {
        if (toggle == sizeToggleSmall && value)
        {
            MainScript.Instance.UpdateSize(PvrGuardian.SizeType.Small);
        }
        else if (toggle == sizeToggleMiddle && value)
        {
            MainScript.Instance.UpdateSize(PvrGuardian.SizeType.Middle);
        }
        else if (toggle == sizeToggleBig && value)
        {
            MainScript.Instance.UpdateSize(PvrGuardian.SizeType.Big);
        }
        MainScript.Instance.ShowCurrentSafeAreaFast();
    }

    /// <summary>
    /// 快速边界选择好之后，点击进入主体验流程
    /// </summary>
    public void onQuickMode_StartClicked()
    {
        // The order matters: the height is committed first, so the circle points are built at the
        // final ground Y before the boundary type is set and the done view is pushed.
        MainScript.Instance.DoneAdjustSafeAreaYPos(true);
        MainScript.Instance.SeralizeGroundPointAndShowBySizeType();
        MainScript.Instance.SetBoundaryType(PvrGuardian.BoundaryType.Fast);
        MainScript.Instance.SwitchViewWithPush("Canvas_custom_done");
    }

    public void onQuickMode_AdjustHeight()
    {
        // The current ground Y is recorded before the height view opens, and the preview is hidden
        // while that view is shown.
        MainScript.Instance.RecordOriginGrounddY();
        MainScript.Instance.SwitchViewWithPush("Canvas_quick_create_ground");
        MainScript.Instance.HideCurrentSafeArea();
    }

    public void onQuickMode_BackClicked()
    {
        MainScript.Instance.PopView();
    }

    public override void willBack()
    {
        // Leaving this view also hides the safe-area preview it drew.
        MainScript.Instance.HideCurrentSafeArea();
    }
}
