/*
 * Unity entry component that keeps its object across scene loads, sets up the application on start
 * and shuts it down on destroy. It forwards the Update, LateUpdate and FixedUpdate ticks with
 * their delta times.
 */
using UnityEngine;
using CS;

public class Main : MonoBehaviour 
{
	void Start () 
	{
		DontDestroyOnLoad(gameObject);

		CS.Application.Instance.Setup();

		if (CS.GUIEntityBattleSetting.LimitFramerate)
			UnityEngine.Application.targetFrameRate = 30;
		else
			UnityEngine.Application.targetFrameRate = 60;
	}

	void OnDestroy()
	{
		CS.Application.Instance.Shutdown();
	}

	void Update () 
	{
		CS.Application.Instance.Update(Time.deltaTime);

		// Checked every frame, so a change to the battle frame-limit setting applies at once: 30
		// when limited, else 60.
		if (CS.GUIEntityBattleSetting.LimitFramerate)
			UnityEngine.Application.targetFrameRate = 30;
		else
			UnityEngine.Application.targetFrameRate = 60;
	}

	void LateUpdate()
	{
		CS.Application.Instance.LateUpdate(Time.deltaTime);
	}

	void FixedUpdate()
	{
		CS.Application.Instance.FixedUpdate(Time.fixedDeltaTime);
	}
}
