/*
 * Sheep behavior with its own entity type, speed 1 and animation speed 1.5.
 */
using UnityEngine;

namespace BlockEngine
{
	public class Goat : Sheep
	{

		public Goat()
		{
		}
		
		void Start()
		{
			mEntityType = EntityType.Goat;
			
			mSpeed = 1f;
			mAnimationSpeed = 1.5f;
			this.transform.forward = Vector3.back;
		}        
	}
}
