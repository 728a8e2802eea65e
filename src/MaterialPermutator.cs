/*
 * Clones a source block object into variants that differ in block ID, light color, material, sound
 * and UV offsets. AddNewEntry seeds a config from the source's first MeshBlock.
 * GeneratePermutations instantiates the source once per config under this transform and recompiles
 * every MeshBlock in each clone. RemovePermutations destroys every child except the source, so
 * calling it before regenerating avoids piling up duplicate clones.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One variant's settings, copied onto every MeshBlock in its clone.
/// </summary>
[System.Serializable]
public class PermutationConfig {
	public string materialName = "Undefined";
	public int 	  baseBlockID;
	public Color  lightColor = Color.black;
	public int    lightRedux;
	public Material blockMaterial;
	public Vector2 baseUVOffset = Vector2.zero;
	public string walkSound;
	public bool   useLightProbes;
	public bool   unLit;
	public bool   useOffsets;
	/// <summary>
	/// When true, baseUVOffset is added to each face's existing offset; otherwise it replaces it.
	/// </summary>
	public bool   relativeOffsets;
}

public class MaterialPermutator : MonoBehaviour
{
	public Transform sourceMaterial;
	public List<PermutationConfig> permutationList;
	
	public void RemovePermutations()
	{
		if (sourceMaterial == null) {
			Debug.LogError("No source material defined. Aborting");
			return;
		}
		
		// Children are gathered first because destroying them while indexing by childCount would
		// shift indices and skip some.
		List<GameObject> childrenToRemove = new List<GameObject>();
		for (int i = 0; i < transform.childCount; ++i) {
			Transform child = transform.GetChild(i);
			if (child != sourceMaterial)
				childrenToRemove.Add(child.gameObject);
		}

		foreach (GameObject go in childrenToRemove) {
			DestroyImmediate(go);
		}
	}
	
	public void GeneratePermutations()
	{
		MeshBlock originalBlock = sourceMaterial.gameObject.GetComponentInChildren<MeshBlock>();
		for (int i = 0; i < permutationList.Count; ++i) {
			PermutationConfig pc = permutationList[i];
			// A config reusing the source's block ID gets no clone.
			if (pc.baseBlockID == originalBlock.mBlockID) {
				Debug.LogError("Material Permutation ( " + pc.materialName + ") has same block ID as source Material. Ignoring");
				continue;
			}
			
			GameObject clonedGameObject = (GameObject)Instantiate(sourceMaterial.gameObject);
			clonedGameObject.name = pc.materialName;
			clonedGameObject.transform.parent = this.transform;
			
			// Passing true includes inactive children, so disabled MeshBlocks are updated too.
			foreach (MeshBlock mb in clonedGameObject.GetComponentsInChildren<MeshBlock>(true)) {
				mb.mBlockID 		= pc.baseBlockID;
				mb.mLightColor 		= pc.lightColor;
				mb.blockMaterial 	= pc.blockMaterial;
				mb.unLit 			= pc.unLit;
				mb.walkSound		= pc.walkSound;
				// For example, a face offset of (2,3) with baseUVOffset (1,0) becomes (3,3) here,
				// but (1,0) in the else branch.
				if (pc.relativeOffsets) {
					mb.centerUVOffsets += pc.baseUVOffset;
					mb.leftUVOffsets += pc.baseUVOffset;
					mb.rightUVOffsets += pc.baseUVOffset;
					mb.topUVOffsets += pc.baseUVOffset;
					mb.frontUVOffsets += pc.baseUVOffset;
					mb.backUVOffsets += pc.baseUVOffset;
					mb.bottomUVOffsets += pc.baseUVOffset;
				} else {
					mb.centerUVOffsets = pc.baseUVOffset;
					mb.leftUVOffsets = pc.baseUVOffset;
					mb.rightUVOffsets = pc.baseUVOffset;
					mb.topUVOffsets = pc.baseUVOffset;
					mb.frontUVOffsets = pc.baseUVOffset;
					mb.backUVOffsets = pc.baseUVOffset;
					mb.bottomUVOffsets = pc.baseUVOffset;					
				}
				mb.useOffsets 		= pc.useOffsets;
				// Rebuilds the block's mesh data so the new IDs and offsets take effect.
				mb.Compile();
			}
		}
	}
	
	public void AddNewEntry()
	{
		if (sourceMaterial == null) {
			Debug.LogError("No source material defined. Aborting");
				return;
		}
		
		MeshBlock mb = sourceMaterial.gameObject.GetComponentInChildren<MeshBlock>();
		PermutationConfig newPermutationConfig = new PermutationConfig();
		// For example, a source named Stone with two entries already listed gives Stone3.
		newPermutationConfig.materialName = sourceMaterial.name + (permutationList.Count + 1);
		// The ID starts equal to the source's, so it must be changed before generating or the
		// entry is skipped.
		newPermutationConfig.baseBlockID = mb.mBlockID;
		newPermutationConfig.lightColor = mb.mLightColor;
		newPermutationConfig.blockMaterial = mb.blockMaterial;
		newPermutationConfig.unLit = mb.unLit;
		newPermutationConfig.baseUVOffset = mb.centerUVOffsets;
		newPermutationConfig.useOffsets = mb.useOffsets;
		permutationList.Add(newPermutationConfig);
	}
}
