/*
 * Base component whose focus and back hooks do nothing unless a subclass overrides them.
 */
using UnityEngine;

public class NGUIPanelLogic : MonoBehaviour {
	public virtual void OnFocus(){}

	public virtual void OnBack(){}
}
