/*
 * Holds the scene's lighting setup. Awake puts the effect and shadow flags into the default mode.
 * The Start coroutine waits for the engine before taking the Light on this object. Update writes
 * the ambient colour to the render settings each frame once master data is ready.
 */
using System.Collections;
using UnityEngine;

public class EnvironmentController : EngineBehaviour
{
	public Color AmbientLight = new Color( 0.5f, 0.5f, 0.5f, 1.0f );

	public Light ShadowLight;

	private EnvMode envMode;
	private bool usesScreenOverlayEffect;
	private bool usesTiltShiftEffect;
	private bool usesTownLight;
	private bool usesShadow;

	private float shadowBias = 0.4f;
	private float shadowNormalBias = 0.4f;
	private float shadowNearPlane = 10.0f;

	private Shader tiltShiftShader;

	[System.Serializable]
	public class TiltShiftParams
	{
		public float MaxBlurSize;
		public float BlurStrength;
		public float BlurNotEffectedArea;
		public float BlurGradationArea;
		public float BlurAreaOffset;
		public float HeightExtendScale;
	}

	public TiltShiftParams DefaultTiltShiftParams;
	public TiltShiftParams TitleTiltShiftParams;

	public EnvMode EnvMode { get { return this.envMode; } }
	public bool UsesShadow { get { return this.usesShadow; } }

	private TiltShiftParams tiltShiftParams;

	/// <summary>
	/// Only EnvMode.Default sets the flags and picks DefaultTiltShiftParams; any other value just
	/// records the mode and keeps the flags from before.
	/// </summary>
	public void SetEnvMode( EnvMode envMode, bool updateQuality )
	{
		this.envMode = envMode;
		switch( envMode )
		{
		case EnvMode.Default:
			this.usesScreenOverlayEffect = false;
			this.usesTiltShiftEffect = false;
			this.usesShadow = false;
			this.tiltShiftParams = this.DefaultTiltShiftParams;
			break;
		default:
			break;
		}
	}

	void Awake()
	{
		this.SetEnvMode( EnvMode.Default, false );
	}

	IEnumerator Start()
	{
		yield return new WaitUntil( () => Engine.IsInstanced ); // wait for Engine to be ready
		yield return new WaitUntil( () => Engine.HasSetup ); // wait for Engine to be ready

		MainCamera mainCamera = Engine.MainCamera;
		// Replaces any inspector-set ShadowLight with this object's Light component, which is null
		// if there is none.
		this.ShadowLight = this.GetComponent<Light>();
	}

	// Update is called once per frame
	void Update()
	{
		if( ! ResourceManager.IsMasterDataReady )
		{
			return;
		}

		Color ambientLight = this.AmbientLight;

		RenderSettings.ambientLight = ambientLight;
	}
}
