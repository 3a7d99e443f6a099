/*
 * Screen-input helpers built on Camera.main. They project a screen point onto a horizontal ground
 * plane, return the first physics collider under the point, and test whether the point hits one
 * given collider. When there is no main camera, each returns a neutral value: a zero vector, null
 * or false.
 */
using Evrivik.RCTM.Data;
using UnityEngine;

namespace Evrivik.RCTM.Utils
{
	public class CameraUtils
	{
		public static Vector3 ScreenToGround( Vector2 screenInputPosition, float distance = 0 )
		{
			// An upward normal with offset -distance places the plane at y = distance; for
			// example, distance 2 gives the plane y = 2.
			Plane groundPlane = new Plane( new Vector3( 0, 1, 0 ), -distance );
			if (Camera.main == null)
			{
				return Vector3.zero;
			}

			Ray ray = Camera.main.ScreenPointToRay( screenInputPosition );

			float enter;
			groundPlane.Raycast( ray, out enter );
			Vector3 worldInputPosition = ray.GetPoint( enter );
			// The height is forced to 0 even when the plane was raised, so only the x and z of the
			// hit are kept.
			worldInputPosition.y = 0;

			return worldInputPosition;
		}

		public static Collider RaycastFromInput( Vector2 screenInputPosition )
		{
			if (Camera.main)
			{
				Ray ray = Camera.main.ScreenPointToRay( screenInputPosition );
				RaycastHit hit;
				if (Physics.Raycast( ray, out hit ))
				{
					return hit.collider;
				}
			}

			return null;
		}

		public static bool ScreenToCollider( Vector2 screenInputPosition, Collider collider )
		{
			if (Camera.main == null)
			{
				return false;
			}

			if (collider == null)
			{
				return false;
			}
		
			Ray ray = Camera.main.ScreenPointToRay( screenInputPosition );
		
			RaycastHit hitInfo;
		
			var cameraTransform = Camera.main.transform;
		
			var cameraHeightFromPark = cameraTransform.position.y;
		
			// The ray length is the sum of squares, not its root. With a camera height of 20 and a
			// level width of 3, the length is 400 + 900 = 1300.
			float maxRayCharactHalfDimension = 10 * Settings.Instance.UserSettingsData.GetLevelWidth();
		
			var maxRayCastDist = cameraHeightFromPark * cameraHeightFromPark + maxRayCharactHalfDimension * maxRayCharactHalfDimension;
		
			// Collider.Raycast tests only this one collider. On a miss, hitInfo keeps its default
			// value with a null collider, so the check below yields false.
			collider.Raycast( ray, out hitInfo, maxRayCastDist );

			bool targetsCollider = (hitInfo.collider != null);

			return targetsCollider;
		}
	}
}
