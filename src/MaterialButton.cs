using UnityEngine;

/// <summary>
/// A button standing for one block type. Under a MaterialSelection a click picks it there.
/// </summary>
public class MaterialButton : MonoBehaviour
{
	public int blockID;
	public MaterialSelection selection;

	public void SetMaterial(int id)
	{
		blockID = id;
	}

	public void OnClick()
	{
		if (selection != null)
			selection.Pick(this);
	}
}
