/*
 * Declares the serializable records for gachas and their prizes, both keyed by an Id inherited
 * from GachaId, plus GachaKindInfo, which describes one pull choice by its kind and count.
 * GachaDatabase fills these objects from master data and later changes RemainCount, u_gasha, costs
 * and Remain in place.
 */
using System;

[Serializable]
public class GachaId {
	public int Id;

	/// <summary>
	/// The parameterless constructor is for subclasses, which then assign Id directly.
	/// </summary>
	protected GachaId() {}

	public GachaId(int id) {
		this.Id = id;
	}
}

[Serializable]
public class GachaConsumeTicket {

	// id
	public int Id;
	// 単発
	public int Num;
	// 10連
	public int Num10;
}

[Serializable]
public class GachaInfo : GachaId {
	public string Name;				// ガチャ名

	public GachaType Type;           // ガチャタイプ

	public long StartTime;           // 抽選開始時間

	public long EndTime;             // 抽選終了時間

	public int Coin;                 // コイン金額 (単発)

	public int Coin10;               // コイン金額 (10連)

	public int Dia;                  // ダイア金額 (単発)

	public int Dia10;                // ダイア金額 (10連)

	public int PaidDia;              // 有償ダイア金額 (単発)

	public int PaidDia10;            // 有償ダイア金額 (10連)

	public GachaConsumeTicket Ticket1; // ガチャチケット1

	public GachaConsumeTicket Ticket2; // ガチャチケット2

	public int[] Odds;

	public int RewardIdBox;          // 報酬id

	public int RewardId10;           // 報酬id

	public int LimitCount;           // 回数制限

	public int RemainCount;          // 残り回数

	public int LoopCount;

	public string NewsUrl;

	public string MovieUrl;

	public string BannerFile;

	public UnityEngine.Texture BannerTexture;

	// ガシャのステップ回数(U_Gachaデータを取得した時しか更新されない)
	public WebApiManager.U_Gasha u_gasha;

	public string MovieURL
	{
		get
		{
			// An empty URL is reported as null, so callers need only a null check.
			return !string.IsNullOrEmpty( this.MovieUrl ) ? this.MovieUrl : null;
		}
	}
}

[Serializable]
public class PrizeInfo : GachaId {

	// ピックフラグ
	public bool PickupFlag;

	// 報酬種別
	public PrizeGroup Group;

	// 報酬キャラID
	public ulong UnitId;

	// boxID
	public int BoxId;

	// ステップID
	public int StepId;

	// 必ず取れるフラグ
	public bool IsFixed;

	// 提供量
	public int Num;

	// 在庫
	public int Remain;
    public ulong order;
	public float rate;
    public bool boxget;
}


public class GachaKindInfo {

	public GachaKind kind;

	public int num;

	public int id; // チュートリアルガチャは報酬IDが入ったりする

	/// <summary>
	/// This constructor leaves id at 0.
	/// </summary>
	public GachaKindInfo( GachaKind kind, int num ) {
		this.kind = kind;
		this.num = num;
	}

	public GachaKindInfo( GachaKind kind, int num, int id ) {
		this.kind = kind;
		this.num = num;
		this.id = id;
	}

	public bool IsPaidDia {
		get {
			// True for both the single and the ten-pull paid diamond kinds.
			return ( this.kind == GachaKind.PaidDia ||
					 this.kind == GachaKind.PaidDia10 );
		}
	}

	public bool IsGasha10 {
		// True for the four ten-pull kinds; every other kind is false.
		get {
			return ( this.kind == GachaKind.Coin10 ||
					 this.kind == GachaKind.Dia10 ||
					 this.kind == GachaKind.PaidDia10 ||
					 this.kind == GachaKind.Ticket10 );
		}
	}

}
