/// <summary>
/// ガチャ種類
/// </summary>
public enum GachaType
{
    /// <summary>確定ガチャ</summary>
    Debug,
    /// <summary>通常ガチャ</summary>
    Normal,
    /// <summary>プレミアムガチャ</summary>
    Premium,
    /// <summary>ボックスガチャ</summary>
    Box,
    /// <summary>チュートリアルガチャ</summary>
    Tutorial,
    /// <summary>ステップアップガチャ</summary>
    StepUp,
}
