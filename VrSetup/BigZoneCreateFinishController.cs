/*
 * Final screen of the large-zone flow: it hides any toast when shown, and its finish button hands
 * saving and completion to MainScript.BigZoneSaveAndFinish.
 */
using UnityEngine;

public class BigZoneCreateFinishController : BaseController
{
    void Awake()
    {
        
    }
	
    // Use this for initialization
    void Start()
    {
       
    }
	
    // Update is called once per frame
    void Update()
    {
		
    }

    public override void willAppear()
    {
        MainScript.Instance.HideToast();
    }

    public override void reloadSaveAreaData(PvrGuardian data)
    {
        
    }

    public void reset()
    {

    }

    public void On_BigZoneCreateFinish_Finish() {
        MainScript.Instance.BigZoneSaveAndFinish();
    }
}
