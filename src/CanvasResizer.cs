using UnityEngine;
using UnityEngine.UI;

/// <summary>Fits a CanvasScaler to the virtual screen size when the screen size changes.</summary>
public class CanvasResizer : MonoBehaviour
{
	private void Start()
	{
		UpdateScaler();
	}

	public void UpdateScaler()
	{
		CanvasScaler scaler = GetComponent<CanvasScaler>();
		if (scaler == null)
		{
			return;
		}
		scaler.referenceResolution = new Vector2(EngineConfig.VirtualGameWidth, EngineConfig.VirtualGameHeight);
		scaler.matchWidthOrHeight = EngineConfig.IsFixedHeight ? 1f : 0f;
	}
}
