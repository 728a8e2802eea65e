// Stand-in for the TextGizmo debug helper: labels a world position in the editor's gizmo view, which has no display here.
using UnityEngine;

public static class TextGizmo
{
	public static void Draw(Vector3 position, string text)
	{
		// Gizmos are only rendered; nothing is kept.
	}
}
