/*
 * Applies collision-ignore pairs either at once or deferred through two static lists that Update
 * rotates each frame. A delayed request goes into the next list, moves into the current list on
 * the following Update, and is applied on the Update after that, provided both colliders still
 * exist and are enabled and active.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhysicsManager : MonoBehaviour {

	public struct CollisionIgnoreInfo {
		public Collider collider1;
		public Collider collider2;
		public bool ignore;

		public CollisionIgnoreInfo(Collider collider1, Collider collider2, bool ignore) {
			this.collider1 	= collider1;
			this.collider2 	= collider2;
			this.ignore 	= ignore;
		}
	}

	private static List<CollisionIgnoreInfo> collisionInfos 		= new List<CollisionIgnoreInfo>(16);
	private static List<CollisionIgnoreInfo> collisionInfosNext 	= new List<CollisionIgnoreInfo>(16);

	public static void IgnoreCollision(Collider c1, Collider c2, bool ignore = true) {
		Physics.IgnoreCollision (c1, c2, ignore);
	}

	public static void IgnoreCollisionDelayed(Collider c1, Collider c2, bool ignore = true) {
		CollisionIgnoreInfo info = new CollisionIgnoreInfo (c1, c2, ignore);
		collisionInfosNext.Add (info);
	}

	void Update() {
		int count = collisionInfos.Count;
		for (int i = 0; i < count; i++) {
			Collider c1 = collisionInfos [i].collider1;
			Collider c2 = collisionInfos [i].collider2;

			// Pairs that fail this check are dropped rather than retried.
			if (c1 != null && c1.enabled && c1.gameObject.activeInHierarchy && c2 != null && c2.enabled && c2.gameObject.activeInHierarchy) {
				Physics.IgnoreCollision(c1, c2, collisionInfos [i].ignore);
			}
		}

		collisionInfos.Clear ();
		collisionInfos.AddRange (collisionInfosNext);
		collisionInfosNext.Clear ();
	}
}
