/// <summary>
/// Two toolbar placements: top as 0 and bottom as 1.
/// </summary>
public enum UniWebViewToolbarPosition
{
    Top = 0,
    Bottom = 1,
}
