/// <summary>
/// スキルの種類
/// </summary>
public enum ESkillType
{
    /// <summary>なし</summary>
    None = 0,

    /// <summary>消す</summary>
    Erase = 50,

    /// <summary>消して左になくす</summary>
    Erase_And_Blank_Left = 52,

    /// <summary>消して繰り返し</summary>
    Erase_Repeat,

    /// <summary>消して繰り返し(重複不可)</summary>
    Erase_Repeat_Singular_Overlap,

    /// <summary>戻す</summary>
    Erase_Restore = 60,

    /// <summary>消して生成をとめる</summary>
    Erase_Stop_Spawn,

    /// <summary>消して上になくす</summary>
    Erase_And_Blank_Up,

    /// <summary>消してずらす</summary>
    Erase_With_Drop,

    /// <summary>消して優先ピースで埋める</summary>
    Erase_Priority_Piece,

    /// <summary>消して埋める</summary>
    Erase_And_Populate,

    /// <summary>消して生成をずらす</summary>
    Erase_Stop_Spawn_AllOthers,

    /// <summary>敵ピースプール獲得+消して</summary>
    PoolEnemyPiece_Erase,

    /// <summary>敵ピース指定の場所に補充+消して</summary>
    AddEnemyPiece_Erase,

    /// <summary>範囲内のTimeを変更後消す</summary>
    Erase_Time_Increment,

    /// <summary>Area内の同色ピースを消す数を変更して消して繰り返し</summary>
    Erase_Count_Increment,

    /// <summary>消した色のピースをエリアに追加して消して繰り返し</summary>
    Erase_Area_Increment,

    /// <summary>TransferArea内のPieceをTargetPieceAreaに加えて消して繰り返し</summary>
    Erase_Add_From_OtherPieces,

    /// <summary>なるのみ</summary>
    Become_Target_Piece = 150,

    /// <summary>移して再ピック</summary>
    Transfer_RepickArea = 204,

    /// <summary>移してAのパネルをBへ</summary>
    TransferAreaA_TransferAreaB = 205,

    /// <summary>移して二回</summary>
    TransferAreaPanelTwice = 206,

    /// <summary>移して爆発</summary>
    TransferToPiece_ExplodePiece = 207,

    /// <summary>ポジション指定で移して消して配置</summary>
    TransferToPiece_TargetPieceArea = 208,

    /// <summary>ポジション指定で移して消して補充</summary>
    TransferToPiece_ChangePieceArea = 209,

    /// <summary>移して優先エリアかエリアで消して補充</summary>
    TransferToPiece_PriorityArea = 210,

    /// <summary>移して使ったエリア以外で消して補充。１パネルだけ利用可</summary>
    TransferToPiece_Erase_SingleUse = 211,

    /// <summary>移してジャミング他→自分</summary>
    TransferArea_JammerAndSelf_OtherToSelf = 212,

    /// <summary>移して消して補充</summary>
    TransferToPiece_EraseArea = 213,

    /// <summary>敵ピースプール獲得+移して消して</summary>
    PoolEnemyPiece_Transfer = 214,

    /// <summary>敵ピースの場所指定で補充+移して消して</summary>
    AddEnemyPiece_Transfer = 215,

    /// <summary>Area内の同色ピースを移す数を変更して移す</summary>
    Transfer_Count_Increment = 216,

    /// <summary>移してTextureAreaの同じパネルに変更して移す</summary>
    Transfer_Area_Increment = 217,

    /// <summary>移して消して補充。消すのにEraseAreaを利用する。使った分は複数回利用可</summary>
    TransferToPiece_EraseArea_Num = 218,

    /// <summary>移して、さらにAreaで一番大きな連結ピースへ移すを繰り返す</summary>
    Transfer_Count_Increment_Priority = 221,

    /// <summary>切替のみ</summary>
    Arrange_Lower_Change = 356,

    /// <summary>変更して落とす</summary>
    Change_Then_Lower = 357,

    /// <summary>移して下に落とす</summary>
    Transfer_Then_OrderToLower = 358,

    /// <summary>右から移して変更</summary>
    TransferLeft_Then_Change = 359,

    /// <summary>変更して上に引き上げ</summary>
    Change_Then_Raise = 360,

    /// <summary>攻撃力アップ</summary>
    Atk_Up = 450,

    /// <summary>リーダー以外にアップ</summary>
    Atk_Up_Leader,

    /// <summary>リーダーにアップ</summary>
    Atk_Up_Sub,

    /// <summary>ラッシュ時のみアップ</summary>
    Atk_Up_Other,

    /// <summary>敵HP回復無効状態に変更</summary>
    Heal_Enemy,

    /// <summary>麻痺状態に変更</summary>
    Paralyze_To_Enemy = 500,

    /// <summary>隣と戻す</summary>
    Destroy_Adjacent_Pieces = 550,

    /// <summary>戻す</summary>
    Destroy_Return_Pieces = 551,

    /// <summary>弾を生成する</summary>
    Shoot_Bullet = 600,

    /// <summary>画面を揺らす</summary>
    Shake_Screen = 901,

    /// <summary>リーダースキル切替</summary>
    Leader_Skill_Ban = 903,

    /// <summary>スキル使用取り消し</summary>
    Cancel_Player_Skill = 906,

    /// <summary>プラスの状態異常消去</summary>
    Remove_Positive_Buff = 907,

    /// <summary>スキル使用ゲージを変更</summary>
    Skill_Gauge_Change = 909,

    /// <summary>リーダースキルゲージ変更</summary>
    Skill_Gauge_Change_Leader = 910,

    /// <summary>サブスキルゲージ変更</summary>
    Skill_Gauge_Change_Sub = 911,

    /// <summary>空白方向に移動</summary>
    Move_Spaces = 913,

    /// <summary>スタンドのパワーアップ</summary>
    Boost_Stand = 914,

    /// <summary>指定パネルへテクスチャをつける</summary>
    Cover_With_Texture = 915,

    /// <summary>効果時間/秒(時の加速解除)</summary>
    Stop_Time_DIO = 920,

    /// <summary>効果指定ターン(時の加速解除2)</summary>
    Stop_Time_DIO_2 = 921,

    /// <summary>合計指定</summary>
    Stop_Time_ActiveMatch = 922,

    /// <summary>パネル情報Aのを情報Bにコピーする</summary>
    Copy_Panels_AtoB = 930,

    /// <summary>合計指定Skill不可</summary>
    Stop_Time_ActiveMatch_NoSkill = 932,

    /// <summary>合計指定Stand不可</summary>
    Stop_Time_ActiveMatch_NoStand = 933,
}
