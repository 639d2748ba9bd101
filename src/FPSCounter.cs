/*
 * Counts frames and elapsed time to refresh an FPS figure about four times a second, keeps the
 * largest frame time seen in 5, 10 and 30 second windows, and writes these values each frame into
 * the assigned UI Text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
	public Text currentFrameTime;
	public Text currentFps;
	public Text maxFrameTime5Seconds;
	public Text maxFrameTime10Seconds;
	public Text maxFrameTime30Seconds;

	int frameCount = 0;
	float dt = 0.0f;
	float fps = 0.0f;

	/// <summary>
	/// Starting at float.MinValue lets the first measured frame time replace the peak.
	/// </summary>
	float frameTime5Seconds = float.MinValue;
	float frameTime10Seconds = float.MinValue;
	float frameTime30Seconds = float.MinValue;

	float updateRate = 4.0f;  // 4 updates per sec

	void Update()
	{

		// Calculate FPS
		frameCount++;
		dt += Time.deltaTime;
		// With updateRate 4 the interval is 0.25s; if 15 frames total 0.26s, fps becomes 57.69 and
		// dt keeps the 0.01s remainder.
		if (dt > 1.0f / updateRate)
		{
			fps = frameCount / dt ;
			frameCount = 0;
			dt -= 1.0f / updateRate;
		}

		int realtimeSinceStartup = Mathf.RoundToInt(Time.realtimeSinceStartup);
		if (realtimeSinceStartup % 5 == 0) frameTime5Seconds = float.MinValue;
		if (realtimeSinceStartup % 10 == 0) frameTime10Seconds = float.MinValue;
		if (realtimeSinceStartup % 30 == 0) frameTime30Seconds = float.MinValue;

		var currentFrameTime = GetCurrentFrameTimeMS();
		if (frameTime5Seconds < currentFrameTime) frameTime5Seconds = currentFrameTime;
		if (frameTime10Seconds < currentFrameTime) frameTime10Seconds = currentFrameTime;
		if (frameTime30Seconds < currentFrameTime) frameTime30Seconds = currentFrameTime;

		currentFps.text = fps.ToString("N2") + "fps";
		this.currentFrameTime.text = currentFrameTime + "ms";
		maxFrameTime5Seconds.text = frameTime5Seconds.ToString("N2") + "ms";
		maxFrameTime10Seconds.text = frameTime10Seconds.ToString("N2") + "ms";
		maxFrameTime30Seconds.text = frameTime30Seconds.ToString("N2") + "ms";
	}

	float GetCurrentFrameTimeMS()
	{
		return Time.deltaTime * 1000;
	}
}
