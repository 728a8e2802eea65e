/*
 * First-person player motor driven by InControl and the mouse. Update reads the blocks at, above
 * and below the player, adds gravity, sets the animator's Direction parameter, turns the body by
 * yaw, auto-jumps onto one-block steps, runs head bob with footstep sounds, and hands the motion
 * to BlockCharacterController.Move. LateUpdate then applies pitch and the bob offset to the head.
 * Init, called from Start, fills the animator, controller and renderer fields that Update and
 * CurrentState need.
 */
using UnityEngine;

public class BlockPlayerModelMotor : MonoBehaviour 
{
	public bool flyMode;

	public enum CharacterState 
	{
		Undefined,		
		Spectator,
		Active,
		Death
	}

	/// <summary>
	/// FirePressed and FireReleased are raised from Action1 only while activated and in the Active
	/// state.
	/// </summary>
	public delegate void FireDelegate();
	public event FireDelegate FirePressed;
	public event FireDelegate FireReleased;

	private Animator animator;
	private BlockCharacterController charController;

	public bool hasControl = true;

	public bool activated = true;

	/// <summary>
	/// Angles in degrees. Update clamps pitch to ±85 and wraps yaw with %, which keeps the sign, so
	/// yaw can be negative.
	/// </summary>
	private float _yaw = 0f;
	private float _pitch = 0f;

	/// <summary>
	/// Gravity accumulates here unless flying. It is zeroed on ground or ceiling contact, and Jump
	/// replaces it.
	/// </summary>
	private Vector3 verticalSpeed = Vector3.zero;
	public float speed = 3;
	public float MOUSE_SENSITIVITY = 1f;


	public Transform mainTransform;
	public Transform headTransform;
	public Transform bodyTransform;

	public Vector3 CamAttachOffset = new Vector3(-0.4f, 0, 0);
	public Vector3 CamAttachRotation = new Vector3(180, 0, 90);



	// jump tracker
	protected float mLastJumpTest = 0;
	protected bool mInWater=false; 
	protected Vector3 mLastPosition = Vector3.zero;

	// Jump checker
	protected Vector3 mLastJumpPosition = Vector3.zero;
	/// <summary>
	/// Auto-jump is tested at most once per 0.1 s, and it fires only if the player moved no more
	/// than 0.5 horizontally since the last test.
	/// </summary>
	protected float mJumpCheckTimer = 0.1f;
	protected float mJumpThreshold = 0.5f;

	// headbobbing

	Vector3 initialHeadPosition;
	public float mHeadBobAmount = 0.05f;
	float mHeadBobOffset = 0;
	float mHeadBobAngle = 0;
	public bool mHeadBobActive = true;
	int mLastHeadBobSign = 0;
	float mLeftRightStep = 0;

	// D E B U G
	public bool debugMode = false;

	void Start() 
	{
		Init();
	}

	//----------------------- Character State -------------------------
	
	
	CharacterState currentState = CharacterState.Active;
	
	/// <summary>
	/// oldState starts as Undefined, so the first assignment applies even for Active.
	/// rendererComponents is filled in Init, so a change of state must not be set before Init runs.
	/// </summary>
	public CharacterState CurrentState 
	{
		get
		{
			return currentState;
		}
		set 
		{
			currentState = value;
			
			if (currentState != oldState) 
			{
				switch (currentState) 
				{							
				case CharacterState.Spectator:			
				case CharacterState.Death:
					
					foreach(SkinnedMeshRenderer r in rendererComponents)
						r.enabled = false;

					GetComponent<Collider>().enabled = false;
					
					break;
				case CharacterState.Active:					
					foreach(SkinnedMeshRenderer r in rendererComponents)
						r.enabled = true;
					GetComponent<Collider>().enabled = true;
					break;
				}
				
				oldState = currentState;
			}
		}
	}
	
	CharacterState oldState = CharacterState.Undefined;
	

	
	
	//----------------------- Motor Behaviour -------------------------
	
	public void Init() 
	{
		animator = GetComponent<Animator>();
		charController = GetComponent<BlockCharacterController>();	
		
		// get all the skinned renderers in the model
		rendererComponents = GetComponentsInChildren<SkinnedMeshRenderer>(true);
		
		initialHeadPosition = headTransform.localPosition;

		mHeadBobAngle = 0;
		mLastHeadBobSign = 0;
		mLeftRightStep = -1;

		// Starts the head-bob distance from the current spot instead of the origin.
		mLastPosition = transform.position;
	}

	SkinnedMeshRenderer[] rendererComponents;

	internal void SetRotation(Quaternion rot)
	{
		// Turns the 0..360 Euler x into a signed, negated pitch: x 350 gives 10, x 20 gives -20.
		_pitch = rot.eulerAngles.x > 180 ? -(rot.eulerAngles.x -360) : -rot.eulerAngles.x;
		_yaw = rot.eulerAngles.y -180;
	}

	internal Quaternion GetRotation()
	{
		return headTransform.rotation;
	}

	public void AttachCamera(Camera cam)
	{
		cam.transform.parent = headTransform;
		cam.transform.localPosition = CamAttachOffset;
		cam.transform.localRotation =  Quaternion.Euler(CamAttachRotation);
	}

	private bool IsCamAttached
	{
		get {
			return false;
		}
	}
				                
	 
	public bool IsGrounded {
		get { return charController.isGrounded; }
	}

	/// <summary>
	/// Flags from the previous Move, read on the next frame for the side-collision auto-jump test.
	/// </summary>
	CollisionFlags cf;

	void Update() 
	{

		if (!hasControl)
			return;

		float dt = Time.deltaTime;

		Vector3 motion = Vector3.zero;

		int currentDirection = animator.GetInteger("Direction"); 


		InControl.InputDevice inputDevice = InControl.InputManager.ActiveDevice;
		Chunk standingC = charController.terrain.GetChunkByPos (transform.position + Vector3.down);

		// Until the chunk below has block data the player neither moves nor falls.
		if (standingC == null || standingC.CurrentChunkState < Chunk.ChunkState.BlockDataLoaded)
			return;



		int blockId = standingC.GetBlock (transform.position + Vector3.down);
		BlockBase blockBelow = Materials.Instance.blockTypes [blockId];
		BlockBase blockAt = Materials.Instance.blockTypes [standingC.GetBlock (transform.position)];
		BlockBase blockAbove = Materials.Instance.blockTypes [standingC.GetBlock (transform.position + Vector3.up)];


		mInWater = (blockAt.mBlockID == 9);


		Vector3 lookDir = -headTransform.forward;
		if (!flyMode )
		{
			// Averages the gravity of the blocks at and above the player. With both at the default
			// (0,-9.81,0), speed drops by 9.81 * dt each frame.
			verticalSpeed += (blockAt.gravity + blockAbove.gravity) * 0.5f * dt;
		}
		else
			verticalSpeed.y = 0;

		if (activated) {

			motion.x += inputDevice.LeftStickX;
			motion.z += inputDevice.LeftStickY;

			// Direction 2 when vertical stick input dominates, 1 for left, 3 for right, and 0
			// below a stick magnitude of 0.1, where animator speed returns to 1.
			if(Mathf.Abs(motion.z) > Mathf.Abs(motion.x))
			{
				if(currentDirection != 2)
					animator.SetInteger ("Direction", 2);
			}
			else if(motion.x < 0 && currentDirection != 1)
			{
				animator.SetInteger ("Direction", 1);
			}
			else if(motion.x > 0 && currentDirection != 3)
			{
				animator.SetInteger ("Direction", 3);
			}
			if(currentDirection != 0)
			{
				animator.speed = inputDevice.Direction.Vector.magnitude;
			}
			if(motion.sqrMagnitude < 0.01f && currentDirection != 0)
			{
				animator.SetInteger ("Direction", 0);
				animator.speed = 1;
			}

			if (currentState == CharacterState.Active) 
			{
				// Stops falling speed on ground and rising speed at a ceiling, so neither keeps
				// building against a collision.
				if (IsGrounded && verticalSpeed.y < 0) 
				{
					verticalSpeed.y = 0;
				}

                if (charController.isHeaded && verticalSpeed.y > 0)
                {
                    verticalSpeed.y = 0;
                }
                //--------------------------UI input handling-----------------------------
                if (Input.GetKeyDown (KeyCode.Space) || inputDevice.Action1.WasPressed)
				{
					Jump();
				}
				if(inputDevice.Action1.WasPressed && FirePressed != null)
					FirePressed();
				if(inputDevice.Action1.WasReleased && FireReleased != null)
					FireReleased();

				
				
				// Walking keeps movement horizontal whatever the head pitch, while flying or water
				// lets the look direction steer up and down.
				if (!flyMode && ! mInWater) 
				{
					lookDir.y = 0;
					lookDir.Normalize();
				}

			} else {
				lookDir = -headTransform.forward;
			}
			#region INPUT MANAGER HANDLING

			if (InControlMaster.instance.ActiveInput == InControlMaster.InputMethod.Desktop)
			{
				_yaw += Input.GetAxisRaw("Mouse X") * MOUSE_SENSITIVITY;						
				_pitch += -Input.GetAxisRaw("Mouse Y") * MOUSE_SENSITIVITY;
			}
			if (InControlMaster.instance.ActiveInput == InControlMaster.InputMethod.Touch)
			{
				// Touch scales with frame time, except the device named TouchDevice, which uses a
				// fixed 10.
				float mult = Time.deltaTime*50;
				if(inputDevice.Name == "TouchDevice")
				{
					mult = 10;
				}

				float yawAdd = inputDevice.RightStick.X * (mult * MOUSE_SENSITIVITY);		
				_yaw += yawAdd;							
				float pitchAdd = -inputDevice.RightStick.Y * (mult *MOUSE_SENSITIVITY);
				_pitch += pitchAdd;
			}
			#endregion

			_yaw %= 360f;
			_pitch = Mathf.Clamp(_pitch, -85f, 85f);
			mainTransform.rotation = Quaternion.Euler(0.0f, _yaw, 0.0f);
			
			Vector3 dv = new Vector3(motion.x, 0, motion.z);
			float motionMag = dv.magnitude * speed;
			mLastJumpTest+=dt;

			// Needs a side hit from the last Move, ground contact, stick input and the timer.
			if ((cf & CollisionFlags.Sides) != 0 &&IsGrounded && motionMag > 0 && mLastJumpTest > mJumpCheckTimer	)
			{
				if (JumpPossible(dv))
				{
					// Only check for jump possibility when moving and grounded
					Vector3 deltaPos = mLastJumpPosition - transform.position;
					deltaPos.y = 0;
					if (deltaPos.magnitude <= mJumpThreshold)
					{
						Jump ();
					}

					mLastJumpPosition = transform.position;

					mLastJumpTest = 0;
				}
			}


				
			// C A L C U L A T E  H E A D B O B B I N G S T U F F
			motionMag = (transform.position - mLastPosition).magnitude; 
			if (! flyMode)
			{
				float currentWave = (float) System.Math.Sin (mHeadBobAngle);
				
				if (mHeadBobActive)
				{
					// π/2 per unit moved gives one full wave every 4 units. The sine's sign
					// changes at each half-wave, and each change plays one footstep panned by
					// ±0.3.
					mHeadBobAngle += Mathf.PI * 0.5f * motionMag;
					// The angle is in radians and wraps at a full turn, so the wave goes on smoothly.
					mHeadBobAngle %= 2 * Mathf.PI;
				}
				else
				{
					// set headbobbing back to its neutral angle
					mHeadBobAngle = 0;
				}
				int sign = System.Math.Sign(currentWave);
				if (sign != mLastHeadBobSign)
				{
					mLastHeadBobSign = sign;		
					float pitch = 1;
					string wSound = blockBelow.walkSound;
					if (! string.IsNullOrEmpty(wSound))
					{
						AudioObject audioObj = AudioController.Play (wSound);
						if (audioObj != null)
							audioObj.pan = sign*0.3f;
					}

				}
				mHeadBobOffset = mHeadBobAmount * currentWave; 
			}
			else
				mHeadBobOffset = 0;
		}

		

		
		// Steers by the head's look direction for forward and back and by the body's right for
		// strafing, then scales by speed and adds vertical speed.
		Vector3 dir = lookDir * motion.z + transform.right* motion.x;
		Vector3 moveVector = (dir* speed + verticalSpeed)*dt;
		if (IsGrounded)
			moveVector += Vector3.down * charController.skinWidth; // keep grounded on an descent

		mLastPosition = transform.position;
		cf = charController.Move (moveVector);

		// A fall below -100 puts the player back at height 100 with x and z kept.
		if (transform.position.y < -100) 
		{
			transform.position = new Vector3 (transform.position.x, 100, transform.position.z);
		}

	}

    private void LateUpdate()
    {
		// Runs after animation, so the pitch and bob offset override whatever the animator set on
		// the head.
		headTransform.localRotation = Quaternion.Euler(0, _pitch + 180, 180);
		headTransform.localPosition = initialHeadPosition + new Vector3(mHeadBobOffset, 0,0);
		bodyTransform.localRotation = Quaternion.identity;
    }

    public void Jump()
	{
		if (IsGrounded)
       		verticalSpeed = Vector3.up * 4;
	}




	/// <summary>
	/// Rounds to the player's block by truncation and adds 0.5 for the cell centre: (3.7, 5.2,
	/// -1.4) becomes (3.5, 6, -0.5). Returns true only if the block two up in the player's own cell
	/// and the blocks one and two up in the cell ahead are all non-colliders.
	/// </summary>
	private bool JumpPossible(Vector3 dir)
	{
		if (dir.magnitude < 0.01f)
			return false;

		Vector3 pos = transform.position;
		pos = new Vector3((int)pos.x, (int)pos.y + 0.5f, (int)pos.z);
		pos += Vector3.one * 0.5f;
		Debug.DrawLine (pos, pos+Vector3.up * 3);
		
		Vector3 normDir = dir.normalized;

		BlockTerrain terrain = charController.terrain;
		Chunk fromChunk = terrain.GetChunkByPos (pos);
		int blockId = fromChunk.GetBlock (pos + Vector3.up * 2);
		BlockBase blockAbove = terrain.materials.blockTypes [blockId];
		if (blockAbove.IsCollider)  // don't jump if there is a block above us.
			return false;


		// check if the block in front is a collider or inside geometry
		Chunk targetChunk = terrain.GetChunkByPos (pos + normDir);

		Debug.DrawLine (pos+normDir, pos+normDir+Vector3.up*0.2f);

		blockId = targetChunk.GetBlock (pos + normDir + Vector3.up* 2);
		BlockBase blockAway2 = terrain.materials.blockTypes [blockId];
		if (blockAway2.IsCollider) // don't jump if there is a collider / wall in front.
			return false;

		Debug.DrawLine (pos+normDir + Vector3.up  * 2, pos+normDir + Vector3.up  * 2.5f);

		blockId = targetChunk.GetBlock (pos + normDir + Vector3.up * 1);
		BlockBase blockAway1 = terrain.materials.blockTypes [blockId];
		if (blockAway1.IsCollider) // don't jump if the block in front is inside of geometry
			return false;
		
		Debug.DrawLine (pos+normDir + Vector3.up  * 1, pos+normDir + Vector3.up  * 1.5f);
		return true;
	}
}
