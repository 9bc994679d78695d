/// <summary>
/// 通信エラー時の対応
/// </summary>
public enum WebApiReact
{
    /// <summary>
    /// None is zero and Default is 3, so an unset field reads as None, not Default.
    /// </summary>
    None = 0,
    PopupDialog = 1,
    Retry = 2,
    Default = 3,
}
