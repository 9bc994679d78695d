using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// シェイプ情報
/// </summary>
[System.Serializable]
public class Shape {

	//----------------------------------------------------------------

	// シェイプID (主キー)
	public int			ShapeId;
	// 正方形
	public bool			IsSquare;
	// 処理マス
	public int			MaxProcessCount;
	// シェイプデータ (2n)
	public Vector2[]	List;
	// 並び順 
	public int[]		OrderNo;
}

/// <summary>
/// シェイプデータベース管理
/// </summary>
public class ShapeDatabase
{
	//----------------------------------------------------------------

	/// <summary>
	/// 構造体
	/// </summary>
	[System.Serializable]
	public class shapes
	{
		public Shape[] info;
	}
	
	//----------------------------------------------------------------

	/// <summary>
	/// シェイプデータテーブル
	/// </summary>
	private shapes shapeTable;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public ShapeDatabase()
	{
	}

	//----------------------------------------------------------------
	// Json
	//----------------------------------------------------------------

	/// <summary>
	/// JSONのセットアップ
	/// </summary>
	/// <param name="json">JSON文字列</param>
	public void SetupList( string json )
	{
		// シェイプデータベースにインポート.
		shapeTable = JsonUtility.FromJson<shapes>("{ \"info\": " + json + "}");

		setupList();
	}

	/// <summary>
	/// マスターデータベース情報設定
	/// </summary>
	/// <param name="response">マスターデータベース情報</param>
	public bool SetupList(WebApiManager.ApiMaster.Response response)
	{
		// A null or empty list returns false and keeps the previous table.
		if (response.m_shape != null && response.m_shape.Length > 0)
		{
			this.shapeTable = new shapes();
			// The response array is stored as it is, without being copied.
			shapeTable.info = response.m_shape;

			setupList();

			return true;
		}
		return false;
	}

	/// <summary>
	/// データベース登録
	/// </summary>
	private void setupList()
	{
		for( int i = 0; i < shapeTable.info.Length; i++ )
		{
		}
	}

	/// <summary>
	/// シェイプ取得
	/// </summary>
	/// <param name="id">シェイプID</param>
	public Shape GetShape( int id )
	{
		// Returns the first shape with a matching ShapeId, or null. Throws if no shape table has
		// been loaded yet.
		return System.Array.Find( shapeTable.info, (Shape c) => { return c.ShapeId == id; } );
	}
}
