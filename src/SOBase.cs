/*
 * A ScriptableObject base whose subclasses override BaseData; GetData casts it and yields null on
 * a type mismatch.
 */
using UnityEngine;

//このクラスをデータベースを管理するSOとして使用する
public class SOBase : ScriptableObject
{
	public virtual object BaseData {
		get {
			return null;
		}
	}

	public T GetData<T>()where T : class {
		var data = this.BaseData as T;
		return data;
	}
}
