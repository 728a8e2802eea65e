using System;
using UnityEngine;
using InControl;
using VirtualJoystick = InControl.TouchStickControl;

/// <summary>
/// Controls the behaviour of the test player gameObject
/// </summary>
public class PlayerModelMotor : MonoBehaviour
{


	//Flying mode activated or not
	public bool flyMode = false;

	//General vars
	[HideInInspector]
	public bool hasControl = true;
	[HideInInspector]
	public bool activated = true;

	public float speed = 3.0f;

	private Vector3 verticalSpeed = Vector3.zero;
	private Animator animator;
	private CharacterController charController;

	public enum CharacterState { Undefined, Spectator, Active, Death }

	private CharacterState currentState = CharacterState.Active;
	public CharacterState CurrentState {
		get { return currentState; }
		// Needs Init to have run, because the renderers and controller are found there. Renderers
		// and collider only toggle when the state differs from the last one set. oldState starts
		// as Undefined, so the first assignment always applies.
		set {
			currentState = value;
			if (currentState != oldState){
				switch (currentState){
					case CharacterState.Spectator:
					case CharacterState.Death:
						foreach (SkinnedMeshRenderer renderer in rendererComponents)
							renderer.enabled = false;
						charController.GetComponent<Collider>().enabled = false;
						break;
					
					case CharacterState.Active:
						foreach (SkinnedMeshRenderer renderer in rendererComponents)
							renderer.enabled = true;
						charController.GetComponent<Collider>().enabled = true;
						break;
				}
			}
			oldState = currentState; 
		}
	}
	private string touchState = String.Empty;
	void Start () {
		Init ();
	}

	public TouchStickControl moveStick;
	public TouchTrackControl lookStick;

	/// <summary>
	/// lookStick must be assigned in the scene before this runs.
	/// </summary>
	public void Init() {
		//Get the animator component
		animator = GetComponent<Animator>();
		
		//Get the character controller
		charController = GetComponent<CharacterController>();
		
		rendererComponents = GetComponentsInChildren<SkinnedMeshRenderer>(true);
		
		lookStick.TouchEvent += lookStick_TouchEvent;
	}

	/// <summary>
	/// Keeps the latest look-touch as text for the OnGUI overlay.
	/// </summary>
	void lookStick_TouchEvent (object sender, NWCommon.EventArgs<InControl.Touch> e) {
		var touch = e.Value;
		touchState = touch.position + " - "  + touch.phase + " - "+ touch.tapCount + " - " ;
	}

	public Vector3 CamAttachOffset = new Vector3(-0.4f, 0, 0);
	public Vector3 CamAttachRotation = new Vector3(180, 0, 90);
	/// <summary>
	/// Offset and rotation are in head-local space, so the camera follows head pitch.
	/// </summary>
	public void AttachCamera(Camera cam){
		cam.transform.parent = headTransform;
		cam.transform.localPosition = CamAttachOffset;
		cam.transform.localRotation = Quaternion.Euler (CamAttachRotation);
	}
	
	//We need to track the state of the Character to detect state changes that need action (like disabling the renderers)
	private CharacterState oldState;
	
	#region Mouse Vars
	public float MOUSE_SENSITIVITY = 1.0f;
	
	private float _yaw;
	private float _pitch;
	#endregion
	#region Transforms
	public Transform mainTransform;
	public Transform headTransform;
	public Transform bodyTransform;
	
	//The renderer component of our model
	private SkinnedMeshRenderer[] rendererComponents;
	#endregion
	#region Methods
	private bool IsCamAttached { 
		get { 
			return false;
		} 
	}

	public bool IsGrounded { 
		get {
			return charController.isGrounded;
		}
	}
	#endregion

	void Update ()
	{
		// Without control nothing moves, not even gravity.
		if (!hasControl)
			return;
		float deltaTime = Time.deltaTime;
		Vector3 speedVector = Vector3.zero;

		//Get the animator state
		int direction = animator.GetInteger("Direction");

		InputDevice inputDevice = InputManager.ActiveDevice;

		// The head carries a 180 degree yaw and roll (see LateUpdate), so its negative forward
		// axis is the view direction.
		Vector3 facing = -headTransform.forward;
		
		if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl)) {
			Screen.lockCursor = !Screen.lockCursor;
		}
		
		//If activated in the editor, else, control is disabled
		if (activated){
			
			//Apply Gravity if not on fly mode
			if (!flyMode)
				verticalSpeed += Physics.gravity * deltaTime;
			
			//Move around with WASD
			speedVector.x += inputDevice.LeftStickX;
			// A dominant Y input always selects 2. Equal X and Y magnitudes fall through to the X
			// checks.
			speedVector.z += inputDevice.LeftStickY;

			// 0: none, 1: left, 2: forward, 3: right, 4: backward
			if (Mathf.Abs (speedVector.z) > Mathf.Abs (speedVector.x)) {
				if (direction != 2)
					animator.SetInteger("Direction", 2);
			} else if (speedVector.x < 0.0) {
				if (direction != 1)
					animator.SetInteger("Direction", 1);
			} else if (speedVector.x > 0.0) {
				if (direction != 3)
					animator.SetInteger("Direction", 3);
			}
			// Animation speed follows stick deflection, so a half-pushed stick plays at half
			// speed.
			if (direction != 0)
				animator.speed = inputDevice.Direction.Vector.magnitude;
			// Below a stick length of 0.1 (0.01 squared), the walk animation stops and its speed
			// resets.
			if (speedVector.sqrMagnitude < 0.01f && direction != 0) {
				animator.SetInteger("Direction", 0);
				animator.speed = 1f;
			}
			
			// When grounded and falling, vertical speed is set so this frame moves exactly 0.18
			// down, pinning the controller to the ground (at 60 fps that is -10.8 per second).
			// Jump is tried on press, and only acts when grounded.
			if (currentState == CharacterState.Active){
				
				//Cancel speed smoothing if on ground
				if (IsGrounded && verticalSpeed.y < 0)
					verticalSpeed.y = -0.18f / deltaTime;
				
				//Jumping
				if (Input.GetKeyDown(KeyCode.Space)
				    || inputDevice.Action2.WasPressed)
					Jump ();

				// Fire events are raised only in Active state, and having no subscribers is
				// allowed.
				if (inputDevice.Action1.WasPressed && FirePressed != null) {
					FirePressed ();
				}
				if (inputDevice.Action1.WasReleased && FireReleased != null) {
					FireReleased ();
				}

				//If we're not in flymode cancel the Y vector of the facing direction
				if (!flyMode)
				{
					// Dropping the vertical part keeps walking horizontal while looking up or
					// down.
					facing.y = 0;
				}
			}
			else
			{
				facing = -headTransform.forward;
			}
			
			
			// Keyboard and mouse control (disable if over gui element)
			if (!UICamera.isOverUI) {
				// Mouse look applies only with desktop input. The right stick adds on top for any
				// device.
				if (InControlMaster.instance.ActiveInput == InControlMaster.InputMethod.Desktop) {
					_yaw += Input.GetAxisRaw ("Mouse X") * MOUSE_SENSITIVITY;
					_pitch += -Input.GetAxisRaw ("Mouse Y") * MOUSE_SENSITIVITY;
				}
				
				_yaw += inputDevice.RightStick.X;
				_pitch += -inputDevice.RightStick.Y;
			}
			
			// Yaw stays within -360..360 (the sign is kept). Pitch is held within ±85 so the view
			// never flips past vertical.
			_yaw %= 360;
			_pitch = Mathf.Clamp(_pitch, -85, 85);
			
			// Only yaw turns the root; pitch goes to the head in LateUpdate.
			mainTransform.rotation = Quaternion.Euler(0, _yaw, 0);
		}

		// Move
		Vector3 horizontalMove = facing * speedVector.z + transform.right * speedVector.x;
		// Horizontal input is scaled by speed, while verticalSpeed is already in units per second.
		Vector3 moveVector =  (horizontalMove * speed + verticalSpeed)  * deltaTime;
		
		bool wasGrounded = IsGrounded;
		cf = charController.Move(moveVector);
		// If the character loses ground contact this frame while moving down, the move is undone
		// and redone with zero vertical speed. This keeps the ground-pinning push from carrying it
		// down past the edge.
		if (wasGrounded != IsGrounded && wasGrounded && verticalSpeed.y < 0.0) {
			// sticky ground
			cf = charController.Move(-moveVector);
			verticalSpeed.y = 0.0f;
			moveVector = (horizontalMove * speed + verticalSpeed)  * deltaTime;
			cf = charController.Move(moveVector);
		}
		// stop vertical speed when hitting the ceiling
		if ((cf & CollisionFlags.Above) != 0 && verticalSpeed.y > 0.0) {
			verticalSpeed.y = 0f;
		}
		
		// Falling below -100 puts the character back at height 100, keeping x and z.
		if (transform.position.y < -100){ 
			transform.position = new Vector3 (transform.position.x,100,transform.position.z);
		}
}
	CollisionFlags cf;
	
	/// <summary>
	/// Runs after animation, so the head pitch and body reset override the Animator pose for this
	/// frame.
	/// </summary>
	void LateUpdate()
	{
		//Head rotates only pitch
		headTransform.localRotation = Quaternion.Euler(0, _pitch + 180, 180);
		bodyTransform.localRotation = Quaternion.identity;
	}
	
	public void Jump(){
		if (IsGrounded){
			// Replaces the whole vertical vector with 5 units per second upward.
			verticalSpeed = Vector3.up * 5;
		}
	}
	
	/// <summary>
	/// Debug overlay showing stick vector, grounded flag and the last look-touch.
	/// </summary>
	void OnGUI()
	{
		InputDevice inputDevice = InputManager.ActiveDevice;
		var r = new Rect (0, 40, 500, 60);
		GUI.Label (r, inputDevice.LeftStick.Vector + " OnGound : " + IsGrounded +" "+ touchState);
	}

	public delegate void FireDelegate();
	public event FireDelegate FirePressed;
	public event FireDelegate FireReleased;
}
