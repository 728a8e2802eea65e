using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one menu panel at a time and keeps the panels shown before it on a stack for GoBack.
/// A panel is found by its GameObject's name.
/// </summary>
public class MenuLogic : MonoBehaviour
{
	public delegate void PanelCallback();

	public List<UIPanel> panels;
	public MessageBox msgBox;

	List<UIPanel> mPanelStack = new List<UIPanel>();

	UIPanel CurrentPanel
	{
		get { return mPanelStack.Count > 0 ? mPanelStack[mPanelStack.Count - 1] : null; }
	}

	public void ShowPanel(string name)
	{
		ShowPanel(name, false, null);
	}

	/// <summary>Shows the named panel, then runs callback (may be null). The game always passes false for the flag, which is unused.</summary>
	public void ShowPanel(string name, bool flag, PanelCallback callback)
	{
		ShowPanel(panels.Find(p => p.gameObject.name == name));
		if (callback != null)
			callback();
	}

	/// <summary>Hides the current panel, activates this one (its OnEnable runs) and focuses it.</summary>
	public void ShowPanel(UIPanel panel)
	{
		UIPanel current = CurrentPanel;
		if (current != panel)
		{
			if (current != null)
				current.gameObject.SetActive(false);
			mPanelStack.Add(panel);
			panel.gameObject.SetActive(true);
		}
		NGUIPanelLogic logic = panel.GetComponent<NGUIPanelLogic>();
		if (logic != null)
			logic.OnFocus();
	}

	/// <summary>Leaves the current panel (OnBack) and shows the one before it again.</summary>
	public void GoBack()
	{
		if (mPanelStack.Count < 2)
			return;
		UIPanel left = CurrentPanel;
		mPanelStack.RemoveAt(mPanelStack.Count - 1);
		left.gameObject.SetActive(false);
		NGUIPanelLogic logic = left.GetComponent<NGUIPanelLogic>();
		if (logic != null)
			logic.OnBack();

		UIPanel previous = CurrentPanel;
		previous.gameObject.SetActive(true);
		logic = previous.GetComponent<NGUIPanelLogic>();
		if (logic != null)
			logic.OnFocus();
	}

	/// <summary>Forgets the panels below the current one, which stays shown.</summary>
	public void ClearPanelStack()
	{
		if (mPanelStack.Count > 1)
			mPanelStack.RemoveRange(0, mPanelStack.Count - 1);
	}
}
