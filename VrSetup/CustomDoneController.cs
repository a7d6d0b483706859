/*
 * Final setup screen; its start handler calls MainScript.SaveAndFinish, and reloading saved data
 * only calls the empty reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomDoneController : BaseController
{
    void Start()
    {
        
    }

    void Update()
    {

    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        reset();
    }

    public void reset()
    {
    }

    public void onCustomDone_Start()
    {
        MainScript.Instance.SaveAndFinish();
    }
}
