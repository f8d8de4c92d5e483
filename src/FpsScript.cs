using UnityEngine;

public class FpsScript : MonoBehaviour
{

    public float updateInterval = 0.5f;

    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval
    private GUIText _guiText;

    void Awake()
    {
        if (Application.isEditor)
        {
            gameObject.SetActive(false);
        }
    }

    void Start()
    {
        _guiText = GetComponent<GUIText>();

        if (!_guiText)
        {
            Debug.LogError("UtilityFramesPerSecond needs a GUIText component!");
            enabled = false;
            return;
        }
        timeleft = updateInterval;
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            float fps = accum / frames;
            string format = System.String.Format("{0:F2} FPS", fps);
            _guiText.text = format;

            _guiText.material.color = Color.magenta;
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
