using System;
using System.Collections.Generic;
using UnityEngine;
using NWCommon.Container;

public class Materials : MonoBehaviour {
	private static Materials _instance;
	
	// Light Probe List Dictionary
	internal Dictionary<Transform, List<LightProbe>> mLPC;
	
	// Global block types array
	[HideInInspector]
	public BlockBase[] blockTypes;
	
	// block neighbour offsets
	internal int[] neighbourOffsets;
	
	// build in materials
	public Material[] blockMaterials;
	
	// Rendering block icons
	public Camera iconCam;
	public Light  iconLight;
	
	// preview block material
	public Material mainPreviewMaterial;
	
	// the block material lookup table
	public Dictionary<Material, int> materialsDB = new Dictionary<Material, int>();
	
	// selecteable block type ids
	internal List<int> selectableIDs = new List<int>();
	
	// generator block types
	internal List<int> generatorIDs = new List<int>();
	
	public  bool  autoCompile = true;
	
	public  bool	supportMultiMaterial = true;

	public  bool	renderIcons = true;
	public  int		iconSize = 128;
	public  float	texMaxEpsilon = 0.001f;
	public  Texture2D materialIconTexture;
	
	int		materialCount=0;
	
	public static Materials Instance {
		get {
			if(_instance == null){
				_instance = GameObject.FindObjectOfType<Materials>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Reuses the first already compiled instance's tables instead of compiling again, then
	/// destroys that instance, so only this one remains; its object and the block types under it
	/// stay, as the tables point at them.
	/// </summary>
	void Awake(){
		Materials[] instances = GameObject.FindObjectsOfType<Materials>();
		Materials main = null;
		for(int i=0;i<instances.Length;i++){
			if(instances[i].Compiled){
				main = instances[i];
				break;
			}
		}
		if(main != null){
			mLPC = main.mLPC;
			blockTypes = main.blockTypes;
			neighbourOffsets = main.neighbourOffsets;
			materialsDB = main.materialsDB;
		}else if(!Compiled && autoCompile){
			Compile();
		}
		if(main){
			DestroyImmediate(main);
		}
	}
	
	/// <summary>
	/// Clear() nulls blockTypes, which makes this false until Compile() runs again.
	/// </summary>
	public bool Compiled {
		get {
			return (blockTypes != null && blockTypes.Length > 0 && mLPC != null);
		}
	}
	
	public void Clear(){
		Debug.Log("Clear Materials");
		if(blockTypes!=null && blockTypes.Length>0){
			for(int i=0;i<blockTypes.Length;i++){
				BlockBase b = blockTypes[i];
				if(b == null){
					continue;
				}
				b.iconTexture=null;
				blockTypes[i]=null;
			}
		}
		materialsDB.Clear();
		selectableIDs.Clear();
		generatorIDs.Clear();
		blockTypes = null;
	}
	
	public void Compile(){
		Debug.Log("Compile Materials");
		materialCount = 0;
		materialsDB.Clear();
		neighbourOffsets = new int[]{
			-Chunk.xoffset,
			Chunk.xoffset,
			-Chunk.zoffset,
			Chunk.zoffset,
			
			-1,
			1,
		};
		// turn all lights off
		List<Touple<Light, bool>> allLights = new List<Touple<Light,bool>>();
		// Only active lights are found, and each one's own activeSelf is recorded so it can be put
		// back exactly as it was.
		Light[] activeLights = GameObject.FindObjectsOfType<Light>();
		foreach(Light l in activeLights){
			allLights.Add(new Touple<Light, bool>(l, l.gameObject.activeSelf));
			l.gameObject.SetActive(false);
		}
		// Switched on after the loop, which may have just turned it off, so icons are lit only by
		// this light.
		iconLight.gameObject.SetActive(true);
		mLPC = new Dictionary<Transform, List<LightProbe>>();
		GetLightProbesFromTransform(transform);
		blockTypes = new BlockBase[65636];
		blockMaterials = new Material[65636];
		GetMaterialFromTransform(transform);
		
		// Restored only after GetMaterialFromTransform, because icons are rendered during that
		// walk.
		foreach(Touple<Light, bool> l in allLights){
			l.mA.gameObject.SetActive(l.mB);
		}
		// Forced off even if it was active before, since the restore loop may have switched it
		// back on.
		iconLight.gameObject.SetActive(false);
		Array.Resize(ref blockMaterials, materialCount);
	
		int i = 0;
		while(true){
			
			if(blockTypes[i] == null){
				// default all undefined types to air
				blockTypes[i] = blockTypes[255];
			}else{
				
				if(blockTypes[i].selectableMaterial){
					selectableIDs.Add(i);
				}
				if(blockTypes[i].generatorMaterial){
					generatorIDs.Add(i);
				}
			}
			
			i++;
			// Stops one short of the end, so the last index is neither defaulted nor listed.
			if(i>=blockTypes.Length-1){
				break;
			}
		}
	}
	
	// cache light probes of light probe collections
	void GetLightProbesFromTransform(Transform t){
		// Only direct children of each collection are read; a second collection with the same
		// sourceMeshTransform replaces the first list.
		foreach(LightProbeCollection c in t.GetComponentsInChildren<LightProbeCollection>()){
			// ignore none active children
			if(!c.gameObject.activeSelf){
				continue;
			}
			List<LightProbe> probes = new List<LightProbe>();
			mLPC[c.sourceMeshTransform] = probes;
			for(int i=0;i<c.transform.childCount;i++){
				LightProbe l = c.transform.GetChild(i).GetComponent<LightProbe>();
				if(l){
					probes.Add(l);
				}
			}
		}
	}
	
	// this method collect all blockMaterials and store them in the blockMaterials array
	void GetMaterialFromTransform(Transform t){
		for(int i=0;i<t.childCount;i++){
			Transform trans = t.GetChild(i);
			if(!trans.gameObject.activeSelf){
				continue;
			}
			// Depth first, so children register before their parent; an inactive object hides its
			// whole subtree.
			GetMaterialFromTransform(trans);
			
			BlockBase bt = trans.gameObject.GetComponent<BlockBase>();
			if(bt != null){
				// register new array index for the given material
				if(!materialsDB.ContainsKey(bt.blockMaterial)){
					blockMaterials[materialCount] = bt.blockMaterial;
					// Indices follow first use: materials A, B, A give 0, 1, 0.
					materialsDB[bt.blockMaterial] = materialCount;
					materialCount++;
				}
				// precompile generic data
				bt.Compile();
				// assign the material index for quick lookup when building the chunk
				bt.materialIndex = materialsDB[bt.blockMaterial];
				if(!supportMultiMaterial){
					// set material index to 0 in case of none multimat rendering
					bt.materialIndex = 0;
				}
				// prepare the block type array
				blockTypes[bt.mValue] = bt;
				if(renderIcons && bt is MeshBlock){
					((MeshBlock)bt).CreateIconTexture();
				}
			}
		}
	}
}
