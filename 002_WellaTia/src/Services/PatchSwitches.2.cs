namespace WellaTia.Services;

internal static partial class PatchSwitches
{
    // 构造缩写
    private static PatchSpec T(string key, string group) => new(key, group, SwitchKind.Toggle);
    /// <summary>
    /// This is the only helper that sets File to Extra. These switches go to SwPatch.ini, are
    /// stored only as "0" or "1", and the EnableHsPatch master is recomputed from them on every
    /// write. Every other helper keeps the default main file.
    /// </summary>
    private static PatchSpec E(string key, string group) => new(key, group, SwitchKind.Toggle) { File = PatchFile.Extra };
    /// <summary>
    /// TryNormalize clamps values outside min..max. With allowZero, 0 is kept even though it is
    /// below min: ViewAllNames accepts 0 but turns -5 into 1.
    /// </summary>
    private static PatchSpec N(string key, string group, int min, int max, bool allowZero = false)
        => new(key, group, SwitchKind.Number) { Min = min, Max = max, AllowZero = allowZero };
    /// <summary>
    /// Options must match exactly; an unlisted value is rejected, not clamped. Every list below
    /// includes 0 as a legal value.
    /// </summary>
    private static PatchSpec C(string key, string group, params int[] options)
        => new(key, group, SwitchKind.Choice) { Options = options };
    /// <summary>
    /// Text specs live in section SV_CN of the main file and are stored in quotes. Blank input, or
    /// input missing mustContain, falls back to the default. The durability format requires "{", so
    /// text without a placeholder reverts.
    /// </summary>
    private static PatchSpec X(string key, string group, string fallback, string mustContain = "")
        => new(key, group, SwitchKind.Text) { Section = "SV_CN", Fallback = fallback, MustContain = mustContain };

    /// <summary>全部补丁。顺序 = 界面里的显示顺序。</summary>
    public static readonly PatchSpec[] All =
    [
        // ==================== 视野优化 ====================
        C("ModifyZoomLimit", "view", 0,1,2,3,4,5,6,7,8,9,10),
        T("ModifyZoomIndoor", "view"),
        N("ModifyZoomMax", "view", 1500, 15000),
        N("ModifyZoomMin", "view", 1, 1000),
        N("ModifyExtendSight", "view", 10000, 30000, allowZero: true),
        N("ViewAllNames", "view", 1, 20000, allowZero: true),
        T("EnableFSAA", "view"),
        C("SetSkyTime", "view", 0,1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16,17,18,19,20,21,22,23,24,25),
        T("DisableQuakeEffect", "view"),
        T("DisablePortraitEffect", "view"),
        T("IgnoreSimpleFrame", "view"),
        N("ScreenshotQuality", "view", 1, 100, allowZero: true),
        T("SnapshotLock", "view"),
        T("UseBitmapFonts", "view"),

        // ==================== 小地图优化 ====================
        T("ClearDungeonFog", "map"),
        T("ClearMinimapFog", "map"),
        T("AllowMinimapZoom", "map"),
        T("ShowAllEnemies", "map"),
        T("ShowLastPosition", "map"),
        E("ClearDungeonMapFog", "map"),

        // ==================== 战斗优化 ====================
        T("ShowNegativeHP", "fight"),
        T("ShowBossField", "fight"),
        T("MonsterLabel", "fight"),
        T("OneClickRevive", "fight"),
        T("CancelLanceCounter", "fight"),
        C("RangedAttackSwap", "fight", 0, 21001, 21002, 21004, 21006, 21007, 21009, 21012, 22011),
        T("ElfMovingAimLagFix", "fight"),
        T("GolemRangeFix", "fight"),
        T("SummonLaggingFix", "fight"),
        C("TargetFix", "fight", 0,1,2,3),
        E("ShowCombatPower", "fight"),
        E("DisableCombatPenaltyNotice", "fight"),
        T("ShowCustomCombatScript", "fight"),
        X("CombatScriptBoss", "fight", "BOSS级 "),
        X("CombatScriptAwful", "fight", "非常强悍的 "),
        X("CombatScriptStrong", "fight", "强敌的 "),
        X("CombatScriptWeak", "fight", "弱小的 "),
        X("CombatScriptWeakest", "fight", "非常弱小的 "),

        // ==================== 物品信息优化 ====================
        T("EnableNameColoring", "ui"),
        T("ShowItemPrice", "ui"),
        C("ShowItemDetail", "ui", 0,1,2),
        E("ShowItemIdAndOtherInfo", "ui"),
        T("ShowTrueDurability", "ui"),
        X("ShowTrueDurabilityFormat", "ui", "耐久力 {1}/{3} ({0}/{2})", mustContain: "{"),
        T("ShowTrueFoodQuality", "ui"),
        C("RemoveItemDesc", "ui", 0,1,2,3),

        // ==================== 界面优化 ====================
        T("HotkeyBarFix", "ui"),
        T("InterfaceWhileDead", "ui"),
        T("InframeWinPSV", "ui"),
        T("EnableSelfRightClick", "ui"),
        T("MinuteClock", "ui"),
        T("ShowScrapbook", "ui"),
        E("ShowUnknownQuestObjectives", "ui"),
        C("DevCatTitle", "ui", 0,1,2,3,4),

        // ==================== 方便玩家的项 ====================
        T("RemoveLoginDelay", "handy"),
        T("ViewNPCEquipage", "handy"),
        T("TalkToUnequippedEgo", "handy"),
        T("EnterRemoteShop", "handy"),
        T("EnterRemoteBoard", "handy"),
        T("ReadFarSign", "handy"),
        T("DisableLandLimit", "handy"),
        T("ZeroHeightFly", "handy"),
        T("NaoSoon", "handy"),
        E("SpeedUpNPCText", "handy"),
        T("DisableCookingNoise", "handy"),
        T("AutoProductionFix", "handy"),
        T("DivideFix", "handy"),
        T("SketchFix", "handy"),
        T("PartnerTalkingFix", "handy"),
        C("SkipCutsceneAtOnce", "handy", 0,1,2,3),
        C("UnlimitedSign", "handy", 0,1,2,3),
        T("MoveToSameChannel", "handy"),
        T("DisableChMoveDesc", "handy"),
        E("DisableChannelChangeNotice", "handy"),
        T("DiscontinueWhileEvent", "handy"),
        E("FastMount", "handy"),
        E("DisablePetSummonWd", "handy"),
        E("FastItemDrop", "handy"),
        E("SortingCDReduced", "handy"),
        T("SSMenuToAdvertise", "handy"),

        // ==================== 窗口优化 ====================
        T("ResizeLock", "win"),
        E("DisableAltEnter", "win"),

        // ==================== 静音补丁 ====================
        T("SampleMute", "sound"),
        T("StreamMute", "sound"),
        T("PSGMute", "sound"),
        T("EnvironmentMute", "sound"),

        // ==================== 其他项 ====================
        T("DisableRatingScreen", "other"),
        T("TCPNoDelay", "other"),
        N("CPUUsageFix", "other", 1, 16, allowZero: true),
    ];
}
