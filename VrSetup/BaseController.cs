/*
 * Base screen controller whose virtual hooks for appearing, going back, guardian reloads, touch
 * and button events do nothing by default, so each subclass overrides only what its screen uses.
 * The one concrete helper moves a shared focus highlight onto a button.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PVR;

public class BaseController : MonoBehaviour
{
    public List<GameObject> buttonList;
    public GameObject initFocusButton;
    public GameObject focusImage;
    public GameObject referenceObject;
    private GameObject currentButton;

    // Use this for initialization
    void Start()
    {
        
    }
	
    // Update is called once per frame
    void Update()
    {
		
    }

    public virtual void willBack() { }
    public virtual void willAppear() { }
    public virtual void reloadSaveAreaData(PvrGuardian data) { }

    /// <summary>
    /// The default reports the event as not handled; the shown subclasses return true only after
    /// acting on an Up event.
    /// </summary>
    public virtual bool onTouchMove(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, MainScript.EventType eventType, GameObject hitGameObject) {
        return false;
    }

    public virtual void onSimulateDrawOk() { }

    public virtual void onDealWithGenericButtonEvent(MainScript.AimType aimType, Vector3 rayPos, Vector3 rayDirection, pvrButton buttonNum, MainScript.EventType eventType, GameObject hitGameObject) { }

    /// <summary>
    /// A null button hides the highlight. Otherwise the highlight is reparented under the button,
    /// sized to its rect and centred. Setting transform.parent keeps the world position, so
    /// localPosition is zeroed afterwards.
    /// </summary>
    public void setButtonFocus(GameObject btnObject) {
        if (btnObject == null) {
            focusImage.SetActive(false);
            return;
        }

        focusImage.transform.parent = btnObject.transform;

        RectTransform rect = focusImage.GetComponent<RectTransform>();
        RectTransform btnRect = btnObject.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(btnRect.rect.width, btnRect.rect.height);
        focusImage.transform.localPosition = new Vector3(0, 0, 0);
        focusImage.SetActive(true);
    }
}
