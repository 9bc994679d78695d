/*
 * Drives the main camera by easing current values toward desired ones. The Set…Camera methods
 * choose a mode and fill the desired values. LateUpdate blends toward them at a frame-rate
 * independent rate and calls UpdateMatrix, which places the transform for the mode and rebuilds
 * the projection for the screen's virtual height. In Animation mode an Animation component moves
 * the transform and UpdateMatrix reads it back. SetToDefault, run from Start, fills both sets from
 * the Default fields so blending does not start from zero.
 */
using UnityEngine;

public class MainCamera : EngineBehaviour
{
	public enum Mode
	{
		Target, TargetMove, Rotation, Animation
	}

	public Vector3 DefaultPosition = new Vector3( 0, 20, -47.5f );
	public Quaternion DefaultRotation = Quaternion.LookRotation( new Vector3( 0, 0, 1 ) );
	public Vector3 DefaultLookAt = new Vector3( 0, 20, 0 );
	public float DefaultDistance = 47.5f;
	public float DefaultFOV = 60.0f;
	public float DefaultNearClipPlane = 0.3f;
	public float DefaultFarClipPlane = 1000.0f;
	public float InterpRate = 0.025f;

	public Mode CameraMode;
	public Camera Camera
	{
		get;
		private set;
	}
	public Transform Transform
	{
		get;
		private set;
	}

	public float CameraPivotY;

	private Vector3 desiredPosition;
	private Quaternion desiredRotation;
	private Vector3 desiredLookAt;
	private float desiredDistance;
	private float desiredFOV;

	public Vector3 CurrentPosition;
	public Quaternion CurrentRotation;
	public Vector3 CurrentLookAt;
	public float CurrentDistance;
	public float CurrentFOV;

	private Animation Animation;
	private string animClipName;

	public float NearClipPlane;
	public float FarClipPlane;

	/// <summary>
	/// Snaps the current values to the desired ones, skipping the blend; clip planes are left as
	/// they are.
	/// </summary>
	public void Reset()
	{
		this.CurrentPosition = this.desiredPosition;
		this.CurrentRotation = this.desiredRotation;
		this.CurrentLookAt = this.desiredLookAt;
		this.CurrentDistance = this.desiredDistance;
		this.CurrentFOV = this.desiredFOV;
	}

	public void SetFieldOfView( float view )
	{
		this.desiredFOV = view;
	}

	/// <summary>
	/// In this mode UpdateMatrix uses the blended position directly rather than deriving it from a
	/// look-at point.
	/// </summary>
	public void SetRotationCamera( Vector3 position, Quaternion rotation )
	{
		this.CameraMode = Mode.Rotation;
		this.desiredPosition = position;
		this.desiredRotation = rotation;
		this.desiredDistance = 100f;
	}

	/// <summary>
	/// UpdateMatrix derives the position from look-at, rotation and distance, so no position is set
	/// here.
	/// </summary>
	public void SetTargetCamera( Vector3 lookAt, Quaternion rotation, float distance )
	{
		this.CameraMode = Mode.Target;
		this.desiredRotation = rotation;
		this.desiredLookAt = lookAt;
		this.desiredDistance = distance;
	}

	public void SetTargetMoveCamera( Vector3 position, Vector3 lookAt, Quaternion rotation, float distance )
	{
		this.CameraMode = Mode.TargetMove;
		this.desiredPosition = position;
		this.desiredRotation = rotation;
		this.desiredLookAt = lookAt;
		this.desiredDistance = distance;
	}

	/// <summary>
	/// Copies the named clip onto this object's own Animation component, adding the component if
	/// missing and first removing the clip added by the last call, then plays it at once; a null
	/// anim or a missing clip leaves everything unchanged.
	/// </summary>
	public void SetCameraAnimation( UnityEngine.Animation anim, string animName )
	{
		if( anim == null || anim.GetClip( animName ) == null )
		{
			return;
		}

		this.CameraMode = Mode.Animation;
		this.Animation = anim;

		Animation animation = this.gameObject.GetComponent<Animation>();
		if( animation == null )
		{
			animation = this.gameObject.AddComponent<Animation>();
		}

		if( animation.GetClip( this.animClipName ) != null )
		{
			animation.RemoveClip( this.animClipName );
		}
		
		this.animClipName = animName;
		animation.AddClip( anim.GetClip( this.animClipName ), this.animClipName );
		animation.PlayQueued( animName, QueueMode.PlayNow );
	}

	public void SetCameraAnimation( AnimationClip anim, string animName )
	{
		if( anim == null )
		{
			return;
		}

		this.CameraMode = Mode.Animation;

		Animation animation = this.gameObject.GetComponent<Animation>();
		if( animation == null )
		{
			animation = this.gameObject.AddComponent<Animation>();
		}

		if( animation.GetClip( this.animClipName ) != null )
		{
			animation.RemoveClip( this.animClipName );
		}

		this.animClipName = animName;
		animation.AddClip( anim, this.animClipName );
		animation.PlayQueued( this.animClipName, QueueMode.PlayNow );
	}

	public void UpdateMatrix()
	{
		switch( this.CameraMode )
		{
		case Mode.Target:
			// Example: with DefaultRotation facing +z, look-at (0, 20, 0) and distance 47.5, the
			// position is (0, 20, -47.5), which matches DefaultPosition.
			Vector3 d = this.CurrentRotation * Vector3.forward;
			this.CurrentPosition = this.CurrentLookAt - d * this.CurrentDistance;
			break;
		case Mode.Animation:
			// Reads back what the animation wrote so the assignments below do not overwrite it.
			this.CurrentPosition = this.transform.position;
			this.CurrentRotation = this.transform.rotation;
			break;
		default:
			break;
		}

		this.transform.position = this.CurrentPosition;
		this.transform.rotation = this.CurrentRotation;

		// * magnification
		float virtualGameHeight = EngineConfig.VirtualGameHeight;
		float screenHeight = Engine.ScreenManager.VirtualGameHeight;
		float MagX = screenHeight / virtualGameHeight;

		// calculate matricies
		float invMagX = 1.0f / MagX;
		// CameraPivotY picks which horizontal line stays fixed when the image is scaled: 0 gives
		// pivotY 1 and keeps the bottom edge (normalized y = -1), 0.5 keeps the centre, 1 keeps
		// the top. Example: MagX 2 gives invMagX 0.5 and, with pivotY 1, diffY -0.5, so y = -1
		// maps to 0.5 * -1 - 0.5 = -1.
		float pivotY = 1f - ( this.CameraPivotY * 2.0f );
		float diffY = ( 1f - MagX ) * pivotY * invMagX;

		this.Camera.rect = Engine.ScreenManager.ViewportRect;
		this.Camera.nearClipPlane = NearClipPlane;
		this.Camera.farClipPlane = FarClipPlane;
		// Resetting first lets fieldOfView rebuild a plain projection, so the scale below is
		// applied once rather than compounding every frame.
		this.Camera.ResetProjectionMatrix();
		this.Camera.fieldOfView = (float)this.CurrentFOV;
		Matrix4x4 origProjectionMatrix = this.Camera.projectionMatrix;
		Vector3 translate = new Vector3( ( 0.0f ), diffY, 0.0f );
		Vector3 scale = new Vector3( invMagX, invMagX, 1.0f );
		Matrix4x4 mat = Matrix4x4.TRS( translate, Quaternion.identity, scale );
		this.Camera.projectionMatrix = mat * origProjectionMatrix;
	}

	void Awake()
	{
		this.Camera = this.GetComponent<Camera>();
		this.Transform = this.GetComponent<Transform>();
	}

	void Start()
	{
		this.SetToDefault();
	}

	public void SetToDefault()
	{
		this.CurrentPosition = this.desiredPosition = this.DefaultPosition;
		this.CurrentRotation = this.desiredRotation = this.DefaultRotation;
		this.CurrentLookAt = this.desiredLookAt = this.DefaultLookAt;
		this.CurrentDistance = this.desiredDistance = this.DefaultDistance;
		this.CurrentFOV = this.desiredFOV = this.DefaultFOV;
		this.NearClipPlane = DefaultNearClipPlane;
		this.FarClipPlane = DefaultFarClipPlane;
	}

	public void LateUpdate()
	{
		// Turns InterpRate, a blend fraction per 1/60-second frame, into one for the actual frame
		// time. Example: InterpRate 0.025 and a 1/30-second frame give 1 - 0.975^2 = 0.049375.
		float LerpRate = 1.0f - Mathf.Pow( 1.0f - this.InterpRate, Engine.GameDeltaTime / 0.0166666675f );
		if( this.CameraMode != Mode.Animation )
		{
			this.CurrentPosition = Vector3.Lerp( this.CurrentPosition, this.desiredPosition, LerpRate );
			this.CurrentLookAt = Vector3.Lerp( this.CurrentLookAt, this.desiredLookAt, LerpRate );
			this.CurrentRotation = Quaternion.Slerp( this.CurrentRotation, this.desiredRotation, LerpRate );
			this.CurrentDistance = Mathf.Lerp( this.CurrentDistance, this.desiredDistance, LerpRate );
		}
		this.CurrentFOV = Mathf.Lerp( this.CurrentFOV, this.desiredFOV, LerpRate );

		this.UpdateMatrix();
	}

	public void SetActiveCamera( bool enable )
	{
		Engine.DisableMainCamera = !enable;
		this.Camera.enabled = enable;
		this.enabled = enable;
	}
}
