/*
 * Turns click events from the input handler into terrain edits. A ray from the main camera through
 * the click point must hit the terrain within 10 units. The right bumper digs the hit block. The
 * left bumper applies a tool, fires a trigger, places the selected material in the neighbouring
 * cell or, with U held, spawns an entity. A changed chunk is then rebuilt around the edited
 * position.
 */
using System;
using System.Collections.Generic;
using InControl;
using NWCommon.Container;
using UnityEngine;

public class PlayerLogic : MonoBehaviour
{
	#region fields

	public InputActionHandler inputHandler;
	public BlockTerrain terrain;
	public int selectedMaterial = 0;

	#endregion

	#region unity functions

	void Start()
	{
		if (terrain == null)
		{
			Debug.LogError("Terrain not assigned. Disabling component : " + name);
			enabled = false;
			return;
		}

		if (inputHandler == null)
		{
			Debug.LogError("InputHandler not assigned. Disabling component : " + name);
			enabled = false;
			return;
		}

		// The handler is subscribed only after both references check out, and OnDestroy removes
		// it.
		inputHandler.Clicked += new EventHandler<ClickedEventArgs>(inputHandler_Clicked);
	}

	void OnDestroy()
	{
		if (inputHandler != null)
			inputHandler.Clicked -= inputHandler_Clicked;
	}

    void inputHandler_Clicked(object sender, ClickedEventArgs e)
    {
        // The handler stays subscribed while the component is disabled, as Game.PauseGame does, so
        // this check blocks edits during a pause.
        if (!enabled)
            return;

		RaycastHit hit = new RaycastHit();
		Ray ray = Camera.main.ViewportPointToRay(e.Pos);
		Vector3 posBeforeSet = Vector3.zero;

		bool isTraveling = Input.GetKey (KeyCode.U);

		if (terrain.Raycast(ray, out hit, 10.0f, false, true))
		{
			// A small negative step along the normal pushes the hit point into the block that was
			// hit. For a hit at (3.0, 5.0, 2.4) on a top face with normal (0, 1, 0), y becomes
			// 4.95 and floors to 4, giving block (3, 4, 2).
			float epsilon = -0.05f;
			Vector3 normEpsilon = hit.normal * epsilon;
			// GetBlock takes positions relative to the terrain transform, while posBeforeSet stays
			// in world space.
			int targetBlockID = terrain.GetBlock(new Vector3(Mathf.FloorToInt(hit.point.x + normEpsilon.x),
																	Mathf.FloorToInt(hit.point.y + normEpsilon.y),
																	Mathf.FloorToInt(hit.point.z + normEpsilon.z))
													- terrain.transform.position);

			BlockBase targetBlock = terrain.materials.blockTypes[targetBlockID];
			BlockBase sourceBlock = terrain.materials.blockTypes[selectedMaterial];

			posBeforeSet = new Vector3(Mathf.FloorToInt(hit.point.x + normEpsilon.x),
														Mathf.FloorToInt(hit.point.y + normEpsilon.y),
														Mathf.FloorToInt(hit.point.z + normEpsilon.z));

            Chunk modChunk = null;

            if (e.Button == InputControlType.RightBumper)
            {
                // Blocks at height 1 and below cannot be removed, and the glass sound plays
                // instead.
                if (posBeforeSet.y > 1)
                {
                    modChunk = targetBlock.SetOrRemove(terrain, posBeforeSet, ray, hit, false);
                    AudioObject removeSound = AudioController.Play("dig");                    

                    float spreadFactor = 3;
                    float lifeTime = 3;
                    float sizeFactor = 0.1f;

                    Game.instance.CreateBrokenParts(targetBlock.mValue, posBeforeSet, spreadFactor, lifeTime, sizeFactor);
                }
                else
                {
                    AudioObject removeSound = AudioController.Play("glass2");
                }
            }

            if (e.Button == InputControlType.LeftBumper)
            {
                // A positive step lands in the neighbouring cell. The same top-face hit gives y
                // 5.1, which is cell (3, 5, 2).
                epsilon = 0.1f;
                normEpsilon = hit.normal * epsilon;
				Vector3 posAfterSet = new Vector3(Mathf.FloorToInt(hit.point.x + normEpsilon.x),
															Mathf.FloorToInt(hit.point.y + normEpsilon.y),
															Mathf.FloorToInt(hit.point.z + normEpsilon.z));

				int targetWhereSetBlockID = terrain.GetBlock(posAfterSet - terrain.transform.position);
				BlockBase targetWhereBlock = terrain.materials.blockTypes[targetWhereSetBlockID];

                if (isTraveling)
                {
                    Game.instance.activeEntityManager.SpawnEntity(posBeforeSet, 1);
                }
                else
                {
					// border in the sky
                    if (posBeforeSet.y < (Chunk.sChunkHeight - 1))
                    {                        
                        // Tools act on the hit block itself. For plain materials a trigger block
                        // takes priority, and otherwise the material goes into the neighbouring
                        // cell only when that cell does not collide.
                        if (sourceBlock.IsTool)
                        {
							modChunk = sourceBlock.SetOrRemove (terrain, posBeforeSet, ray, hit, true);
                        }
                        else
                        {
							if (targetBlock.IsTrigger)
							{
								modChunk = targetBlock.Trigger(terrain, posBeforeSet);
							}
							else
							if (!targetWhereBlock.IsCollider)
							{
								modChunk = sourceBlock.SetOrRemove(terrain, posAfterSet, ray, hit, true);
								// The placed cell becomes the position used for the chunk rebuild
								// below.
								posBeforeSet = posAfterSet;
							}

							if (modChunk != null)
							{
								AudioObject placeSound = AudioController.Play("stone1");
							}
                        }
                    }
                    else
                    {
                        AudioObject placeSound = AudioController.Play("glass2");
                    }
                }
            }

			if (modChunk != null)
			{				
				// Only the one changed chunk is rebuilt, with the edit position converted to that
				// chunk's coordinates.
				terrain.RebuildChunks(new List<Touple<Chunk, Vector3>>()
                    { new Touple<Chunk, Vector3>(modChunk, Chunk.GetPosInChunkCoords(posBeforeSet))});                
			}
        }
    }

	void Update()
	{
	}

	#endregion
}
