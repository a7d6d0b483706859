using UnityEngine;

/// <summary>
/// One scan tile. It gathers progress for as long as the head stands in it and is finished when
/// full. A ready tile keeps what it has, and a stopped tile gathers nothing until it continues.
/// </summary>
public class ScanningMode : MonoBehaviour
{
    /// <summary>
    /// Seconds of standing in the tile that fill it.
    /// </summary>
    public float scanningTime = 3.0f;
    private float progress = 0;
    private bool isStopped = false;

    /// <summary>
    /// Called each frame while the head stands in the tile; uv is where in the tile (0..1 on each
    /// axis) and does not change the progress.
    /// </summary>
    public void GoToScanning(Vector2 uv)
    {
        if (isStopped)
        {
            return;
        }
        progress = Mathf.Min(progress + Time.deltaTime / scanningTime, 1);
    }

    public void GoToReady()
    {
    }

    public void StopScanning()
    {
        isStopped = true;
    }

    public void ContinueScanning()
    {
        isStopped = false;
    }

    public bool GetScanningFinished()
    {
        return progress >= 1;
    }
}
