using System.Collections.Generic;

/// <summary>
/// Drag / flick direction on the board
/// </summary>
public enum EDragDir
{
	None,
	Up,
	Down,
	Left,
	Right
}

/// <summary>
/// Result of a flick over the board: the flicked piece, its direction and the pieces on its way
/// </summary>
public class FlickData
{
	public UI.PieceBase StartPiece;
	public EDragDir Dir;
	public List<UI.PieceBase> List = new List<UI.PieceBase>();
}
