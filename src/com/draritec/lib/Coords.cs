using UnityEngine;

namespace com.draritec.lib {
	/// <summary>
	/// Toolbox / library make dealing with coordinates easier
	/// </summary>
	public class Coords {
		
		/// <summary>
		/// Gets the local coords of something from a given scope
		/// </summary>
		public static Vector3 getLocal (GameObject holder, GameObject scope) {
			return getLocal(holder.transform, scope.transform);
		}
		
		/// <summary>
		/// Gets the local coords of something from a given scope
		/// </summary>
		public static Vector3 getLocal (Transform holderTx, Transform scopeTx) {
			// The result is in the scope's local space, so its rotation and scale apply.
			return scopeTx.InverseTransformPoint(holderTx.position);
		}
		
		/// <summary>
		/// Gets the global coords of something
		/// </summary>
		public static Vector3 getGlobal (GameObject holder) {
			return getGlobal(holder.transform);
		}
		
		/// <summary>
		/// Gets the global coords of something
		/// </summary>
		public static Vector3 getGlobal (Transform holderTx) {
			return holderTx.position;
		}
		
		/// <summary>
		/// Converts coords local to the scope into global coordinates
		/// </summary>
		public static Vector3 getGlobal (Vector3 position, GameObject scope) {
			return getGlobal(position, scope.transform);
		}
		
		/// <summary>
		/// Converts coords local to the scope into global coordinates
		/// </summary>
		public static Vector3 getGlobal (Vector3 position, Transform scope) {
			return scope.TransformPoint(position);
		}
		
		/// <summary>
		/// Converts coords to another camera
		/// </summary>
		public static Vector3 CameraToCamera (GameObject holder, Camera fromCamera, Camera toCamera) {
			return CameraToCamera(holder.transform, fromCamera, toCamera);
		}
		
		/// <summary>
		/// Converts coords to another camera
		/// </summary>
		public static Vector3 CameraToCamera (Transform holderTx, Camera fromCamera, Camera toCamera) {
			// The screen point keeps fromCamera's depth in z, and ScreenToWorldPoint uses that
			// same z as distance in front of toCamera.
			var fromPos = fromCamera.WorldToScreenPoint(holderTx.position);
			return toCamera.ScreenToWorldPoint(fromPos);
		}
		
		/// <summary>
		/// Converts coords to another camera
		/// Where camera is in 3D and UI is in 2D
		/// </summary>
		public static Vector2 CameraToUI (GameObject holder, Camera fromCamera, Camera toCamera, GameObject toUI) {
			// The cast gives null for a plain Transform, which the overload below treats as having
			// no UI and answers with zero.
			return CameraToUI(holder.transform, fromCamera, toCamera, toUI.transform as RectTransform);
		}
		
		/// <summary>
		/// Converts coords to another camera
		/// Where camera is in 3D and UI is in 2D
		/// </summary>
		public static Vector2 CameraToUI (Transform holderTx, Camera fromCamera, Camera toCamera, RectTransform toUI) {
			// Early out if a regular 3d gameobject has no UI item on it by design...
			if (toUI == null) return Vector2.zero;
			
			// Get the positions relative to camera
			var toPos3D = CameraToCamera(holderTx, fromCamera, toCamera);
			// Casting to Vector2 drops depth, since the rectangle conversion only uses x and y.
			var fromPos = (Vector2)toCamera.WorldToScreenPoint(toPos3D);
			
			// Put that in the recttransform
			Vector2 local;
			// The returned bool, telling whether the point reached the rectangle's plane, is
			// ignored and local is used either way.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(toUI, fromPos, toCamera, out local);
			
			// All done
			return local;
		}
		
		/// <summary>
		/// Converts coords from UI to screen coordinates e.g. for touch detection
		/// </summary>
		public static Vector2 UIToScreenPos (GameObject holder, Camera uiCamera) {
			return UIToScreenPos(holder.transform as RectTransform, uiCamera);
		}
		
		/// <summary>
		/// Converts coords from UI to screen coordinates e.g. for touch detection
		/// </summary>
		public static Vector2 UIToScreenPos (RectTransform holderTx, Camera uiCamera) {
			// A null uiCamera makes Unity use the world position as the screen position, as for
			// overlay canvases.
			return RectTransformUtility.WorldToScreenPoint(uiCamera, holderTx.position);
		}

	}
}
