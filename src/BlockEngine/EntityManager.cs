/*
 * Ties animals to terrain chunks. Awake subscribes to the terrain's chunk load, save and release
 * events, and a MetaData record per chunk index holds that chunk's live entities and their text
 * form. Loading a chunk either rebuilds entities from stored text or, on first sight, may spawn a
 * random group; saving turns the chunk's entities into text; releasing destroys them. Update ticks
 * every entity and moves it between chunk lists when it crosses a border, while Load and Save
 * persist the whole map keyed by "x,z".
 */
#region using directives
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

using TypeUtilities;

#endregion

namespace BlockEngine
{
	/// <summary>
	/// mEntities is the runtime list; mEntityData is the text form kept between a save or load and
	/// the next time the chunk is loaded.
	/// </summary>
	public class MetaData
	{
		public int mTerrainPopulated = 0;
		public float mInhabitedTime = 0;
		
		public int mChunkX = -2134;
		public int mChunkZ = -2134;
		
		public List<BaseEntity> mEntities = new List<BaseEntity>();
		public string mEntityData = string.Empty;


		internal void Load( TemplatesDatabase.ValuesDictionary vd )
		{
			mTerrainPopulated = vd.GetValue<int>( "TerrainPopulated", 0 );
			mInhabitedTime = vd.GetValue<float>( "LastVisitTime", 0 );
			mEntityData = vd.GetValue<string>( "Entities", string.Empty );
		}
		
		/// <summary>
		/// Entities is written only when there is entity text, so a chunk with none leaves no key
		/// and Load falls back to an empty string.
		/// </summary>
		internal void Save( TemplatesDatabase.ValuesDictionary vd )
		{
			vd.SetValue<int>( "TerrainPopulated", mTerrainPopulated );
			vd.SetValue<float>( "LastVisitTime", mInhabitedTime );
			if ( mEntityData != string.Empty )
				vd.SetValue<string>( "Entities", mEntityData );
		}
	}
	
	
	public class EntityManager : MonoBehaviour
	{
		public GameObject sheepPrefab;
		public GameObject foxPrefab;
		public GameObject rabbitPrefab;
		public GameObject goatPrefab;
		
		public BlockTerrain terrain;

		List<BaseEntity> mEntities = new List<BaseEntity>();
		/// <summary>
		/// Keyed by the BlockTerrain.GetIndexByChunkCoord value that chunks carry as mChunkIndex;
		/// AddEntity and Reset use the indexer, so a chunk needs a record before entities are
		/// placed in it.
		/// </summary>
		Dictionary<long, MetaData> mMetaDataIndexMap = new Dictionary<long, MetaData>();
		
		public List<BaseEntity> Entities
		{
			get{ return mEntities; }
		}
		
		
		public Dictionary<Int64, MetaData> MetadataIndexMap
		{
			get { return mMetaDataIndexMap; }
		}

		protected float mMSec;
		public float MSec{ get{ return mMSec; } }
		
		public enum EnvironmentBehaviorMode
		{
			EM_Static = 0 // no animals
			, EM_Animals = 1 // animals only
		};

		public EnvironmentBehaviorMode EnvironmentMode = EnvironmentBehaviorMode.EM_Static;
		/// <summary>
		/// Next ID handed out by CreateEntity; only Reset sets it back to 0.
		/// </summary>
		int gEntityID = 0;

		void Awake()
		{
			terrain.ChunkSaved += ChunkSavedCallback;
			terrain.ChunkDataLoaded += ChunkLoadedCallback;
			terrain.ChunkReleased += ChunkReleasedCallback;
		}
		
		/// <summary>
		/// Rebuilds the map from scratch: each key is split as "x,z" and its record stored under
		/// that chunk's index; a key without a comma or with non-numeric parts throws.
		/// </summary>
		public void Load( TemplatesDatabase.ValuesDictionary chunkMetaDatas )
		{

			mMetaDataIndexMap.Clear();

			foreach ( KeyValuePair<string, object> chunkMetaDataPair in chunkMetaDatas.Items )
			{
				MetaData md = new MetaData();
				TemplatesDatabase.ValuesDictionary vd = chunkMetaDataPair.Value as TemplatesDatabase.ValuesDictionary;
				md.Load( vd );

				string[] coords = chunkMetaDataPair.Key.Split( ",".ToCharArray() );

				int x = int.Parse( coords[ 0 ] );
				int z = int.Parse( coords[ 1 ] );
				
				md.mChunkX = x;
				md.mChunkZ = z;
				
				long index = BlockTerrain.GetIndexByChunkCoord( x, z );
				mMetaDataIndexMap[ index ] = md;
				
			}
		}

		public void Save( TemplatesDatabase.ValuesDictionary chunkMetaDatas )
		{
			int count = mMetaDataIndexMap.Count;
			
			foreach ( MetaData md in mMetaDataIndexMap.Values )
			{
				TemplatesDatabase.ValuesDictionary mdvd = new TemplatesDatabase.ValuesDictionary();
				md.Save( mdvd );
				
				// Key format mirrors what Load splits; chunk (3, -2) becomes "3,-2".
				chunkMetaDatas.SetValue<TemplatesDatabase.ValuesDictionary>( md.mChunkX + "," + md.mChunkZ, mdvd );
			} 

		}

		List<int> activeIDs = new List<int>();

		void ChunkLoadedCallback( object sender, NWCommon.EventArgs< Chunk > e )
		{
			Chunk c = e.Value;

			MetaData md;

			// A known chunk restores its stored entities once; clearing mEntityData afterwards
			// stops a later reload from creating duplicates, and the next save rebuilds the text
			// from the live list.
			if ( this.MetadataIndexMap.TryGetValue( c.mChunkIndex, out md ) )
			{
				// generated before
				if ( md.mEntityData != string.Empty )
				{
					List<BaseEntity> newEnts = CreateEntitiesFromString( md.mEntityData );
					md.mEntityData = string.Empty;
				}
			}
			else
			{
				// First visit: the record is created before any spawning because AddEntity looks
				// it up.
				md = new MetaData();
				this.MetadataIndexMap[ c.mChunkIndex ] = md;
				md.mChunkX = c.mChunkX;
				md.mChunkZ = c.mChunkZ;
				
				double dret = c.ChunkRand.NextDouble();
				// A 32.5% chance per new chunk, and only in EM_Animals mode.
				if ( dret < 0.325 && this.EnvironmentMode == EnvironmentBehaviorMode.EM_Animals ) // create entities
				{
					//get random int for entity type ( but dont include Base entity in random create )
					int eType = ( c.ChunkRand.Next( Int16.MaxValue ) %  ( BaseEntity.EntityCount - 1 ) ) + 1;
					
					// One to three animals; Next(15) then places each at a local x and z from 0 to
					// 14, one block above the column height.
					int anzEntities = ( c.ChunkRand.Next( Int16.MaxValue ) % 3 ) + 1;
					for ( int i = 0; i < anzEntities; i++ )
					{
						
						int xPos = c.ChunkRand.Next( 15 );
						int zPos = c.ChunkRand.Next( 15 );
						int yPos = c.GetXZHeight( xPos, zPos ) + 1;
						
						// The column's temperature must lie strictly between the arctic and desert
						// thresholds, otherwise that animal is skipped, so a group can end up
						// smaller or empty.
						if ( c.mChunkTemperature[ zPos + xPos * Chunk.zdim ] > TerrainGenerators.ExtendedTerrain.arcticTreshhold
						    && c.mChunkTemperature[ zPos + xPos * Chunk.zdim ] < TerrainGenerators.ExtendedTerrain.desertTreshhold )
						{
							BaseEntity be = CreateEntity( ( BaseEntity.EntityType )eType );
							// Chunk coordinate times sChunkDim gives the chunk's world origin,
							// plus the local offset.
							be.transform.position = new Vector3( ( c.mChunkX * Chunk.sChunkDim ) + xPos, yPos, ( c.mChunkZ * Chunk.sChunkDim ) + zPos );
							AddEntity( be );
						}
					}
				}
			}
			
		}
		
		void ChunkSavedCallback( object sender, NWCommon.EventArgs<Chunk> e )
		{
			Chunk c = e.Value;
			MetaData md;
			
			if ( !this.MetadataIndexMap.TryGetValue( c.mChunkIndex, out md ) )
				return;

			// Stores the manager's accumulated time and rebuilds the text on every save; two
			// entities give "rec1;rec2;".
			md.mInhabitedTime = mMSec;
			md.mEntityData = string.Empty;
			
			foreach ( BaseEntity be in md.mEntities )
			{
				md.mEntityData += ( be.ToString() + ";" );
			}
		}
		
		void ChunkReleasedCallback( object sender, NWCommon.EventArgs<Chunk> e )
		{
			Chunk c = e.Value;
			// A chunk that never finished generating has no entities to remove.
			if ( c.CurrentChunkState == Chunk.ChunkState.UnInitialized ) // currupted in generation, no gameobjects created
				return;
			
			MetaData md;
			
			if ( !this.MetadataIndexMap.TryGetValue( c.mChunkIndex, out md ) )
			{
				Debug.LogError( "No ChunkMetaData found for released chunk : " + c.ToString2() );
				return;
			}
			
			// DestroyEntity removes from the global list, not md.mEntities, so this loop's list is
			// untouched until it is cleared below.
			foreach ( BaseEntity be in md.mEntities )
			{
				DestroyEntity( be );
			}
			
			md.mEntities.Clear();
			
		}

		/// <summary>
		/// Every chunk in terrain.mChunkHashMap must have a record here; afterwards the map is
		/// empty, so chunks get records again only when loaded.
		/// </summary>
		public void Reset()
		{
			foreach ( Chunk c in terrain.mChunkHashMap.Values )
			{
				this.MetadataIndexMap[ c.mChunkIndex ].mEntities.Clear();
			}

			foreach ( BaseEntity be in mEntities )
			{
				GameObject.DestroyImmediate( be.gameObject );
			}
			
			mEntities.Clear();
			gEntityID = 0;
			
			this.MetadataIndexMap.Clear();

			
		}

		/// <summary>
		/// spawnType is cast straight to EntityType, so Base or an unknown value throws from
		/// CreateEntity; a position outside every chunk destroys the new object and returns false.
		/// </summary>
		public bool SpawnEntity( Vector3 pos, int spawnType )
		{
			BaseEntity be = CreateEntity( ( BaseEntity.EntityType )spawnType );
			be.transform.position = pos;
			
			if ( !AddEntity( be ) )
			{
				GameObject.DestroyImmediate( be.gameObject );
				return false;
			}

			return true;
		}

		private bool DestroyEntity( BaseEntity be )
		{
			GameObject.DestroyImmediate( be.gameObject );
			return mEntities.Remove( be );
		}

		/// <summary>
		/// Registers the entity in the global list and in its chunk's list and records the chunk on
		/// it; fails with no side effects when no chunk covers the position.
		/// </summary>
		private bool AddEntity( BaseEntity be )
		{
			Chunk c = terrain.GetChunkByPos( be.transform.position );
			if ( c == null )
			{
				Debug.LogError( "Chunk for Entity Position could not be found : " + be.transform.position.ToString( "F3" ) );
				return false;
			}

			mEntities.Add( be );
			be.CurrentChunk = c;

			MetaData md = MetadataIndexMap[ c.mChunkIndex ];
			md.mEntities.Add( be );

			return true;
		}

		/// <summary>
		/// Instantiates the prefab for the type and wires terrain, manager and a fresh ID; the
		/// prefab must carry a BaseEntity component.
		/// </summary>
		private BaseEntity CreateEntity( BaseEntity.EntityType type )
		{
			BaseEntity be = null;
			
			switch ( type )
			{
				case BaseEntity.EntityType.Sheep:
					be = ( ( GameObject )GameObject.Instantiate( sheepPrefab ) ).GetComponent<BaseEntity>();
					break;
				case BaseEntity.EntityType.Goat:
					be = ( ( GameObject )GameObject.Instantiate( goatPrefab ) ).GetComponent<BaseEntity>();
					break;
				case BaseEntity.EntityType.Fox:
					be = ( ( GameObject )GameObject.Instantiate( foxPrefab ) ).GetComponent<BaseEntity>();
					break;
				case BaseEntity.EntityType.Rabbit:
					be = ( ( GameObject )GameObject.Instantiate( rabbitPrefab ) ).GetComponent<BaseEntity>();
					break;
				default:
					throw new NotImplementedException( "Unknown entity type ( " + type.ToString() + " )");
			}
			
			be.terrain = this.terrain;
			be.entityManager = this;
			be.EntityID = gEntityID;
			gEntityID++;
			
			return be;
		}

		public List< BaseEntity > CreateEntitiesFromString( string initString )
		{
			List< BaseEntity > newEntities = new List< BaseEntity >();

			// Empty pieces, such as the one after the trailing ';' that saving leaves, are
			// skipped; numbers are parsed with the invariant culture regardless of device locale.
			string[] entities = initString.Split( ";".ToCharArray() );
			IFormatProvider ifo = CultureInfo.InvariantCulture;
			foreach ( string entity in entities )
			{
				if ( entity == string.Empty )
				{
					continue;
				}
				
				string[] entityParams = entity.Split( ",".ToCharArray() );
				
				BaseEntity.EntityType eType = ( BaseEntity.EntityType )( int.Parse( entityParams[ 0 ], ifo ) );
				BaseEntity be = this.CreateEntity( eType );
				
				Vector3 epos = new Vector3( float.Parse( entityParams[ 1 ], ifo )
										, float.Parse( entityParams[ 2 ], ifo )
				                        , float.Parse( entityParams[ 3 ], ifo ) );
				
				Quaternion erot = new Quaternion( float.Parse( entityParams[ 4 ], ifo )
				                                , float.Parse( entityParams[ 5 ], ifo )
				                                , float.Parse( entityParams[ 6 ], ifo )
				                                , float.Parse( entityParams[ 7 ], ifo ) );
				
				be.transform.position = epos;
				be.transform.rotation = erot;
				
				// Entities whose position lies outside every loaded chunk are destroyed instead of
				// returned.
				if ( AddEntity( be ) )
					newEntities.Add( be );
				else
					GameObject.DestroyImmediate( be.gameObject );

			}
			
			return newEntities;

		}

		public bool mPaused = false;
		
		void Update()
		{
			// While paused every entity still advances by a fixed 0.001 step.
			float deltaMSec = Time.deltaTime;
			if ( mPaused )
				deltaMSec = 0.001f;
			
			mMSec += deltaMSec;
			
			foreach ( BaseEntity be in mEntities )
			{
			
				Chunk c = be.CurrentChunk;
				MetaData md = null;
				// Without a recorded chunk the entity's position picks the chunk for the border
				// check, and md stays null on this path.
				if ( c == null )
				{
					Debug.LogError( "Entity : " + be.name + " has no CurrentChunk" );
					c = terrain.GetChunkByPos( be.transform.position );
					if ( c == null )
						continue;
				}
				else
				{
					if ( !this.MetadataIndexMap.TryGetValue( c.mChunkIndex, out md ) )
					{
						Debug.LogError( "No MetaData Entry for : " + c.ToString2() );
						continue;
					}	
				}

				// Update Entity and later on switch the chunk if position is inside new chunk
				be.UpdateEntity( deltaMSec );

				// will be different if position changed	
				Chunk newChunk = terrain.GetChunkByPos( be.transform.position );
				// Outside every loaded chunk the entity keeps its old chunk and list entries until
				// a later tick.
				if ( newChunk == null )
					continue;
				
				else if ( c != newChunk ) // switch necessary
				{
					// A border crossing moves the entity from the old record's list to the new
					// one; if the new chunk has no record it ends up in neither list but is still
					// updated through mEntities.
					be.CurrentChunk = newChunk;

					if ( !md.mEntities.Remove( be ) )
					{
						Debug.LogError( "Entity " + be.name + "could not be found in Metadata  : " + c.ToString2() );
					}
					else
					{
						MetaData newMD;
						
						if ( !this.MetadataIndexMap.TryGetValue( newChunk.mChunkIndex, out newMD ) )
						{
							Debug.LogError( "No MetaData Entry for : " + newChunk.ToString2() );
						}
						else
						{
							newMD.mEntities.Add( be );
						}
						
					}
				}
			}
		}
	}
}
