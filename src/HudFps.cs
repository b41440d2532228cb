using UnityEngine;

/// <summary>
/// Shows the average frame rate on a sibling UILabel, refreshed every updateInterval seconds.
/// </summary>
public class HudFps : MonoBehaviour
{
    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval
    private UILabel mFpsText;

    public float updateInterval = 0.5f;

    // Use this for initialization
    void Start()
    {
        mFpsText = GetComponent<UILabel>();
        if (null == mFpsText)
        {
            Debug.Log("FPS counter needs GUI component!");
            enabled = false;
            return;
        }

        timeleft = updateInterval;
    }

    // Update is called once per frame
    void Update()
    {
        // A paused game (timeScale 0) has no frame time to measure.
        if (0 == Time.deltaTime)
        {
            return;
        }

        timeleft -= Time.deltaTime;
        // Each frame adds its own rate scaled by timeScale, so the label shows the mean of
        // per-frame rates. For example, frames of 0.02 s and 0.04 s give (50 + 25) / 2 = 37.5.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            float fps = accum / frames;
            mFpsText.text = System.String.Format("{0:F2} FPS", fps);

            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }
}
