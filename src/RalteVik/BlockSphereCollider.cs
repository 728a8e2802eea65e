/*
 * Resolves a sphere against block terrain and reports where it touched. Set stores the sphere,
 * picks integer block cells around it, and runs the triangle tests on each collider block's side
 * meshes. Those tests record contact points in sortedIntersections, keyed by squared distance. Set
 * then walks the first pushBackSteps entries, adding a push along each contact normal and setting
 * Below, Above or Sides flags. RepulseVec and the lists keep the last call's results until the
 * next Set, and OnDrawGizmos draws them.
 */
using UnityEngine;

using System.Collections.Generic;
using NWCommon.Container;
using NWCommon;

namespace RalteVik {
	public class BlockSphereCollider {

		BlockTerrain terrain;

		public Vector3 origin; 
		public float radius; 

		/// <summary>
		/// Keys are squared distances from the sphere centre to the contact. Values pair the
		/// world-space contact point with a normal; contacts from vertices carry Vector3.up as
		/// their normal.
		/// </summary>
		private BinaryArray< float, Touple< Vector3, Vector3 > > sortedIntersections = new BinaryArray<float, Touple<Vector3,Vector3>>();

		public BinaryArray<float, Touple<Vector3, Vector3>> SortedIntersections{
			get{ 
				return this.sortedIntersections; 
			}
		}

		/// <summary>
		/// Caps how many entries Set resolves and OnDrawGizmos draws.
		/// </summary>
		public int pushBackSteps = 5;

		Vector3 repulseVec = Vector3.zero;
		public Vector3 RepulseVec{
			get{
				return this.repulseVec;
			}
		}

		/// <summary>
		/// Receives every triangle of every side of each collider block tested, touching or not;
		/// only OnDrawGizmos reads it.
		/// </summary>
		List<Triangle> collisionTriangles = new List<Triangle>();

		/// <summary>
		/// Holds every candidate cell, including cells whose block is not a collider.
		/// </summary>
		List<Vector3> testPoints = new List<Vector3>();


		public BlockSphereCollider( BlockTerrain ter ){ 
			this.terrain = ter; 
		}

		public void OnDrawGizmos(){ 

			Gizmos.DrawWireSphere( this.origin,  this.radius );

			Gizmos.color = new Color( 0.3f, 0.8f, 0.8f, 0.5f );
			Gizmos.DrawSphere( this.origin + this.repulseVec, this.radius  );

			Gizmos.color = Color.white;
			Gizmos.DrawLine( this.origin, this.origin + repulseVec  );

			Gizmos.color = Color.red;
			foreach( Triangle tri in this.collisionTriangles ){ 
				Gizmos.DrawLine( tri.mA, tri.mB ); 
				Gizmos.DrawLine( tri.mB, tri.mC ); 
				Gizmos.DrawLine( tri.mC, tri.mA ); 
			}

			Gizmos.color = Color.yellow;

			// Mirrors the cap in Set, so the drawn contacts are the first entries Set may resolve.
			int limit = this.pushBackSteps; 

			foreach( Touple<Vector3, Vector3> data in this.sortedIntersections.ValueList ){ 
				if( limit == 0 ){ break; }
				else limit--; 

				Gizmos.DrawWireSphere( data.mA, 0.01f ); 
				Gizmos.DrawLine( data.mA, data.mA + data.mB ); 
			}

			Gizmos.color = new Color( 1.0f, 0f, 0f, 0.1f );
			foreach( Vector3 pt in this.testPoints ){ 
				// Cells are stored by their minimum corner, so the unit cube is shifted by half a
				// cell to centre it.
				Gizmos.DrawCube( pt + Vector3.one * 0.5f, Vector3.one  ); 
			}

		}

		/// <summary>
		/// origin and radius must be assigned before the helpers run, because
		/// CalculateTerrainBlockPositionsToTestForCollision and SphereIntersect read the fields
		/// rather than parameters.
		/// </summary>
		public CollisionFlags Set( Vector3 pos, float r ){ 

			CollisionFlags flags = CollisionFlags.None; 

			this.collisionTriangles.Clear(); 
			this.sortedIntersections.Clear(); 

			this.testPoints.Clear();

			this.repulseVec = Vector3.zero;

			this.origin = pos; 
			this.radius = r; 

			// The argument is the minimum corner of the sphere's bounding box.
			List<Vector3> cubeCornerPositions = CalculateTerrainBlockPositionsToTestForCollision( this.origin - Vector3.one * this.radius ); 

			int counter = 0; 
			Vector3 oneHalf = Vector3.one * 0.5f;
			for( int i=0; i < cubeCornerPositions.Count; i++){ 

				Vector3 testPos = cubeCornerPositions[ i ];

				// Samples the cell centre rather than its corner.
				int blockType = terrain.GetBlock( testPos + oneHalf  ); 

				BlockBase b = this.terrain.materials.blockTypes[ blockType ]; 

				this.testPoints.Add( testPos );

				if( !b.IsCollider ) 
					continue; 

				bool intersect = SphereIntersect( b, testPos );

				counter += intersect ? 1 : 0; 

			}

			if( counter > 0 ){
				Vector3 pushBackVec = Vector3.zero; 

				// Taking the minimum keeps the index inside the list when there are fewer contacts
				// than the cap.
				int steps = Mathf.Min( this.pushBackSteps, this.sortedIntersections.ValueList.Count ); 

				for( int i = 0; i < steps; i++ ){ 

					Touple<Vector3, Vector3> entry = this.sortedIntersections.ValueList[ i ];

					Vector3 p     = entry.mA;
					Vector3 pNorm = entry.mB;

					// Each contact is measured from the sphere as already shifted by earlier
					// pushes, so contacts those pushes cleared fail the radius test below.
					Vector3 sPos  = this.origin + pushBackVec; 

					Vector3 dist  = p - sPos; 

					if( dist.sqrMagnitude > radius * radius ){ 
						continue; 
					}

					float dot = Vector3.Dot( dist.normalized, pNorm.normalized ); 

					// Skips contacts whose direction is nearly perpendicular to their normal,
					// where the absolute cosine is below 0.2, which is beyond about 78 degrees.
					if( Mathf.Abs( dot ) < 0.2f )
						continue;

					// Classifies by vertical offset: with radius 1, dist.y = -0.5 sets Below, 0.5
					// sets Above and 0.1 sets Sides.
					if( dist.y < radius * -0.25f ){ 
						flags |= CollisionFlags.Below; 
					} else if( dist.y > radius * 0.25f ){ 
						flags |= CollisionFlags.Above; 
					} else { 
						flags |= CollisionFlags.Sides; 
					}

					// Pushes along the normal by the penetration depth: with radius 1 and a
					// contact 0.7 away, the push is 0.3 times the normal. This local shadows the
					// field, which is set after the loop.
					Vector3 repulseVec = pNorm * ( radius - dist.magnitude ) ;
					
					pushBackVec += repulseVec; 
					
				}

				this.repulseVec = pushBackVec;
			}

			return flags; 

		}

		/// <summary>
		/// Floors the corners of a 2r by 2r by 4r box, which is the bounding box extended one
		/// diameter upward, into cells, dropping duplicates with Contains. With r = 0.5 and basePos
		/// (0.2, 0, 0.2), the cells are x in {0,1}, y in {0,1,2} and z in {0,1}, giving 12.
		/// </summary>
		List< Vector3 > CalculateTerrainBlockPositionsToTestForCollision( Vector3 basePos ){ 

			float r2 = radius * 2.0f; 

			Vector3[] cubeTestPositions = new Vector3[]{ 
				basePos, 
				basePos + new Vector3( r2, 0, 0 ), 
				basePos + new Vector3( 0, r2, 0 ), 
				basePos + new Vector3( r2, r2, 0 ),
				basePos + new Vector3( 0, 0, r2 ), 
				basePos + new Vector3( r2, 0, r2 ),
				basePos + new Vector3( 0, r2, r2 ),
				basePos + new Vector3( r2, r2, r2 ),
				basePos + new Vector3( r2, r2, 0 ), 
				basePos + new Vector3( 0, r2*2.0f, 0 ), 
				basePos + new Vector3( r2, r2*2.0f, 0 ), 
				basePos + new Vector3( 0, r2, r2 ), 
				basePos + new Vector3( r2, r2, r2 ), 
				basePos + new Vector3( 0, r2*2.0f, r2 ), 
				basePos + new Vector3( r2, r2*2.0f, r2 ), 
			}; 

			List< Vector3 > vectors = new List<Vector3> (); 

			for (int i = 0; i < cubeTestPositions.Length; i++) {
				Vector3 basePosTmp = cubeTestPositions[i]; 
				Vector3 floorVec = new Vector3( (float)Mathf.FloorToInt( basePosTmp.x ) , (float)Mathf.FloorToInt( basePosTmp.y ), (float) Mathf.FloorToInt( basePosTmp.z )  ); 

				if( !vectors.Contains( floorVec ) )
					vectors.Add( floorVec ); 
			}

			return vectors;				

		}

		/// <summary>
		/// All seven side entries are tested even after a hit, because each call also records
		/// triangles and contacts.
		/// </summary>
		public bool SphereIntersect( BlockBase block, Vector3 offset ){ 

			int intersectingSides = 0; 
			for (int i = 0; i < 7; i++) {
				bool res = SphereIntersect( block.mTriangleData[i], offset ) ;
				if( res ){ 
					intersectingSides++; 
				}
			}
			
			return intersectingSides > 0; 
		}

		/// <summary>
		/// Works in block-local space: the sphere centre is shifted by -offset, and recorded points
		/// are shifted back by +offset.
		/// </summary>
		public bool SphereIntersect( Triple< Vector3[], Vector2[], int[] > geomSideData, Vector3 offset ){ 

			Vector3[] verticesData = geomSideData.mA; 
			int[] triangleIndexData = geomSideData.mC; 

			int triangleCount = triangleIndexData.Length / 3;

			for (int i = 0; i < triangleCount; i++) {
				
				Vector3 tA = verticesData[ triangleIndexData[ i * 3 ] ] + offset; 
				Vector3 tB = verticesData[ triangleIndexData[ i * 3 + 1 ] ] + offset; 
				Vector3 tC = verticesData[ triangleIndexData[ i * 3 + 2 ] ] + offset; 
				
				collisionTriangles.Add( new Triangle( tA, tB, tC ) ); 
				
			}

			float originalSqrRadius = this.radius * this.radius; 

			Vector3 sphereOrigin = this.origin  - offset; 

			int intersectingParts = 0; 

			// Any vertex strictly inside the sphere becomes a contact.
			for (int i = 0; i < verticesData.Length; i++) {
				if( TestInSphere( verticesData[ i ], sphereOrigin, this.radius ) ){ 
					float sqrMag = (verticesData[ i ] - sphereOrigin ).sqrMagnitude; 
					intersectingParts++; 
					
					sortedIntersections.Add( sqrMag, new Touple<Vector3, Vector3>( verticesData[ i ] + offset, Vector3.up )  ); 
				}
			}

			for (int i = 0; i < triangleCount; i++) {

				Vector3 v0 = verticesData[ triangleIndexData[ i * 3 ] ]; 
				Vector3 v1 = verticesData[ triangleIndexData[ i * 3 + 1 ] ]; 
				Vector3 v2 = verticesData[ triangleIndexData[ i * 3 + 2 ] ]; 

				Vector3 triangleNormal = Vector3.Normalize( Vector3.Cross( v1 - v0, v2 - v0 ) ); 

				// The plane distance is the least distance to any point of the triangle, so if the
				// projected centre lies outside the sphere, the triangle cannot touch it.
				Vector3 cp = ClosestPointOnPlane( v0, triangleNormal, sphereOrigin ); 
				
				if( !TestInSphere( cp, sphereOrigin, this.radius ) ){ 
					continue; 
				}

				float sqrMag; 

				// A projection inside the triangle gives one face contact. Otherwise each of the
				// three edges may add its own contact with the same triangle normal.
				if( PointLiesInTriangle( cp, v0, v1, v2 ) ){ 

					sqrMag = (cp - sphereOrigin ).sqrMagnitude; 
					
					intersectingParts++; 

					
					sortedIntersections.Add( sqrMag, new Touple<Vector3, Vector3>( cp + offset, triangleNormal )  ); 

				} else { 

					Vector3 closestPoint; 

					if( SphereIntersectLine( v0, v1, sphereOrigin, this.radius, out closestPoint ) ){ 
						sqrMag = (closestPoint - sphereOrigin ).sqrMagnitude;
						
						intersectingParts++; 
						
						sortedIntersections.Add( sqrMag, new Touple<Vector3, Vector3>( closestPoint + offset, triangleNormal )  ); 
					}

					if( SphereIntersectLine( v1, v2, sphereOrigin, this.radius, out closestPoint ) ){ 
						sqrMag = (closestPoint - sphereOrigin ).sqrMagnitude;
						
						intersectingParts++; 
						
						sortedIntersections.Add( sqrMag, new Touple<Vector3, Vector3>( closestPoint + offset, triangleNormal )  ); 
					}

					if( SphereIntersectLine( v0, v2, sphereOrigin, this.radius, out closestPoint ) ){ 
						sqrMag = (closestPoint - sphereOrigin ).sqrMagnitude;
						
						intersectingParts++; 
						
						sortedIntersections.Add( sqrMag, new Touple<Vector3, Vector3>( closestPoint + offset, triangleNormal )  ); 
					}

				}
				
			}

			return intersectingParts > 0; 

		}

		/// <summary>
		/// Returns the closest point on segment l0–l1 through cp, even when there is no
		/// intersection.
		/// </summary>
		public static bool SphereIntersectLine( Vector3 l0, Vector3 l1, Vector3 sOrigin, float sRadius, out Vector3 cp ){ 

			cp = ClosestPointOnLine( l0, l1, sOrigin );

			bool intersect = TestInSphere( cp, sOrigin, sRadius ); 

			return intersect;
		}

		public static bool SphereIntersectLine( Vector3 l0, Vector3 l1, Vector3 sOrigin, float sRadius ){ 
			
			Vector3 cp = ClosestPointOnLine( l0, l1, sOrigin );
			
			bool intersect = TestInSphere( cp, sOrigin, sRadius ); 
			
			return intersect;
		}
		
		public static bool TestInSphere( Vector3 p, Vector3 origin, float radius ){ 
			
			float sqrDist = ( p - origin ).sqrMagnitude;
			
			// The comparison is strict, so a point exactly on the surface does not count as
			// inside.
			if( sqrDist < radius * radius ){ 
				return true; 
			}
			
			return false; 
		}
		
		/// <summary>
		/// Projects onto the segment and clamps to its ends: A=(0,0,0), B=(2,0,0), P=(3,1,0) gives
		/// t=3, which is at least d=2, so B is returned.
		/// </summary>
		public static Vector3 ClosestPointOnLine( Vector3 vA, Vector3 vB, Vector3 vPoint ){
		
			var vVector1 = vPoint - vA;
			var vVector2 = (vB - vA).normalized;
			var d = Vector3.Distance(vA, vB);
			var t = Vector3.Dot(vVector2, vVector1);
			if (t <= 0)
				return vA;
			if (t >= d)
				return vB;
			var vVector3 = vVector2 * t;
			var vClosestPoint = vA + vVector3;
			return vClosestPoint;
		}
		
		public static Vector3 ClosestPointOnPlane( Vector3 planePoint, Vector3 planeNormal, Vector3 point ){
		
			// Gives the signed distance only if planeNormal is unit length; negating it moves the
			// point back onto the plane.
			float distance = Vector3.Dot( planeNormal, ( point - planePoint ) );
			
			distance *= -1.0f;
			
			Vector3 translationVector = planeNormal * distance;
			
			return point + translationVector;
		}
		
	
		/// <summary>
		/// The two cross products point the same way when p1 and p2 lie on the same side of line
		/// ab; the &gt;= lets a point on the line pass.
		/// </summary>
		public static bool SameSide( Vector3 p1, Vector3 p2, Vector3 a, Vector3 b ){
		
			Vector3 cp1 = Vector3.Cross( b - a, p1 - a ); 
			Vector3 cp2 = Vector3.Cross( b - a, p2 - a ); 
			
			return Vector3.Dot( cp1, cp2 ) >= 0.0f; 
		}
		
		public static bool PointLiesInTriangle( Vector3 pt, Vector3 a, Vector3 b, Vector3 c ){
		
			// A point is inside when it lies on the same side of each edge as the opposite vertex,
			// so points on an edge count as inside.
			return SameSide( pt, a, b, c ) && SameSide( pt,b,a,c ) && SameSide( pt,c,a,b );
		}
		
	}
	
}
