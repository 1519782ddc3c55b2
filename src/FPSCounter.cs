 		 
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    public float updateInterval = 0.5f;

    private TextMesh _fpsTextMesh;

    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval

 	// Use this for initialization
    void Start ()
    {
        _fpsTextMesh = GetComponent<TextMesh>();
        timeleft = updateInterval;	
    }
 	
 	// Update is called once per frame
    void Update()
    {
        // The interval runs on scaled time, so the text stops updating while Time.timeScale is 0.
        timeleft -= Time.deltaTime;
        accum += 1f / Time.unscaledDeltaTime;
        ++frames;

        if (timeleft <= 0.0)
        {
            // This is the mean of the per-frame rates, not frames divided by elapsed time.
            float fps = accum / frames;
            _fpsTextMesh.text = string.Format("FPS={0:F0}", fps);
            timeleft = updateInterval;
            accum = 0f;
            frames = 0;
        }
    }
}
