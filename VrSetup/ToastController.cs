using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a short message on its own object and hides the object again once the time is up.
/// </summary>
public class ToastController : MonoBehaviour
{
    public Text toastText;
    private float remainTime;

    public void showToast(string text, int ms)
    {
        toastText.text = text;
        // A new toast replaces the one shown and starts its own time.
        remainTime = ms / 1000.0f;
        gameObject.SetActive(true);
    }

    public void hide()
    {
        gameObject.SetActive(false);
    }

    // Update is called once per frame, and only while the toast is shown
    void Update()
    {
        remainTime -= Time.deltaTime;
        if (remainTime <= 0)
        {
            hide();
        }
    }
}
