/*
 * Drives an orbit camera that must sit under a pivot object. The pivot's x,z is the pan point on
 * the ground, its rotation holds pitch and yaw, and the camera sits at local z = -zoom distance.
 * InputSystem handlers, subscribed only after ParkEntered, set flags and pending values
 * (destination, pinch ratio, yaw change). LateUpdate applies these once per frame. Park editor
 * events lock movement. The forced-move methods tween the camera off its orbit with DOTween. While
 * translation is locked, zoom and twist act around forcedTargetPoint, and
 * ReturnCameraToNormalPosition restores the orbit from wherever the camera ended up.
 */
using UnityEngine;
using System;
using DG.Tweening;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Events;

using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.GameState;

public class ParkCamera : UnityEngine.MonoBehaviour, Evrivik.RCTM.Events.IEventObserver
{
		// constants for camera panning and zooming
		private const float CAMERA_LIMIT = 1.0f;
		private const float PANNING_SPEED = 1.0f;
		private const float ZOOM_SPEED = 20.0f;
		/// <summary>
		/// User zoom settings are divided by this to get zoom distances.
		/// </summary>
		private const float ZOOM_FACTOR = 2.031746f;
		private const float TWEEN_TIME = 0.15f;
		/// <summary>
		/// Smooth time, in seconds, passed to SmoothDamp when panning.
		/// </summary>
		[UnityEngine.SerializeField] private float panningSmoothing = 0.12f;
		/// <summary>
		/// Scales the remaining pan distance when a finger lifts. With 2 units left, the camera
		/// coasts 3.5 units.
		/// </summary>
		[UnityEngine.SerializeField] private float swipeDistMultiplier = 1.75f;
		
		// panning and zooming constraints
		private float currentPitch = 45.0f;
		private float zoomMaxDistance = 0;  //Max camera distance from point
		private float zoomMinDistance = 0;   //Min camera distance from point
		
		public float ZoomMaxDistance {
			get { return zoomMaxDistance; }
		}
		
		public float ZoomMinDistance {
			get { return zoomMinDistance; }
		}
		
		public float CurrentZoomDistance {
			get { return currentZoomDistance; }
		}
		
		/// <summary>
		/// 0 at the closest zoom, 1 at the farthest. For example, min 10, max 30 and current 20
		/// gives 0.5.
		/// </summary>
		public float ZoomRatio { get; private set; }
		
		[UnityEngine.SerializeField] private UnityEngine.GameObject cameraTarget;
		private Evrivik.RCTM.Data.UserSettingsData userSettings;
		
		// toggles for input events
		// movementLocked is for things like when painting paths and moving entities
		// translationLocked is for anything that would adjust the camera position
		//         (e.g. not having the focus point center be in the screen center)
		private bool movementLocked = false;
		private bool translationLocked = false;
		private bool centerCameraMove = false;	// true if centering on an object is the reason the camera is moving
		private bool isPanning = false;
		private bool isRotating = false;
		private bool isZooming = false;
		
		// anchor for panning on screen with single finger swipes
		private UnityEngine.Vector2 currentPos;
		
		// camera rotation variables
		private float currentYaw = 0.0f;
		private float yawChange = 0.0f;
		
		// camera zooming members
		private float currentZoomDistance;
		
		// position traveled by camera finger panning
		//   normalized 0 -> 1 = one side of the screen -> other side of the screen
		private UnityEngine.Vector3 panningInputPos;
		/// <summary>
		/// Where the pivot is heading while panning; always clamped to bb2d.
		/// </summary>
		private UnityEngine.Vector2 destinationPosition;
		
		/// <summary>
		/// Pan bounds, set from outside through SetBB2D and used with CAMERA_LIMIT.
		/// </summary>
		private Bbox2_s bb2d;
		
		/// <summary>
		/// Holds the latest pinch only; LateUpdate applies it once and then resets it to zero.
		/// </summary>
		private float pinchRatio;
		/// <summary>
		/// Point that zoom and twist move around while translation is locked; set by the
		/// forced-move methods.
		/// </summary>
		public UnityEngine.Vector3 forcedTargetPoint = UnityEngine.Vector3.zero;
		/// <summary>
		/// Velocity state for SmoothDamp; zeroed when panning stops so a new pan starts from rest.
		/// </summary>
		private UnityEngine.Vector3 cameraVelocity = UnityEngine.Vector3.zero;
		
		// camera's forced values to get back to state after it
		private UnityEngine.Vector3 originalCameraPosition;
		private UnityEngine.Quaternion originalCameraTarget;
		/// <summary>
		/// Makes the forced-move methods store the original transform only on the first move of a
		/// chain.
		/// </summary>
		private bool cameraForceMoved = false;
		
		protected void Start()
		{
			userSettings = Evrivik.RCTM.Data.Settings.Instance.UserSettingsData;
			
			UnityEngine.Camera cam = GetComponent<UnityEngine.Camera>();
			if (cam != null)
			{				
				// One entry per Unity layer; a zero entry uses the far clip plane, and layer 14 is
				// culled beyond 260.
				float[] distances = new float[32];
				distances[14] = 260.0f; // These are the culling distances for all the layers
				cam.layerCullDistances = distances;
			}
			
			zoomMaxDistance = userSettings.GetZoomOutSetting() / ZOOM_FACTOR;
			zoomMinDistance = userSettings.GetZoomInSetting() / ZOOM_FACTOR;
			// Zoom starts halfway between the two limits.
			currentZoomDistance = (zoomMinDistance + zoomMaxDistance) / 2.0f;
			
			// The serialized cameraTarget is replaced by the parent, so the camera needs a parent
			// pivot before Start runs.
			cameraTarget = transform.parent.gameObject;
			transform.parent = cameraTarget.transform;
			
			// With yawChange at 0 this only applies the starting pitch and yaw. UpdateZoom then
			// clamps the distance and places the camera.
			UpdateRotation();
			UpdateZoom();
		
			// Set camera position to centre of the map
			currentPos = new UnityEngine.Vector2(gameObject.transform.parent.transform.position.x, gameObject.transform.parent.transform.position.z);
			
			// Input handlers are not subscribed here; the GameStateEvent registration waits for
			// ParkEntered to do that.
			Evrivik.RCTM.Events.EventSystem.Register(this,
				new System.Type[] { typeof(ParkEditorEvent),
									typeof(GameStateEvent)
								  });
		}
			
		private void RegisterInputEvents()
		{
			InputSystem.onScreenInput += OnScreenInputHandler;
			InputSystem.onTap += OnTapHandler;
			InputSystem.onHold += OnHoldHandler;
			InputSystem.onDrag += OnDragHandler;
			InputSystem.onPinch += OnPinchHandler;
			InputSystem.onTwist += OnTwistHandler;
			InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
			InputSystem.onMultiTouchEnded += OnMultiTouchEndedHandler;
		}
		
		private void UnregisterInputEvents()
		{
			InputSystem.onScreenInput -= OnScreenInputHandler;
			InputSystem.onTap -= OnTapHandler;
			InputSystem.onHold -= OnHoldHandler;
			InputSystem.onDrag -= OnDragHandler;
			InputSystem.onPinch -= OnPinchHandler;
			InputSystem.onTwist -= OnTwistHandler;
			InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
			InputSystem.onMultiTouchEnded -= OnMultiTouchEndedHandler;
		}
	
		/// <summary>
		/// Unsubscribes input and kills any tweens still running on the camera transform.
		/// </summary>
		protected void OnDestroy()
		{
			UnregisterInputEvents();
			
			Evrivik.RCTM.Events.EventSystem.Unregister(this, 
					new System.Type[] {typeof(ParkEditorEvent)});
				
			transform.DOKill();	
		}
		
		/// <summary>
		/// LateUpdate applies zoom, then rotation, then pan. While translation is locked, zoom and
		/// twist move the camera itself around forcedTargetPoint instead of the pivot.
		/// </summary>
		protected void LateUpdate()
		{
			if (isZooming)
			{	
				if (!translationLocked)
				{
					Zoom(pinchRatio);
					pinchRatio = 0.0f;
				}
				
				else 
				{
					ZoomFromCurrentPoint(pinchRatio, forcedTargetPoint);
					pinchRatio = 0.0f;
				}
			}
			
			if (isRotating)
			{	
				if (!translationLocked)
				{
					UpdateRotation();
				}
				
				else
				{
					RotateAroundTarget(forcedTargetPoint);
				}
			}
			
			if (isPanning)
			{	
				if (!movementLocked || centerCameraMove)
				{	
					// UpdatePosition returns true on arrival; the centering flag is cleared once
					// panning ends.
					isPanning = !UpdatePosition(); // stop panning when reached the target position
					centerCameraMove = centerCameraMove && isPanning;
				}
			}
		}

		// event handlers
		private void OnScreenInputHandler(UnityEngine.Vector2 inputPosition)
		{
			// stop moving the camera when a finger touches the screen
			if (isPanning)
				StopPanning();
		}
		
		private void OnTapHandler(UnityEngine.Vector2 tapPosition)
		{
			// stop panning with single tap
			if (isPanning)
				StopPanning();
		}
		
		private void OnHoldHandler(UnityEngine.Vector2 holdPosition)
		{
			StopPanning();
		}
		
		/// <summary>
		/// The first drag of a pan stores the ground point under the previous finger position as
		/// the anchor; later drags measure from that same anchor.
		/// </summary>
		private void OnDragHandler(UnityEngine.Vector2 prevDragPos, UnityEngine.Vector2 curDragPos)
		{
			// pan the camera
			if (!movementLocked && !translationLocked)
			{
				if (!isPanning)
				{
					panningInputPos = CameraUtils.ScreenToGround(prevDragPos);
				}
				
				UpdateDestPos(curDragPos);
			}
		}
		
		/// <summary>
		/// A pinch cancels panning; the stored ratio is applied in the next LateUpdate.
		/// </summary>
		private void OnPinchHandler(float screenPinchRatio)
		{
			if (!movementLocked)
			{
				StopPanning();
				isZooming = true;
				pinchRatio = screenPinchRatio;
			}
		}
		
		private void OnTwistHandler(float angleChange)
		{
			if (!movementLocked)
			{
				StopPanning();
				isRotating = true;
				yawChange = angleChange;
			}
		}
		
		/// <summary>
		/// Lifting the finger stops zoom and twist, and an active pan is stretched by SwipeDestPos
		/// so the camera coasts on.
		/// </summary>
		private void OnSingleTouchEndedHandler() 
		{
			isRotating = false;
			isZooming = false;
			
			if (isPanning && !movementLocked) 
			{
				SwipeDestPos();
			}
		}
		
		private void OnMultiTouchEndedHandler() 
		{
			if (!movementLocked) 
			{
				movementLocked = false;
				isRotating = false;
				isZooming = false;
			}
		}
		
		public void HandleEvent(System.IComparable gameEvent, object data)
		{ 
			if (gameEvent is GameStateEvent)
			{
				GameStateEvent stateEvent = (GameStateEvent)gameEvent;
				
				switch(stateEvent)
				{
					// After subscribing, the camera stops listening for game state events, so a
					// repeated ParkEntered cannot subscribe the handlers twice.
					case GameStateEvent.ParkEntered:
						RegisterInputEvents();
						Evrivik.RCTM.Events.EventSystem.Unregister(this, 
							new System.Type[] {typeof(GameStateEvent)});
						break;
				}
			}
			
			if (gameEvent is ParkEditorEvent)
			{ 
				switch((ParkEditorEvent)gameEvent)
				{
					case ParkEditorEvent.PaintingPathStart:
					case ParkEditorEvent.PaintingFenceStarted:
					case ParkEditorEvent.MovingParkEntityStart:
					case ParkEditorEvent.BuildingCoasterStart:
						movementLocked = true;
						break;
					case ParkEditorEvent.CancelButtonPressed:
					case ParkEditorEvent.PaintingPathEnded:
					case ParkEditorEvent.PaintingFenceEnded:
					case ParkEditorEvent.MovingParkEntityEnded:
					case ParkEditorEvent.DeleteButtonPressed:
					case ParkEditorEvent.BuildingCoasterEnded:
						movementLocked = false;
						break;
				}
			}
        }
		
		// locks user's ability to rotate camera
		public void LockMovement(bool lockvalue)
		{
			movementLocked = lockvalue;
		}
		
		public void LockTranslation(bool lockvalue)
		{
			translationLocked = lockvalue;
		}
		
		// Zoom camera by screen pinch ratio
		// This makes it appear to zoom directly into our position
		//   instead of scaling the screen
		private void Zoom(float screenPinchRatio)
		{
			
			// A positive ratio brings the camera closer. A ratio of 0.1 takes 2 units off before
			// UpdateZoom clamps it.
			currentZoomDistance -= screenPinchRatio * ZOOM_SPEED;
			
			UpdateZoom();
		}
		
		/// <summary>
		/// Moves the camera along its line to target without changing currentZoomDistance. Example:
		/// dist 20 and ratio 0.1 give destDist 18, so it moves 2 units toward target. The far limit
		/// is 100 beyond ZoomMaxDistance.
		/// </summary>
		private void ZoomFromCurrentPoint(float screenPinchRatio, UnityEngine.Vector3 target)
		{
			UnityEngine.Vector3 currentPos = transform.position;
			float distToMove = screenPinchRatio * ZOOM_SPEED;
			UnityEngine.Vector3 toTarget = target - currentPos;
		
			float dist =  toTarget.magnitude;
			float destDist = UnityEngine.Mathf.Clamp(dist - distToMove, ZoomMinDistance, 100.0f + ZoomMaxDistance);
			
			distToMove = dist - destDist;
			
			toTarget.Normalize();
			transform.position = currentPos + (distToMove * toTarget);
		}
	
		/// <summary>
		/// Returns true once the pivot is within 0.1 of the destination and snaps it there;
		/// otherwise it takes one SmoothDamp step. The tutorial event receives the remaining
		/// distance.
		/// </summary>
		private bool UpdatePosition() 
		{
			UnityEngine.Vector3 movedPosVec = new UnityEngine.Vector3(currentPos.x, 0,currentPos.y);
			UnityEngine.Vector3 destPosVec = new UnityEngine.Vector3(destinationPosition.x, 0, destinationPosition.y);
			
			Evrivik.RCTM.Events.EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "MoveCamera", UnityEngine.Vector3.Distance(movedPosVec, destPosVec));
			
			if (UnityEngine.Vector3.Distance(movedPosVec, destPosVec) < 0.1f)
			{
				currentPos = destinationPosition;
				cameraTarget.transform.position = destPosVec;
				return true;
			}
			
			UnityEngine.Vector3 newPosVec = UnityEngine.Vector3.SmoothDamp(movedPosVec, destPosVec, ref cameraVelocity, panningSmoothing);
			currentPos = new UnityEngine.Vector2(newPosVec.x, newPosVec.z);
			cameraTarget.transform.position = newPosVec;
			return false;
		}
	
		private void UpdateDestPos(UnityEngine.Vector2 inputPosition)
		{
			// Ground offset of the finger from the anchor. It is subtracted so the ground follows
			// the finger: a +3 x move sends the destination 3 units toward -x.
			UnityEngine.Vector3 movedPosition = CameraUtils.ScreenToGround(inputPosition) - panningInputPos;
		
			UnityEngine.Vector2 dest = new UnityEngine.Vector2(currentPos.x - (movedPosition.x * PANNING_SPEED), currentPos.y - (movedPosition.z * PANNING_SPEED));
			destinationPosition = bb2d.clamp(dest, CAMERA_LIMIT);
			isPanning = true;
		}
		
		/// <summary>
		/// While movement is locked, the pivot jumps straight to the clamped point; otherwise it
		/// pans there smoothly.
		/// </summary>
		public void SetDestPos(UnityEngine.Vector2 pos) 
		{
			if (movementLocked) 
			{
				destinationPosition = bb2d.clamp(pos, CAMERA_LIMIT);
				UnityEngine.Vector3 destpos = new UnityEngine.Vector3(destinationPosition.x, 0, destinationPosition.y);
				
				currentPos = destinationPosition;
				cameraTarget.transform.position = destpos;
			} 
			
			else 
			{
				destinationPosition = bb2d.clamp(pos, CAMERA_LIMIT);
				isPanning = true;
			}
		}
		
		public void SetZoomDist(float zoom)
		{
			currentZoomDistance = zoom;
			UpdateZoom();
		}
		
		/// <summary>
		/// Example: current (0,0), destination (2,0) and multiplier 1.75 give a new destination of
		/// (3.5,0) before clamping.
		/// </summary>
		private void SwipeDestPos() 
		{
			UnityEngine.Vector2 distance = destinationPosition - currentPos;
			distance *= swipeDistMultiplier;
			
			destinationPosition = bb2d.clamp(currentPos + distance, CAMERA_LIMIT);
		}
		
		/// <summary>
		/// Setting the destination to the current position stops a drift even if isPanning is set
		/// again.
		/// </summary>
		private void StopPanning()
		{
			isPanning = false;
			destinationPosition = currentPos;
			cameraVelocity = UnityEngine.Vector3.zero;
		}
		
		// rotate the live camera's yaw
		private void UpdateRotation()
		{
			currentYaw += yawChange;
		
			Evrivik.RCTM.Events.EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "RotateCamera", yawChange);
			
			cameraTarget.transform.rotation = UnityEngine.Quaternion.Euler(currentPitch, currentYaw, 0.0f);
			yawChange = 0.0f;
		}
		
		/// <summary>
		/// Rotates the camera itself about the world up axis, not the pivot, so currentYaw does not
		/// change.
		/// </summary>
		private void RotateAroundTarget(UnityEngine.Vector3 target)
		{
			transform.RotateAround(target, UnityEngine.Vector3.up, yawChange);
			yawChange = 0.0f;
		}
		
		/// <summary>
		/// Sets an absolute yaw immediately with no tween.
		/// </summary>
		public void SetRotationPos(float rotation) 
		{
			currentYaw = rotation;
			cameraTarget.transform.rotation = UnityEngine.Quaternion.Euler(currentPitch, currentYaw, 0.0f);
		}
	
		// zooming updates
		private void UpdateZoom()
		{
			currentZoomDistance = UnityEngine.Mathf.Clamp(currentZoomDistance, zoomMinDistance, zoomMaxDistance);
			// Example: min 10, max 30 and current 25 give a ZoomRatio of 0.75.
			ZoomRatio = (CurrentZoomDistance - ZoomMinDistance) / (ZoomMaxDistance - ZoomMinDistance);
			Evrivik.RCTM.Events.EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "ZoomCamera", ZoomRatio);
		
			transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, -currentZoomDistance);
		}
		
		public void SetBB2D(Bbox2_s bb2d)
		{
			this.bb2d = bb2d;
		}
		
		/// <summary>
		/// Moves and turns the camera over TWEEN_TIME; the original pose is saved only before the
		/// first forced move.
		/// </summary>
		public void SetCameraPositionAndRotation(UnityEngine.Vector3 cameraPosition, UnityEngine.Vector3 toRotation)
		{
			if (!cameraForceMoved)
			{ 
				originalCameraPosition = transform.position;
				originalCameraTarget = transform.rotation;
			}
			  
			transform.DOMove(cameraPosition, TWEEN_TIME);
			transform.DORotate(toRotation, TWEEN_TIME);
			
			cameraForceMoved = true;
		}
		
		public void SetCameraPositionAndAlignToVector(UnityEngine.Vector3 cameraPosition, UnityEngine.Vector3 forward)
		{
			if (!cameraForceMoved)
			{ 
				originalCameraPosition = transform.position;
				originalCameraTarget = transform.rotation;
			}
			
			UnityEngine.Vector3 toRotation = VectorMath.YawPitchFromForward(forward);
			
			transform.DOMove(cameraPosition, TWEEN_TIME);
			transform.DORotate(toRotation, TWEEN_TIME);
			
			cameraForceMoved = true;
		}
		
		/// <summary>
		/// Moves without turning and stores targetPos as the point that later zoom and twist move
		/// around.
		/// </summary>
		public void SetCameraPositionAndKeepOrientation(UnityEngine.Vector3 cameraPosition, UnityEngine.Vector3 targetPos)
		{
			if (!cameraForceMoved)
			{ 
				originalCameraPosition = transform.position;
				originalCameraTarget = transform.rotation;
			}
			
			forcedTargetPoint = targetPos;
			
			transform.DOMove(cameraPosition, TWEEN_TIME);
			cameraForceMoved = true;
		}
		
		/// <summary>
		/// Tweens the pivot to the node and places the camera 5 units back along its local
		/// rotation.
		/// </summary>
		public void SetCameraPositionToNode(UnityEngine.GameObject target, float zoom)
		{
			cameraTarget.transform.DOMove(target.transform.position, TWEEN_TIME);
			forcedTargetPoint = target.transform.position;
			UnityEngine.Vector3 localPosition = UnityEngine.Vector3.zero;
			localPosition.z = -5.0f;
			localPosition = transform.localRotation * localPosition;
			transform.DOLocalMove(localPosition, TWEEN_TIME);
			
			cameraForceMoved = true;
		}
		
		public void SetCameraCenteredToPoint(UnityEngine.GameObject obj, UnityEngine.Vector3 forward, float distance)
		{
			if (!cameraForceMoved)
			{ 
				originalCameraPosition = transform.position;
				originalCameraTarget = transform.rotation;
			}
		
			UnityEngine.Vector3 objPos = obj.transform.position;
			forcedTargetPoint = objPos;
			
			// The camera ends up distance units behind the object along forward, facing forward.
			UnityEngine.Vector3 cameraPosition = objPos - (forward * distance);
			UnityEngine.Vector3 toRotation = VectorMath.YawPitchFromForward(forward);
			
			transform.DOMove(cameraPosition, TWEEN_TIME);
			transform.DORotate(toRotation, TWEEN_TIME);
			
			cameraForceMoved = true;
		}
		
		/// <summary>
		/// Keeps the camera's current facing and moves it distance units back from the object.
		/// </summary>
		public void SetCameraCenteredToPoint(UnityEngine.GameObject obj, float distance)
		{
			if (!cameraForceMoved)
			{ 
				originalCameraPosition = transform.position;
				originalCameraTarget = transform.rotation;
			}
			
			UnityEngine.Vector3 forward = transform.forward;
			UnityEngine.Vector3 objPos = obj.transform.position;
			forcedTargetPoint = objPos;
			UnityEngine.Vector3 cameraPosition = objPos - (forward * distance);
			
			transform.DOMove(cameraPosition, TWEEN_TIME);
			
			cameraForceMoved = true;
		}
		
		/// <summary>
		/// Rebuilds an orbit from the forced pose. The pivot goes to the ground under the camera's
		/// local x,y offset and takes the camera's world yaw while keeping the pivot's pitch and
		/// roll. The camera goes back to (0,0,-zoom) with no local rotation. currentYaw and
		/// currentPos are updated so that later input carries on from the new pose.
		/// </summary>
		public void ReturnCameraToNormalPosition()
		{	
			if (cameraForceMoved)
			{
				UnityEngine.Vector3 endPos = cameraTarget.transform.position + new UnityEngine.Vector3(transform.localPosition.x, transform.localPosition.y, 0);
				endPos.y = 0;
				
				originalCameraPosition = endPos;
				
				UnityEngine.Vector3 eulerTarget = cameraTarget.transform.eulerAngles;
				UnityEngine.Quaternion endRot = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(eulerTarget.x, transform.eulerAngles.y, cameraTarget.transform.eulerAngles.z));
				
				cameraTarget.transform.DOMove(endPos, TWEEN_TIME);
				cameraTarget.transform.DORotateQuaternion(endRot, TWEEN_TIME);
				
				currentYaw = endRot.eulerAngles.y;
				
				// Set the local camera's transform to its original values
				UnityEngine.Vector3 cameraLocalPosition = new UnityEngine.Vector3(0.0f, 0.0f, -currentZoomDistance);
				UnityEngine.Quaternion cameraLocalTarget = UnityEngine.Quaternion.identity;
				
				transform.DOLocalMove(cameraLocalPosition, TWEEN_TIME);
				transform.DOLocalRotateQuaternion(cameraLocalTarget, TWEEN_TIME);
				
				currentPos = new UnityEngine.Vector2(endPos.x, endPos.z);
				
				cameraForceMoved = false;
				originalCameraPosition = endPos;
				originalCameraTarget = endRot;
			}
		}
}
