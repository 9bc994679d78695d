/*
 * Counters for one battle, filled while it runs. The Add methods each keep a tally per key,
 * creating an entry with count 0 the first time a key is seen and then incrementing it.
 */
using System.Collections.Generic;

/// <summary>
/// Result record of one puzzle battle
/// </summary>
public class BattleResultData
{
	public bool IsVictory;
	public bool IsRetire;
	public ulong Score;
	public int CoinGain;
	public int CoinPrev;
	public float CoinBoostRate;
	public int PointGain;
	public int PointPrev;
	public int RushCoin;
	public float RemainingEnemyHPRate;

	public ulong[] CharaIds;
	public ulong[] CharaExpPrev;
	public ulong[] CharaExpGain;
	public int[] CharaPopList;

	public int MainSkillCount;
	public int SubSkillCount;
	public int FeverCount;
	public bool EnteredRush;
	public int MaxCombo;
	public int TotalCobmo;
	public int TotalPopCount;
	public int BombPopCount;
	public int MainPopCount;
	public int SubPopCount;
	public int CharaPopCount;

	public List<WebApiManager.ChainInfo> ChainInfo = new List<WebApiManager.ChainInfo>();
	public List<WebApiManager.ShapeBonusInfo> ShapeInfo = new List<WebApiManager.ShapeBonusInfo>();
	public List<WebApiManager.CreateBlockList> SizePopCount = new List<WebApiManager.CreateBlockList>();
	public Dictionary<int, int> PiecePopList = new Dictionary<int, int>();
	public Dictionary<int, int> PieceCategoryPopList = new Dictionary<int, int>();

	public void AddChain(int num)
	{
		// Linear search, so there is at most one entry per chain number; AddChain(3) twice leaves
		// one entry with num 3 and count 2.
		var info = ChainInfo.Find(c => c.num == num);
		if (info == null)
		{
			info = new WebApiManager.ChainInfo { num = num };
			ChainInfo.Add(info);
		}
		info.count++;
	}

	public void AddShape(int shapeId)
	{
		var info = ShapeInfo.Find(c => c.shape_Id == shapeId);
		if (info == null)
		{
			info = new WebApiManager.ShapeBonusInfo { shape_Id = shapeId };
			ShapeInfo.Add(info);
		}
		info.count++;
	}

	public void AddSize(int size)
	{
		var info = SizePopCount.Find(c => c.size == size);
		if (info == null)
		{
			info = new WebApiManager.CreateBlockList { size = size };
			SizePopCount.Add(info);
		}
		info.count++;
	}

	public void AddPiece(PieceTypeData data)
	{
		// A null piece type is ignored.
		if (data == null)
			return;
		int count;
		// TryGetValue leaves count at 0 for a new key, so the first call stores 1; each call
		// counts the piece both by type id and by category.
		PiecePopList.TryGetValue(data.PieceTypeId, out count);
		PiecePopList[data.PieceTypeId] = count + 1;
		PieceCategoryPopList.TryGetValue((int)data.PieceCategory, out count);
		PieceCategoryPopList[(int)data.PieceCategory] = count + 1;
	}
}
