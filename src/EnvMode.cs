/// <summary>
/// 環境建設モード
/// </summary>
public enum EnvMode
{
    /// <summary>
    /// Default is the only member and takes zero implicitly.
    /// </summary>
    Default,
}
