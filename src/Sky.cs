using UnityEngine;

/// <summary>
/// A plain day cycle. One unit of time is one in-game minute, and time runs one unit per second;
/// time 0 is noon (cStartHour). The light follows the hour: brightest at noon, darkest at midnight.
/// </summary>
public class Sky : MonoBehaviour
{
	const float cStartHour = 12f;

	public float time;
	public Color ambientColor;
	public float terrainIntensity;
	public Color lightColor;

	static readonly Color sNightAmbient = new Color(0.25f, 0.3f, 0.5f, 1f);
	static readonly Color sNightLight = new Color(0.3f, 0.3f, 0.45f, 1f);
	static readonly Color sDayLight = new Color(1f, 0.97f, 0.9f, 1f);

	float mHorizonTime;

	/// <summary>Hour of the day, 0 to 24.</summary>
	public float HorizonTime
	{
		get { return mHorizonTime; }
	}

	void Awake()
	{
		InternalUpdate();
	}

	void Update()
	{
		time += Time.deltaTime;
		InternalUpdate();
	}

	/// <summary>Recomputes the hour and the light colours from time.</summary>
	public void InternalUpdate()
	{
		mHorizonTime = Mathf.Repeat(cStartHour + time / 60f, 24f);
		// 0 at midnight, 1 at noon.
		float day = 0.5f - 0.5f * Mathf.Cos(mHorizonTime / 24f * 2f * Mathf.PI);
		ambientColor = Color.Lerp(sNightAmbient, Color.white, day);
		terrainIntensity = Mathf.Lerp(0.2f, 1f, day);
		lightColor = Color.Lerp(sNightLight, sDayLight, day);
	}
}
