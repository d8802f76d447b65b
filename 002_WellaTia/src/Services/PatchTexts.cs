/*
 * Keeps a four-language table of text for configurable switches, merges it into the per-language
 * word dictionaries, and looks up a switch's name, description and option labels from them. AddTo
 * copies every row of Rows into the zh, en, ja and ko dictionaries. Name, Detail and OptionLabel
 * can find these entries only after AddTo has run. Each lookup builds its key from "sw_" plus
 * spec.Key. OptionLabel tries a chain of keys in a fixed order, and the last step falls back to
 * the bare number. Rows is private, and AddTo is the only member that reads it.
 */
using System;
using System.Collections.Generic;

namespace WellaTia.Services
{
    /// <summary>
    /// 开关的名字、说明和选项标签——sw_XX 这一组词条，四种语言各一份。
    ///
    /// 除了每个开关自己的词条，这儿还有两条通用的选项标签：
    /// 　　• “关闭”：选项值是 0、又没有单独写这一项时用它。
    /// 　　• “两种都开”：选项组是 0～3 四项、末项 3 没有单独写标签时用它。
    /// 有 sw_XX_n 这种带 {0} 的格式句时，选项值填进格式句里显示。
    /// 用得着它们的只有这张开关表，所以单独拎出来、合进语言自带的词语里。
    /// </summary>
    internal static class PatchTexts
    {
        /// <summary>把开关自己的词条并进语言自带词语；之后 I18n.T 和 I18n.Find 就能读到它们。</summary>
        public static void AddTo(Dictionary<string, string> zh, Dictionary<string, string> en,
                                 Dictionary<string, string> ja, Dictionary<string, string> ko)
        {
            // Each row is taken apart by position: k is the ID, and a, b, c and d are the Chinese,
            // English, Japanese and Korean texts, in the order the comment above Rows gives. If
            // the element order changed, one language's text would land in another language's
            // dictionary without any error. The tuple type fixes five strings, so a row can't
            // leave out a language, although it can hold an empty string.
            foreach (var (k, a, b, c, d) in Rows)
            {
                // The code assigns through the indexer instead of calling Add. A key already in a
                // language dictionary is overwritten with this row's text and no exception is
                // thrown. If the same ID appeared twice in Rows, the later row would win. Calling
                // AddTo again with the same dictionaries just writes the same values again.
                zh[k] = a;
                en[k] = b;
                ja[k] = c;
                // All four dictionaries get the same key set from Rows. After this loop, a switch
                // has an entry in every language exactly when it has one in any of them.
                ko[k] = d;
            }
        }

        /// <summary>开关在界面上的名字。</summary>
        public static string Name(PatchSpec spec) => I18n.T("sw_" + spec.Key);

        /// <summary>开关的说明；没有写说明就留空。</summary>
        public static string Detail(PatchSpec spec)
            => I18n.Find("sw_" + spec.Key + "_d") ?? "";

        /// <summary>一个选项的标签。sw_XX_选项值 优先；值是 0 时落到“关闭”；有 sw_XX_n 格式句时把值填进去；
        /// 选项组是四项、末项是 3 且值正是末项时，落到“两种都开”；都不是就显示数值本身。</summary>
        public static string OptionLabel(PatchSpec spec, int value)
        {
            // The per-value key is checked first, so an explicit label beats every fallback below.
            // That includes value 0: sw_RangedAttackSwap_0 gives "No change" instead of the shared
            // "Off". It also includes values that a template would otherwise format: for sky time,
            // value 25 finds sw_SetSkyTime_25 ("Brighten nights only") instead of becoming "Fixed
            // at 25:00". A null result from Find is treated as "no such entry", the same way
            // Detail treats it.
            var text = I18n.Find($"sw_{spec.Key}_{value}");
            if (text != null)
                return text;
            // Zero gets here only when the switch has no sw_XX_0 entry. It goes to the shared
            // sw_off row that AddTo merged in. This check comes before the template, so a template
            // switch never formats 0. For example, sw_ModifyZoomLimit with value 0 shows "Off",
            // not "Panorama: 0× the max".
            if (value == 0)
                return I18n.T("sw_off");
            // A switch with a "_n" template formats every non-zero value that has no label of its
            // own. For example, sky time with value 7 finds no sw_SetSkyTime_7, so it becomes
            // "Fixed at 7:00". Zoom mode value 1 uses its own "Use the max and min below" label,
            // while value 3 becomes "Panorama: 3× the max".
            var tpl = I18n.Find("sw_" + spec.Key + "_n");
            // string.Format fills {0} with the value. A template must refer only to index 0 and
            // keep its braces well formed, or Format throws a FormatException. Every "_n" template
            // in Rows uses only {0}.
            if (tpl != null)
                return string.Format(tpl, value);
            // The Length != 0 test comes first, and && stops evaluation there, so Options[^1] is
            // never read on an empty array, where it would throw. Together the conditions mean the
            // group has exactly four entries, the last entry is 3, and the value is 3. For
            // example, Options {0,1,2,3} with value 3 and no sw_XX_3 gives "Both". DevCatTitle has
            // its own sw_DevCatTitle_3 entry, so it stops at the first lookup and never gets here.
            // A three-item group such as {0,1,2}, or a five-item one, skips this branch. So does a
            // value of 3 that isn't the last entry.
            if (spec.Options.Length != 0 && value == spec.Options[^1]
                && spec.Options.Length == 4 && spec.Options[^1] == 3)
                return I18n.T("sw_both");
            // Anything still unmatched shows as the integer's own digits. For example, a bow-swap
            // value of 21003 has no sw_RangedAttackSwap_21003 entry, isn't zero, has no template
            // and isn't a four-option group, so the label is "21003". A negative value shows with
            // its minus sign, because only 0 gets the "Off" treatment.
            return value.ToString();
        }

        // 一行是一个词条，5 个字符串依次是：词条 ID、中文、英文、日本語、한국어。
        private static readonly (string, string, string, string, string)[] Rows =
        {
            ("sw_off", "关闭", "Off", "オフ", "끄기"),
            ("sw_both", "两种都开", "Both", "両方", "둘 다"),

            // ---------- 视野与画面 ----------
            ("sw_ModifyZoomLimit", "视野模式", "Camera zoom mode", "視野モード", "시야 모드"),
            ("sw_ModifyZoomLimit_d",
                "镜头能拉多远。下面的上限、下限、场景可视距离要先打开这一项才起作用。",
                "How far the camera can pull back. The max, min and scene distance below only apply when this is on.",
                "カメラをどこまで引けるか。下の上限・下限・景色の描画距離は、これをオンにしたときだけ効きます。",
                "카메라를 얼마나 멀리 뺄 수 있는지 정합니다. 아래의 상한, 하한, 배경 표시 거리는 이 항목을 켜야 적용됩니다."),
            ("sw_ModifyZoomLimit_1", "使用下面的上限和下限", "Use the max and min below", "下の上限と下限を使う", "아래 상한과 하한 사용"),
            ("sw_ModifyZoomLimit_n", "全景视野：上限的 {0} 倍", "Panorama: {0}× the max", "パノラマ：上限の {0} 倍", "파노라마: 상한의 {0}배"),
            ("sw_ModifyZoomIndoor", "室内也使用视野调整", "Apply zoom changes indoors too", "屋内にも視野調整を適用", "실내에도 시야 조정 적용"),
            ("sw_ModifyZoomMax", "视野距离上限", "Max zoom distance", "視野距離の上限", "시야 거리 상한"),
            ("sw_ModifyZoomMax_d", "1500～15000。游戏原值 1500。", "1500–15000. The game default is 1500.", "1500～15000。ゲーム標準は 1500。", "1500~15000. 게임 기본값은 1500."),
            ("sw_ModifyZoomMin", "视野距离下限", "Min zoom distance", "視野距離の下限", "시야 거리 하한"),
            ("sw_ModifyZoomMin_d", "1～1000。游戏原值 400。", "1–1000. The game default is 400.", "1～1000。ゲーム標準は 400。", "1~1000. 게임 기본값은 400."),
            ("sw_ModifyExtendSight", "场景可视距离", "Scene draw distance", "景色の描画距離", "배경 표시 거리"),
            ("sw_ModifyExtendSight_d", "10000～30000。填 0 用缺省值 15000。", "10000–30000. Enter 0 for the default of 15000.", "10000～30000。0 にすると既定の 15000。", "10000~30000. 0을 넣으면 기본값 15000."),
            ("sw_ViewAllNames", "名字显示距离", "Name display distance", "名前の表示距離", "이름 표시 거리"),
            ("sw_ViewAllNames_d", "1～20000，填 0 关闭。游戏原值约 3000。", "1–20000, 0 turns it off. The game default is about 3000.", "1～20000、0 でオフ。ゲーム標準は約 3000。", "1~20000, 0은 끄기. 게임 기본값은 약 3000."),
            ("sw_EnableFSAA", "全景抗锯齿", "Full-scene antialiasing", "フルシーンアンチエイリアス", "전체 화면 안티앨리어싱"),
            ("sw_SetSkyTime", "光线亮度", "Sky light", "光の明るさ", "빛 밝기"),
            ("sw_SetSkyTime_d", "把光线固定在某个整点，或只提亮夜晚。", "Lock the lighting to an hour of the day, or only brighten the night.", "光を特定の時刻に固定するか、夜だけ明るくします。", "빛을 특정 시각으로 고정하거나 밤만 밝게 합니다."),
            ("sw_SetSkyTime_n", "固定为 {0}:00", "Fixed at {0}:00", "{0}:00 に固定", "{0}:00로 고정"),
            ("sw_SetSkyTime_25", "只提亮夜晚（18:00～04:00）", "Brighten nights only (18:00–04:00)", "夜だけ明るく（18:00～04:00）", "밤만 밝게 (18:00~04:00)"),
            ("sw_DisableQuakeEffect", "去掉画面震动", "No screen shake", "画面の揺れを消す", "화면 흔들림 제거"),
            ("sw_DisablePortraitEffect", "去掉精灵武器立绘背光", "No backlight on spirit weapon portraits", "精霊武器の立ち絵の後光を消す", "정령 무기 초상화의 후광 제거"),
            ("sw_IgnoreSimpleFrame", "忽略简化框架", "Ignore simplified frames", "簡易フレームを無視", "단순 프레임 무시"),
            ("sw_ScreenshotQuality", "截图质量", "Screenshot quality", "スクリーンショットの画質", "스크린샷 품질"),
            ("sw_ScreenshotQuality_d", "1～100，填 0 不改。", "1–100, 0 leaves it unchanged.", "1～100、0 で変更しない。", "1~100, 0은 변경 안 함."),
            ("sw_SnapshotLock", "禁止生成 snapshot.jpg", "Do not write snapshot.jpg", "snapshot.jpg を作らない", "snapshot.jpg 생성 금지"),
            ("sw_UseBitmapFonts", "用 BMP 字体代替游戏字体", "Use bitmap fonts instead of the game font",
                "ゲームのフォントを BMP フォントに替える", "게임 글꼴 대신 BMP 글꼴 사용"),

            // ---------- 地图 ----------
            ("sw_ClearDungeonFog", "地下城小地图全开", "Reveal the whole dungeon minimap",
                "ダンジョンのミニマップを全表示", "던전 미니맵 전체 공개"),
            ("sw_ClearMinimapFog", "清除小地图迷雾", "Clear minimap fog", "ミニマップの霧を消す", "미니맵 안개 제거"),
            ("sw_AllowMinimapZoom", "允许缩放小地图", "Allow minimap zoom", "ミニマップの拡大縮小を許可", "미니맵 확대/축소 허용"),
            ("sw_ShowAllEnemies", "地下城、影子任务显示敌人位置", "Show enemy positions in dungeons and shadow missions",
                "ダンジョン・影ミッションで敵の位置を表示", "던전·그림자 미션에서 적 위치 표시"),
            ("sw_ShowLastPosition", "显示支援阵营角色最后位置", "Show the last position of allied characters",
                "支援陣営キャラクターの最後の位置を表示", "지원 진영 캐릭터의 마지막 위치 표시"),
            ("sw_ClearDungeonMapFog", "清除地下城地图迷雾", "Clear dungeon map fog", "ダンジョンマップの霧を消す", "던전 지도 안개 제거"),

            // ---------- 战斗 ----------
            ("sw_ShowNegativeHP", "显示负数生命值", "Show negative HP", "マイナスの生命力を表示", "음수 생명력 표시"),
            ("sw_ShowBossField", "显示 BOSS 攻击锁定警告", "Show boss target warning",
                "ボスの攻撃ロック警告を表示", "보스 공격 조준 경고 표시"),
            ("sw_MonsterLabel", "允许锁定沉睡中的怪物", "Allow targeting sleeping monsters",
                "眠っているモンスターをロック可能にする", "잠든 몬스터 조준 허용"),
            ("sw_OneClickRevive", "一键复活", "One-click revive", "ワンクリックで復活", "원클릭 부활"),
            ("sw_OneClickRevive_d", "复活时不再多点一次确认。", "Skips the extra confirmation when reviving.",
                "復活時の確認を省きます。", "부활할 때 추가 확인을 건너뜁니다."),
            ("sw_CancelLanceCounter", "允许手动取消骑士枪反击", "Allow cancelling Lance Counter manually",
                "ランスカウンターを手動でキャンセル可能にする", "랜스 카운터 수동 취소 허용"),
            ("sw_RangedAttackSwap", "弓的普通射击换成其他技能", "Replace the bow's normal shot with another skill",
                "弓の通常射撃を別のスキルに替える", "활의 일반 사격을 다른 스킬로 교체"),
            ("sw_RangedAttackSwap_0", "不变换", "No change", "替えない", "교체 안 함"),
            ("sw_RangedAttackSwap_21001", "远距离战术精通", "Ranged Combat Mastery", "レンジコンバットマスタリ", "레인지 컴뱃 마스터리"),
            ("sw_RangedAttackSwap_21002", "穿心箭", "Magnum Shot", "マグナムショット", "매그넘 샷"),
            ("sw_RangedAttackSwap_21004", "旋转箭", "Arrow Revolver", "アローリボルバー", "애로우 리볼버"),
            ("sw_RangedAttackSwap_21006", "助攻箭", "Support Shot", "サポートショット", "서포트 샷"),
            ("sw_RangedAttackSwap_21007", "毒云箭", "Mirage Missile", "ミラージュミサイル", "미라지 미사일"),
            ("sw_RangedAttackSwap_21009", "弓之精灵", "Ego Bow Incarnate", "精霊弓の実体化", "정령 활 실체화"),
            ("sw_RangedAttackSwap_21012", "蛛网箭", "Spider Shot", "スパイダーショット", "스파이더 샷"),
            ("sw_RangedAttackSwap_22011", "爆破箭", "Crash Shot", "クラッシュショット", "크래시 샷"),
            ("sw_ElfMovingAimLagFix", "修正精灵移动瞄准延迟", "Fix elf aim delay while moving",
                "エルフの移動中の照準遅延を修正", "엘프 이동 조준 지연 수정"),
            ("sw_GolemRangeFix", "石巨人不自动切回玩家", "Golem does not switch back to the player automatically",
                "ゴーレムからプレイヤーへ自動で戻らない", "골렘이 플레이어로 자동 전환되지 않음"),
            ("sw_SummonLaggingFix", "卡宠时可以切换战斗模式", "Switch combat mode even when the pet is stuck",
                "ペットが引っかかっても戦闘モードを切り替え可能", "펫이 걸려도 전투 모드 전환 가능"),
            ("sw_TargetFix", "CTRL 锁定方式", "CTRL targeting", "CTRL ロックの動作", "CTRL 조준 방식"),
            ("sw_TargetFix_1", "普通模式不再优先锁定敌人", "Normal mode: do not prefer enemies",
                "通常モードで敵を優先しない", "일반 모드에서 적 우선 조준 해제"),
            ("sw_TargetFix_2", "战斗模式可以锁定物件", "Combat mode: objects can be targeted",
                "戦闘モードでオブジェクトをロック可能", "전투 모드에서 사물 조준 가능"),
            ("sw_ShowCombatPower", "显示战斗力数值", "Show combat power numbers", "戦闘力の数値を表示", "전투력 수치 표시"),
            ("sw_DisableCombatPenaltyNotice", "关闭战斗惩罚提示", "Hide the combat penalty notice",
                "戦闘ペナルティの通知を消す", "전투 페널티 알림 끄기"),
            ("sw_ShowCustomCombatScript", "自定义强弱描述", "Custom strength wording", "強さの表現をカスタマイズ", "강함 표현 사용자 지정"),
            ("sw_ShowCustomCombatScript_d",
                "把怪物名字前的强弱描述换成下面五项文字。",
                "Replaces the strength wording in front of monster names with the five texts below.",
                "モンスター名の前に付く強さの表現を、下の 5 つの文字に置き換えます。",
                "몬스터 이름 앞의 강함 표현을 아래 다섯 문구로 바꿉니다."),
            ("sw_CombatScriptBoss", "强弱描述：BOSS 级", "Wording: boss", "表現：ボス級", "표현: 보스급"),
            ("sw_CombatScriptBoss_d", "末尾可以留一个空格，与怪物名字隔开。",
                "A trailing space keeps it apart from the monster name.", "末尾に空白を入れるとモンスター名と離れます。", "끝에 공백을 두면 몬스터 이름과 띄어집니다."),
            ("sw_CombatScriptAwful", "强弱描述：非常强", "Wording: awful", "表現：とても強い", "표현: 매우 강함"),
            ("sw_CombatScriptStrong", "强弱描述：强", "Wording: strong", "表現：強い", "표현: 강함"),
            ("sw_CombatScriptWeak", "强弱描述：弱", "Wording: weak", "表現：弱い", "표현: 약함"),
            ("sw_CombatScriptWeakest", "强弱描述：非常弱", "Wording: weakest", "表現：とても弱い", "표현: 매우 약함"),

            // ---------- 便利 ----------
            ("sw_EnableNameColoring", "按种族区分角色名颜色", "Color character names by race",
                "種族ごとにキャラクター名の色を変える", "종족별로 캐릭터 이름 색 구분"),
            ("sw_ShowItemPrice", "显示物品商店价格", "Show shop prices on items", "アイテムの店売り価格を表示", "아이템 상점 가격 표시"),
            ("sw_ShowItemDetail", "物品详细信息", "Item details", "アイテムの詳細情報", "아이템 상세 정보"),
            ("sw_ShowItemDetail_d", "在物品提示里显示编号、颜色、品质。", "Shows ID, colors and quality in item tooltips.",
                "アイテムのツールチップに番号・色・品質を表示します。", "아이템 툴팁에 번호, 색상, 품질을 표시합니다."),
            ("sw_ShowItemDetail_1", "精简显示", "Short", "簡易表示", "간단히"),
            ("sw_ShowItemDetail_2", "完整显示", "Full", "完全表示", "자세히"),
            ("sw_ShowItemIdAndOtherInfo", "显示道具编号等信息", "Show item ID and other info", "アイテム番号などの情報を表示", "아이템 번호 등 정보 표시"),
            ("sw_ShowTrueDurability", "千倍显示物品耐久", "Show durability ×1000", "耐久を 1000 倍で表示", "내구도를 1000배로 표시"),
            ("sw_ShowTrueDurabilityFormat", "千倍耐久的文字格式", "Durability text format", "耐久表示の書式", "내구도 표시 형식"),
            ("sw_ShowTrueDurabilityFormat_d",
                "{0} 当前耐久，{1} 当前×1000，{2} 最大耐久，{3} 最大×1000。",
                "{0} current, {1} current ×1000, {2} max, {3} max ×1000.",
                "{0} 現在値、{1} 現在値×1000、{2} 最大値、{3} 最大値×1000。",
                "{0} 현재, {1} 현재×1000, {2} 최대, {3} 최대×1000."),
            ("sw_ShowTrueFoodQuality", "显示料理品质", "Show food quality", "料理の品質を表示", "요리 품질 표시"),
            ("sw_RemoveItemDesc", "道具说明", "Item descriptions", "アイテムの説明", "아이템 설명"),
            ("sw_RemoveItemDesc_0", "正常显示", "Show normally", "通常表示", "정상 표시"),
            ("sw_RemoveItemDesc_1", "不显示说明", "Hide descriptions", "説明を表示しない", "설명 숨김"),
            ("sw_RemoveItemDesc_2", "不读取说明，显示乐谱说明", "Do not load descriptions; show score notes",
                "説明を読み込まず、楽譜の説明を表示", "설명을 읽지 않고 악보 설명 표시"),
            ("sw_RemoveItemDesc_3", "不显示也不读取", "Neither load nor show", "読み込みも表示もしない", "읽지도 표시하지도 않음"),
            ("sw_HotkeyBarFix", "取消物品放入快捷栏的限制", "No restriction on putting items in the hotkey bar",
                "アイテムをホットキーバーに置く制限を解除", "아이템 단축바 배치 제한 해제"),
            ("sw_InterfaceWhileDead", "角色死亡时仍可打开栏位窗口", "Open inventory windows while dead",
                "死亡中もインベントリ系ウィンドウを開ける", "사망 중에도 인벤토리 창 열기"),
            ("sw_InframeWinPSV", "保护栏位窗口", "Protect inventory windows", "インベントリ系ウィンドウを保護", "인벤토리 창 보호"),
            ("sw_EnableSelfRightClick", "可以对自己使用右键菜单", "Right-click menu on yourself",
                "自分に右クリックメニューを使える", "자신에게 우클릭 메뉴 사용"),
            ("sw_MinuteClock", "游戏内时钟每分钟刷新", "In-game clock updates every minute",
                "ゲーム内時計を 1 分ごとに更新", "게임 내 시계를 1분마다 갱신"),
            ("sw_ShowScrapbook", "显示收集日志内容", "Show scrapbook contents", "収集日誌の内容を表示", "수집 일지 내용 표시"),
            ("sw_ShowUnknownQuestObjectives", "显示未知的任务目标", "Show unknown quest objectives",
                "不明なクエスト目標を表示", "알 수 없는 퀘스트 목표 표시"),
            ("sw_DevCatTitle", "显示内部调试信息", "Show internal debug info", "内部デバッグ情報を表示", "내부 디버그 정보 표시"),
            ("sw_DevCatTitle_1", "第一类信息", "Type 1", "タイプ 1", "유형 1"),
            ("sw_DevCatTitle_2", "第二类信息", "Type 2", "タイプ 2", "유형 2"),
            ("sw_DevCatTitle_3", "两类都显示", "Both types", "両方のタイプ", "두 유형 모두"),
            ("sw_DevCatTitle_4", "只显示生命值", "HP only", "生命力のみ", "생명력만"),
            ("sw_RemoveLoginDelay", "取消异常断线后的 30 秒等待", "No 30-second wait after an abnormal disconnect",
                "異常切断後の 30 秒待ちをなくす", "비정상 종료 후 30초 대기 제거"),
            ("sw_ViewNPCEquipage", "允许查看 NPC 装备", "View NPC equipment", "NPC の装備を見られる", "NPC 장비 보기 허용"),
            ("sw_TalkToUnequippedEgo", "不装备精灵武器也能对话", "Talk to a spirit weapon without equipping it",
                "精霊武器を装備しなくても会話できる", "정령 무기를 장착하지 않아도 대화 가능"),
            ("sw_EnterRemoteShop", "加长进入个人商店的距离", "Enter personal shops from farther away",
                "個人商店に入れる距離を延ばす", "개인 상점 입장 거리 늘리기"),
            ("sw_EnterRemoteBoard", "远距离打开公告板", "Open boards from a distance", "遠くから掲示板を開ける", "멀리서 게시판 열기"),
            ("sw_ReadFarSign", "远距离显示告示板", "Show signs from a distance", "遠くの立て札を表示", "멀리 있는 표지판 표시"),
            ("sw_DisableLandLimit", "解除飞行宠物降落高度限制", "No landing height limit for flying pets",
                "飛行ペットの着地高度制限を解除", "비행 펫 착지 높이 제한 해제"),
            ("sw_ZeroHeightFly", "允许贴地飞行", "Allow flying at ground level", "地面すれすれの飛行を許可", "지면 비행 허용"),
            ("sw_NaoSoon", "娜欧对话快速显示", "Fast text when talking to Nao", "ナオの会話を高速表示", "나오 대화 빠르게 표시"),
            ("sw_SpeedUpNPCText", "NPC 对话文字快速显示", "Fast NPC dialogue text", "NPC の会話文を高速表示", "NPC 대화 글자 빠르게 표시"),
            ("sw_DisableCookingNoise", "料理进度防抖动", "Steady cooking gauge", "料理ゲージの揺れを止める", "요리 게이지 흔들림 방지"),
            ("sw_AutoProductionFix", "取消自动生产数量上限", "No cap on auto-production count",
                "自動生産の数量上限を解除", "자동 생산 수량 제한 해제"),
            ("sw_DivideFix", "分割数量默认填最大值", "Split dialog defaults to the maximum",
                "分割数の初期値を最大にする", "분할 수량 기본값을 최대로"),
            ("sw_SketchFix", "素描成功后保持视野", "Keep the camera after a successful sketch",
                "スケッチ成功後も視野を保つ", "스케치 성공 후 시야 유지"),
            ("sw_PartnerTalkingFix", "与伙伴对话时保持视野", "Keep the camera when talking to partners",
                "パートナーとの会話中も視野を保つ", "파트너와 대화할 때 시야 유지"),
            ("sw_SkipCutsceneAtOnce", "跳过动画", "Skip cutscenes", "ムービーをスキップ", "컷신 건너뛰기"),
            ("sw_SkipCutsceneAtOnce_1", "按 ESC 立即跳过", "ESC skips immediately", "ESC ですぐスキップ", "ESC로 즉시 건너뛰기"),
            ("sw_SkipCutsceneAtOnce_2", "尝试跳过全部动画", "Try to skip all cutscenes", "すべてのムービーのスキップを試みる", "모든 컷신 건너뛰기 시도"),
            ("sw_UnlimitedSign", "队伍招募", "Party recruiting", "パーティー募集", "파티 모집"),
            ("sw_UnlimitedSign_1", "招募一直保持开启", "Recruiting stays on", "募集を常にオン", "모집 항상 켜기"),
            ("sw_UnlimitedSign_2", "招募按钮没有冷却", "No cooldown on the recruit button",
                "募集ボタンのクールタイムなし", "모집 버튼 쿨타임 없음"),
            ("sw_MoveToSameChannel", "可以移动到当前频道", "Allow moving to the current channel",
                "現在のチャンネルへの移動を許可", "현재 채널로 이동 허용"),
            ("sw_DisableChMoveDesc", "取消频道移动前的警告", "No warning before changing channel",
                "チャンネル移動前の警告をなくす", "채널 이동 전 경고 제거"),
            ("sw_DisableChannelChangeNotice", "关闭切换频道的提示", "Hide the channel change notice",
                "チャンネル切り替えの通知を消す", "채널 변경 알림 끄기"),
            ("sw_DiscontinueWhileEvent", "剧情、对话、战斗中也能换频道和退出", "Change channel or quit during cutscenes, talks and combat",
                "イベント・会話・戦闘中もチャンネル移動や終了ができる", "이벤트·대화·전투 중에도 채널 이동과 종료 가능"),
            ("sw_FastMount", "加快骑乘", "Faster mounting", "騎乗を速くする", "탑승 빠르게"),
            ("sw_DisablePetSummonWd", "取消宠物召唤等待", "No wait when summoning pets", "ペット召喚の待ち時間をなくす", "펫 소환 대기 제거"),
            ("sw_FastItemDrop", "加快丢弃物品", "Faster item dropping", "アイテムを素早く捨てる", "아이템 빨리 버리기"),
            ("sw_SortingCDReduced", "缩短整理冷却", "Shorter sorting cooldown", "整理のクールタイムを短縮", "정리 쿨타임 단축"),
            ("sw_SSMenuToAdvertise", "菜单截图换成广告", "Replace the menu screenshot with advertise",
                "メニューのスクリーンショットを広告に替える", "메뉴의 스크린샷을 광고로 교체"),

            // ---------- 系统 ----------
            ("sw_ResizeLock", "锁定窗口大小", "Lock window size", "ウィンドウサイズを固定", "창 크기 고정"),
            ("sw_DisableAltEnter", "禁用 Alt+Enter", "Disable Alt+Enter", "Alt+Enter を無効にする", "Alt+Enter 사용 안 함"),
            ("sw_SampleMute", "效果音静音", "Mute sound effects", "効果音をミュート", "효과음 음소거"),
            ("sw_StreamMute", "背景音乐静音", "Mute background music", "BGM をミュート", "배경 음악 음소거"),
            ("sw_PSGMute", "演奏音静音", "Mute instrument play", "演奏音をミュート", "연주음 음소거"),
            ("sw_EnvironmentMute", "环境音静音", "Mute ambient sound", "環境音をミュート", "환경음 음소거"),
            ("sw_DisableRatingScreen", "取消分级提示画面", "Skip the age rating screen",
                "レーティング画面を省く", "등급 안내 화면 생략"),
            ("sw_TCPNoDelay", "网络使用 TCP_NODELAY", "Use TCP_NODELAY", "TCP_NODELAY を使う", "TCP_NODELAY 사용"),
            ("sw_TCPNoDelay_d", "数据不攒包，立刻发出。", "Sends data at once instead of batching it.",
                "データをまとめずにすぐ送ります。", "데이터를 모으지 않고 바로 보냅니다."),
            ("sw_CPUUsageFix", "限制帧数，降低 CPU 占用", "Cap frame rate to lower CPU use",
                "フレームレートを抑えて CPU 使用率を下げる", "프레임 제한으로 CPU 사용률 낮추기"),
            ("sw_CPUUsageFix_d", "1～16，填 0 关闭。每一帧多等这么多毫秒：数值越大，占用越低，帧数也越低。",
                "1–16, 0 turns it off. Waits this many extra milliseconds per frame: higher means less CPU and fewer frames.",
                "1～16、0 でオフ。1 フレームごとにこのミリ秒数だけ待ちます。大きいほど使用率もフレーム数も下がります。",
                "1~16, 0은 끄기. 프레임마다 이 밀리초만큼 더 기다립니다. 클수록 사용률과 프레임이 낮아집니다."),
        };
    }
}
