using UnityEngine;

/// <summary>
/// Time and place of a scheduled skill effect
/// </summary>
public struct STimePlace
{
	public float time;
	public Vector3 place;
}
