using UnityEngine;

/// <summary>
/// Attempts to knock down an enemy when something hits it hard enough.
/// </summary>
public class EnemyKnockedDownImpacter : MonoBehaviour
{
		/// <summary>
		/// Compared against squared speed: above 6 units per second knocks down.
		/// </summary>
		private const float minVelocityForKnockdownSqr = 6 * 6;
	
		public Rigidbody thisRigidbody;
		public Enemy enemy;
	
		private float sqrmag;
	
		/// <summary>
		/// Speed is cached in LateUpdate because on collision the rigidbody velocity has already
		/// been changed by the impact.
		/// </summary>
		void LateUpdate()
		{
				if( thisRigidbody )
				{
						// Get it from the latest frame velocity
						sqrmag = thisRigidbody.velocity.sqrMagnitude;
				}
		}
	
		void OnCollisionEnter( Collision collisionInfo )
		{
				// Only if there was contact
				if( collisionInfo.contacts.Length > 0 )
				{
						if( thisRigidbody == null )
						{
								thisRigidbody = GetComponent<Rigidbody>();
								// Without a cached value the current, post-impact speed is used
								// for the first hit.
								sqrmag = thisRigidbody.velocity.sqrMagnitude;
						}
					
						// Check if it was enough of an impact to warrant a knockdown.
						if( sqrmag > minVelocityForKnockdownSqr )
						{
								if( collisionInfo.collider.attachedRigidbody )
								{
										// Get the Enemy script
										Enemy other = collisionInfo.collider.attachedRigidbody.GetComponent<Enemy>();
									
										// If we hit an enemy and aren't already knocked down, knock them down
										if( other && !other.isDead && !other.IsKnockedDown )
										{
												// The knockdown force is ten times the impacter's
												// velocity, applied at the first contact point.
												other.Knockdown( thisRigidbody.velocity * 10, collisionInfo.contacts[ 0 ].point );
										}
								}
						}
				}
		}
}
