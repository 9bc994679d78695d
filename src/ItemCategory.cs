/// <summary>
/// アイテムカテゴリ
/// </summary>
public enum ItemCategory
{
    Wallpaper = 0,
    Ceiling = 1,
    Wall = 2,
    FloorL = 3,
    FloorS = 4,
    Special = 5,
    /// <summary>
    /// All is 6, placed after every concrete category from 0 to 5.
    /// </summary>
    All = 6,
}
