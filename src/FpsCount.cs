using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple FPS script.
/// 
/// Attach this to an object with a Text component to make a frames/second indicator.
/// 
/// It calculates frames/second over each updateInterval,
/// so the display does not keep changing wildly.
/// </summary>
public class FpsCount : MonoBehaviour
{
		int frames;
		float lastUpdate;
		public float fps;
		/// <summary>
		/// Show the rate measured over the last interval once it holds enough frames.
		/// </summary>
		public string fpsText;
		const int requiredFrames = 10;
		const float updateInterval = 0.250f;
		Text fpsUI;
		bool firstTime = true;
	
	void Update ()
	{
		if (fpsUI == null)
			fpsUI = GetComponent<Text> ();

		// The first frame only starts the clock, so the time spent loading before it does not
		// count.
		if (firstTime) {
			firstTime = false;
			lastUpdate = Time.realtimeSinceStartup;
			frames = 0;
			return;
		}
			
		++frames;
		float timeNow = Time.realtimeSinceStartup;
		// Both limits must pass. For example, 15 frames in 0.3 seconds gives 50 fps; 8 frames in 1
		// second waits for more frames.
		if ((timeNow - lastUpdate > updateInterval) && (frames > requiredFrames)) {
			fps = (float)frames / (timeNow - lastUpdate);
			lastUpdate = timeNow;
			frames = 0;
		}

		// The text is refreshed every 30 frames, not at every measurement.
		if (Time.frameCount % 30 == 0) {
			fpsText = fps.ToString ("0.0");
			fpsUI.text = fpsText + "fps"; 
		}
	}
}
