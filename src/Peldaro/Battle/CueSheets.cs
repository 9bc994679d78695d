/*
 * Declares sound cue identifiers as separate Cue enums, one per namespace: shared sheets for
 * battle, built-in, common and home sounds, plus one sheet per character. Each member's value
 * repeats the number in its name, so SE_0510_CharaLanding is 510. Sound effects use small numbers,
 * and music uses 100000 plus its track number. Because every enum is named Cue, callers choose a
 * sheet by namespace, and the same integer can name different sounds in different sheets.
 */
namespace Peldaro.Battle
{
    /// <summary>
    /// Battle effects fill 510 to 1080 with gaps, and those gaps hold other sheets' cues, such as
    /// 570 in Common. As a result, no two cues in the four shared sheets share a number.
    /// </summary>
    public enum Cue
    {
        /// <summary>
        /// Battle numbers mostly step by 10, with 835, 841 to 843 and 1015 placed between those
        /// steps.
        /// </summary>
        SE_0510_CharaLanding = 510,
        SE_0520_Ready = 520,
        SE_0530_Start = 530,
        SE_0540_CountDown = 540,
        SE_0550_BeatDown = 550,
        SE_0560_Timeup = 560,
        SE_0580_Win = 580,
        SE_0590_Lose = 590,
        SE_0800_PieceLanding = 800,
        SE_0810_Fold1 = 810,
        SE_0820_Fold2 = 820,
        SE_0830_Erase = 830,
        SE_0835_Damage = 835,
        SE_0840_SkillErace = 840,
        SE_0841_SkillStart = 841,
        SE_0842_SkillHitMulti = 842,
        SE_0843_SkillHitSingle = 843,
        SE_0860_Bomb = 860,
        SE_0870_Recovery = 870,
        SE_0880_Change = 880,
        SE_0890_PieceAppear = 890,
        SE_0900_Jamming1 = 900,
        SE_0910_Jamming2 = 910,
        SE_0920_PiecePowerUp = 920,
        SE_0930_SkillOK = 930,
        SE_0940_StandUpTimeStart = 940,
        SE_0950_StandUp = 950,
        SE_0960_SizeUp1 = 960,
        SE_0970_SizeUp2 = 970,
        SE_0980_SizeUp3 = 980,
        SE_0990_StandAppear = 990,
        SE_1000_StandShoot = 1000,
        SE_1010_StandCharge = 1010,
        SE_1015_StandUpFinishMotion = 1015,
        SE_1020_StandUpFinish = 1020,
        SE_1030_RushTimeStart = 1030,
        SE_1040_RushLoop = 1040,
        SE_1050_RushHit = 1050,
        SE_1060_RushTimeFinish = 1060,
        SE_1070_LastBonus = 1070,
        SE_1080_Warning = 1080,
        /// <summary>
        /// Music values are 100000 plus the track number in the name, so BGM_05_Battle is 100005.
        /// Track numbers 1 to 11 are spread over the shared sheets with no repeats, and Battle
        /// holds tracks 5 to 9.
        /// </summary>
        BGM_05_Battle = 100005,
        BGM_06_BattleHurry = 100006,
        BGM_07_BattleOverKill = 100007,
        BGM_08_Battle2 = 100008,
        BGM_09_BattleBoss = 100009,
    }
}

namespace Peldaro.BuiltIn
{
    /// <summary>
    /// Built-in effects use 10 to 200, interleaved with Common's 70 and 80, and the sheet also
    /// holds music tracks 1 and 2.
    /// </summary>
    public enum Cue
    {
        /// <summary>
        /// OK and OK2 are 10 and 20, the lowest cue values in the shared sheets.
        /// </summary>
        SE_0010_OK = 10,
        SE_0020_OK2 = 20,
        SE_0030_Cancel = 30,
        SE_0040_Buzzer = 40,
        SE_0050_Open = 50,
        SE_0060_Close = 60,
        SE_0090_SlideUI = 90,
        SE_0195_TitleChara = 195,
        SE_0200_LogoMotion = 200,
        /// <summary>
        /// Music keeps the same 100000 offset as in every other sheet, so BGM_01_Title is 100001.
        /// </summary>
        BGM_01_Title = 100001,
        BGM_02_Main = 100002,
    }
}

namespace Peldaro.Chara10010000
{
    /// <summary>
    /// Each character sheet declares SE_Skill as 10000, above every shared effect value, so only
    /// the namespace tells two characters' skill sounds apart.
    /// </summary>
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara10020000
{
    public enum Cue
    {
        /// <summary>
        /// Same value as every other character sheet's SE_Skill.
        /// </summary>
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara10050000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara10070000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara10090000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara10160000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara20010000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara20040000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara20050000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara20100000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara20110000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara20120000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara20130000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30010000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30040000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30050000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30070000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30130000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30160000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30220000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30260000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30310000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30320000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara30350000
{
    public enum Cue
    {
        SE_Skill = 10000,
        /// <summary>
        /// This sheet adds SE_Skill_end at 10002, skipping 10001.
        /// </summary>
        SE_Skill_end = 10002,
    }
}

namespace Peldaro.Chara40010000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40020000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40030000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40040000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40050000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40060000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40070000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40080000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40100000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40140000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40160000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40170000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara40300000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara50010000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara50020000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara50040000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara50060000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara50070000
{
    public enum Cue
    {
        /// <summary>
        /// This sheet adds two effect cues at 2000 and 2001, below SE_Skill and above every shared
        /// effect value.
        /// </summary>
        SE_2000_EffReplay1 = 2000,
        SE_2001_EffReplay2 = 2001,
        /// <summary>
        /// SE_Skill keeps 10000 here, as in every character sheet shown.
        /// </summary>
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara50090000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara50290000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Chara50300000
{
    public enum Cue
    {
        SE_Skill = 10000,
    }
}

namespace Peldaro.Common
{
    /// <summary>
    /// Common cues span 70 to 1540 and supply the result music, tracks 4 and 10.
    /// </summary>
    public enum Cue
    {
        SE_0070_Toggle = 70,
        SE_0080_Swap = 80,
        SE_0100_ImportantInfo = 100,
        SE_0110_LogInStamp = 110,
        SE_0120_CountUp_1 = 120,
        SE_0130_GainExp = 130,
        SE_0140_LvUp = 140,
        SE_0150_Happy = 150,
        SE_0160_ReceivePresent = 160,
        SE_0170_VeryHappy = 170,
        SE_0180_MansionLvUp = 180,
        SE_0190_EventBeginning = 190,
        /// <summary>
        /// The value 570 falls inside Battle's range, but Battle leaves it free, so the number
        /// stays unique.
        /// </summary>
        SE_0570_EnemyBang = 570,
        SE_1200_CharaMotion = 1200,
        SE_1210_TalkCutIn1 = 1210,
        SE_1220_TalkCutIn2 = 1220,
        SE_1230_TalkCutIn3 = 1230,
        SE_1270_Favorite = 1270,
        SE_1280_GetHeart = 1280,
        SE_1290_Attention = 1290,
        /// <summary>
        /// Voice cues step by 10 from 1500 to 1540, one per numbered voice.
        /// </summary>
        SE_1500_Voice001 = 1500,
        SE_1510_Voice002 = 1510,
        SE_1520_Voice003 = 1520,
        SE_1530_Voice004 = 1530,
        SE_1540_Voice005 = 1540,
        BGM_04_Result = 100004,
        BGM_10_ResultLose = 100010,
    }
}

namespace Peldaro.Home
{
    /// <summary>
    /// SE_0260_CharaGet and its Silver and Gold variants take the consecutive values 260, 261 and
    /// 262.
    /// </summary>
    public enum Cue
    {
        SE_0210_OpCutScene = 210,
        SE_0220_GashaDemoOpen = 220,
        SE_0230_GashaDemoCut = 230,
        SE_0250_GashaSkillLvUp = 250,
        SE_0260_CharaGet = 260,
        SE_0261_CharaGetSilver = 261,
        SE_0262_CharaGetGold = 262,
        SE_0270_PickUpCharaGet = 270,
        SE_0280_SkillLvUp = 280,
        SE_0500_CharaJumping = 500,
        SE_1240_PhotoButton = 1240,
        SE_1250_Placement = 1250,
        SE_1260_Buy = 1260,
        /// <summary>
        /// Home holds music tracks 3 and 11.
        /// </summary>
        BGM_03_Gasha = 100003,
        BGM_11_PremiumFloor = 100011,
    }
}
