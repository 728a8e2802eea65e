using UnityEngine;

/// <summary>
/// The build configuration; the in-game editor and the debug keys work only in WinDebug.
/// </summary>
public class ApplicationSettings : MonoBehaviour
{
	public enum ConfigState
	{
		WinDebug,
		Release
	}

	public static ApplicationSettings instance { get; private set; }

	public ConfigState currentConfig = ConfigState.Release;

	void Awake()
	{
		instance = this;
	}
}
