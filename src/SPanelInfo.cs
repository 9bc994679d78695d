/// <summary>
/// Panel swap record used by skills
/// </summary>
public struct SPanelInfo
{
	public UI.PieceBase panel;
	public PuzzleChara chara;
	public PieceTypeData type;
}
