using UnityEngine;

/// <summary>
/// The message box panel: a caption, a body and OK (runs okCallback) with Cancel (goes back),
/// or OK alone in OkOnlyMode.
/// </summary>
public class MessageBox : MonoBehaviour
{
	public delegate void Callback();

	public UILabel caption;
	public UILabel msgBody;
	public bool OkOnlyMode;
	public Callback okCallback;
	/// <summary>Hidden while OkOnlyMode is set.</summary>
	public GameObject cancelButton;

	void OnEnable()
	{
		if (cancelButton != null)
			cancelButton.SetActive(!OkOnlyMode);
	}

	public void OnOk()
	{
		if (okCallback != null)
			okCallback();
	}

	public void OnCancel()
	{
		Game.instance.menu.GoBack();
	}
}
