/*
 * Despite the names, the values are Unity GameObject layer numbers: SetSortingLayer assigns the
 * chosen layer to this object and to every descendant, inactive ones included.
 */
using UnityEngine;


public class SortingLayerSetter : EngineBehaviour
{
	public enum ESortingLayer
	{
		Default = 0,
		UI		= 5,
		UiFx	= 8,
	}


	public static bool IsUILayer(int layer) {
		return layer == (int)ESortingLayer.UI || layer == (int)ESortingLayer.UiFx;
	}

	public void SetSortingLayer(ESortingLayer layer) {
		int layerId = (int)layer;
		this.gameObject.layer = layerId;
		Transform[] ts = this.gameObject.GetComponentsInChildren<Transform>(true);
		for (int i = 0; i < ts.Length; i++) {
			ts[i].gameObject.layer = layerId;
		}
	}
}
