/*
 * Describes the hub scene and the objects kept across scenes as text lists for SceneBuilder, and
 * registers a builder for each scene the game loads. LoadPersistent starts a run: it empties the
 * game's static caches, puts the tip and passer-by prefabs in Host.Resources and loads Global,
 * TGManager and AudioManager. BuildDevelop builds the hub from the Develop list and places objects
 * from the Positions and VisitorPlaces tables. It then fills the managers' inspector fields with
 * objects at those paths or with small prefabs made on the spot, and Visitors and Ticket handle
 * the visitors' manager and the scratch cards. The Lines helper builds the repeated parts of every
 * list.
 */
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes' objects that the engine would load from the game's scene files, as SceneBuilder
/// lists: only the objects the scripts look up (GameObject.Find, transform.Find, GetChild,
/// GetComponent, tags) and the inspector fields they read. Tests and the example share them.
/// </summary>
public static partial class Scenes
{
    /// <summary>The objects kept across scenes: Global (DontDestroyOnLoad) with LevelData on the
    /// same object, so LevelData's flags (firstEnter, returnMain, the settlement) outlive the scene
    /// switches as the game expects; the ad and sound managers. (The timers kept across scenes come
    /// from the hub's InstanceCreator.)</summary>
    public const string Persistent = @"
Global: Global, LevelData
TGManager: TGManager
AudioManager: AudioManager
";

    /// <summary>The women's bath's bricks: the cart brings 50 while the building is at most 80 % built,
    /// so it holds at least 250.</summary>
    public const int BathBricks = 250;

    /// <summary>Old models in each area: slots 0-7 are renovated, 8 and 9 (the ad items) are new.</summary>
    public static readonly int[] OldCount = { 8, 8, 8, 8, 8, 8 };

    /// <summary>The visitors' places on their floor (x, z), a step or two from the desk at x = 0; the
    /// changing room stands at x = 0.5, between the desk's side and the facilities'.</summary>
    static readonly (string name, float x, float z)[] VisitorPlaces = new (string, float, float)[]
    {
        ("target0", 1, 1), ("target1", 1, -1), ("target2", 2, 0), ("bathOld0", 3, 1), ("bathOld1", 3, -1),
        ("bathNew0", 3, 2), ("bathNew1", 3, -2), ("leave", -2, 0), ("birth", 0, 2), ("init0", 0, 1.5f),
        ("init1", 0, -1.5f), ("rub", -1, 1), ("rubTarget", -1, 2), ("cuozao", -1.5f, 1), ("idle", -1.5f, 0), ("icebox", 1, 0f),
    }.Concat(Enumerable.Range(0, 4).Select(i => ("zuoyu" + i, 2f, i - 1.5f)))
     .Concat(Enumerable.Range(0, 5).SelectMany(i => new[] { ("sangna" + i, 4f, i - 2f), ("sangnaOld" + i, 5f, i - 2f), ("sangnaNew" + i, 6f, i - 2f) })).ToArray();

    /// <summary>Where the hub's objects stand. The main camera looks along +z at the objects a
    /// player taps, on the plane z = 0 (the areas, the ticket truck, the women's bath's board and
    /// cart, which the bath camera sees too); an area's unlock brings the camera to this same view.
    /// The visitors' floor lies behind them, from z = 20.</summary>
    const float Floor = 20;
    /// <summary>
    /// The main camera's place, 30 units in front of the plane z = 0 that it faces. Every
    /// Areas/cameraPos entry gets this same point.
    /// </summary>
    static readonly Vector3 View = new Vector3(0, 0, -30);
    /// <summary>
    /// Absolute world positions that BuildDevelop sets after the build, one per listed path. For
    /// example, the road's two ends sit at z = 20 - 70 = -50 and z = 20 + 70 = 90. Each robot lane
    /// runs from p at z = 20 to q at z = 24, on x = 8, 9 or 10. The last five entries come from the
    /// Concat, one per unlock camera point.
    /// </summary>
    static readonly (string path, Vector3 at)[] Positions = new (string, Vector3)[]
    {
        ("Main Camera", View), ("Cameras/female", new Vector3(12, -8, -30)),
        ("Areas/nicun", new Vector3(-6, 10, 0)), ("Areas/linyu", new Vector3(-3, 10, 0)), ("Areas/paozao", new Vector3(0, 10, 0)),
        ("Areas/zuoyu", new Vector3(3, 10, 0)), ("Areas/sangna", new Vector3(6, 10, 0)), ("Areas/cuozao", new Vector3(0, 6, 0)),
        ("maipiaoche", new Vector3(-6, -6, 0)), ("女澡堂/board", new Vector3(6, -6, 0)), ("女澡堂/car", new Vector3(6, -10, 0)),
        ("女澡堂/worker/birthPos", new Vector3(5, 0, 0)), ("女澡堂/worker/initPos", new Vector3(10, 0, 0)),
        ("女澡堂/worker/targetPos", new Vector3(20, 0, 0)), ("女澡堂/worker/carPos", new Vector3(30, 0, 0)),
        ("Vip/target", new Vector3(3, 0, 0)), ("Vip/leave", new Vector3(6, 0, 0)),
        ("Scene/qiantai", new Vector3(0, 0, Floor)), ("Visitors/Change", new Vector3(0.5f, 0, Floor)),
        ("Visitors/road/a", new Vector3(-4, 0, Floor - 70)), ("Visitors/road/b", new Vector3(-4, 0, Floor + 70)),
        ("Street/leftDown", new Vector3(-9, 0, Floor + 4)), ("Street/rightUp", new Vector3(-6, 0, Floor + 10)),
        ("Robot", new Vector3(8, 0, Floor)), ("RobotArea/0/p", new Vector3(8, 0, Floor)), ("RobotArea/0/q", new Vector3(8, 0, Floor + 4)),
        ("RobotArea/1/p", new Vector3(9, 0, Floor)), ("RobotArea/1/q", new Vector3(9, 0, Floor + 4)),
        ("RobotArea/2/p", new Vector3(10, 0, Floor)), ("RobotArea/2/q", new Vector3(10, 0, Floor + 4)),
        ("Canvas", new Vector3(540, 960, 0)),
    }.Concat(Enumerable.Range(0, 5).Select(k => ("Areas/cameraPos" + k, View))).ToArray();

    /// <summary>A scratch card's size on screen, in pixels.</summary>
    static readonly Vector2 CardSize = new Vector2(600, 400);

    /// <summary>The hub ("Develop"): DevelopManager, LoadManager, StartGameBuild and the managers
    /// DevelopManager.Start and its buttons call, with what each of them looks up.</summary>
    public static readonly string Develop = @"
Main Camera#MainCamera: Camera, MobileTouchCamera, TouchInputController
Main Camera/viewCamera
Main Camera/coin
EventSystem: EventSystem
Cameras/rubPlay: CinemachineVirtualCamera
Cameras/qiantai: CinemachineVirtualCamera
Cameras/linyu: CinemachineVirtualCamera
Cameras/paozao: CinemachineVirtualCamera
Cameras/cuozao: CinemachineVirtualCamera
Cameras/zuoyu: CinemachineVirtualCamera
Cameras/sangna: CinemachineVirtualCamera
-Cameras/scratch
-Cameras/female
-Cameras/bossGuide
Require/Text: TextMesh
MudCount: TextMesh
maipiaoche: ScratchTrigger, BoxCollider
-maipiaoche/fx
-maipiaoche/hand: SpriteRenderer
maipiaoche/initPos
maipiaoche/targetPos
女澡堂/board: BoxCollider, BoardTrigger
-女澡堂/board/hand: SpriteRenderer
女澡堂/board/initPos
女澡堂/board/targetPos
-女澡堂/car: BoxCollider, FemaleCarTrigger
-女澡堂/car/hand: SpriteRenderer
女澡堂/car/initPos
女澡堂/car/targetPos
-女澡堂/tuiche
-女澡堂/worker/person: Animator
-女澡堂/worker/person/fx
女澡堂/worker/initPos
女澡堂/worker/targetPos
女澡堂/worker/birthPos
女澡堂/worker/carPos
" + Lines(Enumerable.Range(0, BathBricks), i => $@"
-女澡堂/nvzaotang/b{i}") + @"
Vip/birth
Vip/target
Vip/leave
-Plot/lihuiPop
Plot/lihuiPop/Text: Text
Plot/lihuiPop/mei1: Animator
Plot/vipPop/Text: TextMesh
Plot/qiantaiPop/Text: TextMesh
Plot/vip1
-Plot/vip2
Plot/normal
升级前
升级后
升级后/泡澡/泡澡池
升级后/桑拿/座位
待开发
Scene/guke_new
Scene/qiantai
Scene/qiantai/clerk: Animator, QiantaiAnima
CustomLink/cuozao
" + Lines(Enumerable.Range(0, 5), k => $@"
Areas/old{k}
Areas/new{k}
-Areas/unlock{k}
-Areas/ps{k}
Areas/cameraPos{k}") + Lines(new[] { "nicun", "linyu", "paozao", "zuoyu", "sangna", "cuozao" }, a => $@"
Areas/{a}: AreaTrigger, BoxCollider") + @"
-Areas/linyuPs
-Areas/paozaoPs
-Areas/sangnaPs

# the visitors (CustomerNewManager): their places around the desk (Scene/qiantai), the changing room
# that they cross on the way to a facility and back, the scrub attendant, the fridges' doors, the road
Visitors: CustomerNewManager
Visitors/Change: BoxCollider
Visitors/person: Animator
Visitors/newIcebox/left
Visitors/newIcebox/right
Visitors/oldIcebox/right
Visitors/road/a
Visitors/road/b
" + Lines(VisitorPlaces, p => $@"
Visitors/{p.name}") + @"
# the street's passers-by, the cleaning robot and its three lanes
Street: CreateNPC
Street/leftDown
Street/rightUp
Robot: RobotMove
" + Lines(Enumerable.Range(0, 3), k => $@"
RobotArea/{k}/p
RobotArea/{k}/q") + @"

# the UI
Canvas: Canvas
Canvas/mask: Image
Canvas/guideMask
Canvas/skillMask
Canvas/Common/Setting: Button
Canvas/Common/bg/money/moneyText#money: Text
Canvas/Common/bg/star/starText#star: Text
Canvas/Common/bg/title: Button
Canvas/Common/bg/title/name: Text
Canvas/Common/bg/title/level: Text
Canvas/Common/bg/title/Image/Text: Text
-Canvas/Common/bg/title/Image/titlePoint
Canvas/Common/bg/title/progress/fillBg/fill: Image
Canvas/Common/bg/title/progress/fillBg/fillText#title: Text
Canvas/Common/bg/buff/buffText: Text
Canvas/Common/bg/tili/fill: Image
Canvas/Common/bg/tili/fillText#tili: Text
Canvas/Common/bg/tili/timeBg/remainTime: Text
Canvas/Common/bg/tili/tiliBtn: Button
Canvas/Main/Start: Button
Canvas/Main/Start/mask: Image
-Canvas/Main/Start/GuideFinger: FingerAnima
Canvas/Main/Start/GuideFinger/finger1: Image
Canvas/Main/Start/GuideFinger/finger2: Image
Canvas/Main/Build: Button
Canvas/Main/Build/mask: Image
-Canvas/Main/Build/buildPoint
-Canvas/Main/BuildUnlock: Button
Canvas/Main/skill: Button
Canvas/Main/skill/mask: Image
-Canvas/Main/skill/skillPoint
Canvas/Main/skill/skillAddAnima
-Canvas/Main/SkillUnlock: Button
-Canvas/Main/Car: Button
Canvas/Main/Car/Text: Text
Canvas/Main/Car/inTime
Canvas/Main/Car/inReady: MudInReadyAnima
Canvas/Main/Car/inReady/car
Canvas/Main/Car/inFull: MudInFullAnima
Canvas/Main/Car/inFull/car
-Canvas/Main/VipEnter/Button: Button, Image
Canvas/Main/VipEnter/Button/fill: Image
Canvas/Main/OnlineEnter: Button
Canvas/Main/OnlineEnter/bg/fill: Image
Canvas/Main/OnlineEnter/bg/speed: Text
Canvas/Main/OnlineEnter/bg/reward: Text
-Canvas/Main/OnlineEnterUnlock: Button
-Canvas/Main/FemaleBathEnter
Canvas/Main/FemaleBathEnter/enter: Button
-Canvas/StartGame
Canvas/StartGame/level/Text: Text
Canvas/StartGame/backBtn: Button
-Canvas/StartGame/backBtn/tip
Canvas/StartGame/Start: Button
Canvas/StartGame/buildCell: Button
Canvas/StartGame/buildCell/Text: Text
Canvas/StartGame/buildCell/image: Image
Canvas/StartGame/buildCell/fill: Image
-Canvas/StartGame/buildCell/Light/Image: Image
Canvas/StartGame/buildCell/tag
-Canvas/Upgrade
Canvas/Upgrade/bg/backBtn: Button
-Canvas/Upgrade/bg/backBtn/mask/finger
Canvas/Upgrade/bg/equipImage: Image
Canvas/Upgrade/bg/equipName: Text
Canvas/Upgrade/bg/equipContent: Text
Canvas/Upgrade/bg/equipContentBg/moneyRate: Text
Canvas/Upgrade/bg/equipContentBg/expRate: Text
Canvas/Upgrade/bg/equipBuff/Text: Text
Canvas/Upgrade/bg/equipBuffBg
Canvas/Upgrade/bg/upgradeBtn: Button
Canvas/Upgrade/bg/upgradeBtn/price: Text
Canvas/Upgrade/bg/upgradeBtn/Text: Text
Canvas/Upgrade/bg/upgradeBtn/mask: Image
-Canvas/Upgrade/bg/upgradeBtnAd: Button
Canvas/Upgrade/bg/upgradeBtnAd/count: Text
-Canvas/Upgrade/bg/upgradeBtnAdVersionA: Button
Canvas/Upgrade/bg/upgradeBtnAdVersionA/count: Text
-Canvas/Upgrade/bg/upgradeBtnAdGuide: Button
-Canvas/Upgrade/bg/upgradeFinish
" + Lines(new[] { "qiantai", "linyu", "paozao", "cuobei", "zuoyu", "sangna" }, a => $@"
Canvas/Upgrade/bg/equipArea/{a}: Button
Canvas/Upgrade/bg/equipArea/{a}/normal
-Canvas/Upgrade/bg/equipArea/{a}/selected: Canvas") + Lines(Enumerable.Range(0, 10), i => $@"
Canvas/Upgrade/bg/equipList/{i}/btn: Button
Canvas/Upgrade/bg/equipList/{i}/mask: Image" + Lines(new[] { "normal", "selected", "unlock", "normalAd", "selectedAd", "unlockAd", "tagUpgrade", "tagUnlock", "tagDisUpgrade", "tagDisUnlock" }, c => $@"
Canvas/Upgrade/bg/equipList/{i}/{c}") + Lines(new[] { "equipNormal", "equipSelected", "equipUnlock", "equipUnlockAd" }, c => $@"
Canvas/Upgrade/bg/equipList/{i}/{c}: Image")) + @"
-Canvas/Guide: Guide
-Canvas/Guide/carGuide
-Canvas/Guide/GuideFinger
-Canvas/Guide/guideText: Text
-Canvas/MainLine/main1
Canvas/MainLine/main1/Text: Text
-Canvas/MainLine/main2
Canvas/MainLine/main2/Text: Text
-Canvas/MainLine/main3
Canvas/MainLine/main3/Text: Text
-Canvas/MainLine/mainWork
-Canvas/OnlineGuideBtn: Button
-Canvas/VipPop
Canvas/VipPop/contentMan/Claim: Button
Canvas/VipPop/contentMan/back: Button
Canvas/VipPop/contentWoman/Claim: Button
Canvas/VipPop/contentWoman/back: Button
-Canvas/TitleExpPop
Canvas/TitleExpPop/content/enter: Button
-Canvas/OnlinePop
" + Lines(new[] { "title: Text", "back: Button", "moneyRate: Text", "expRate: Text", "time: Text", "moneyReward: Text", "expReward: Text", "tip: Text", "DoubleClaim: Button", "DoubleClaim/moneyReward: Text", "DoubleClaim/expReward: Text", "Claim: Button", "full" }, c => $@"
Canvas/OnlinePop/content/{c}") + @"
-Canvas/OfflinePop
" + Lines(new[] { "back: Button", "moneyRate: Text", "expRate: Text", "time: Text", "moneyReward: Text", "expReward: Text", "DoubleClaim: Button", "DoubleClaim/moneyReward: Text", "DoubleClaim/expReward: Text", "Claim: Button", "full" }, c => $@"
Canvas/OfflinePop/content/{c}") + @"
-Canvas/ScratchPop: Image
Canvas/ScratchPop/content/backBtn: Button
Canvas/ScratchPop/content/scratch/scratchReward: Text
Canvas/ScratchPop/content/scratch/personCount: Text
Canvas/ScratchPop/content/scratch/BuyOne: Button
Canvas/ScratchPop/content/scratch/BuyOne/price: Text
Canvas/ScratchPop/content/scratch/BuyFree: Button
Canvas/ScratchPop/content/scratch/BuyFive: Button
-Canvas/ScratchPop/content/ticket
Canvas/ScratchPop/content/ticket/claimFive: Button
Canvas/ScratchPop/content/ticket/claimFive/Text: Text
-Canvas/ScratchPop/content/ScratchGuide
-Canvas/ScratchPop/content/ScratchGuide/content/one/back: Button
Canvas/ScratchPop/content/ScratchGuide/content/one/back/Text: Text
Canvas/ScratchPop/content/ScratchGuide/content/one/card: ScratchCardManager, EraseProgress
" + Lines(new[] { "lastNumber: Text", "guide: Button", "normalContent", "winContent", "failContent", "curNumberBg/line", "curNumber: Text", "winBtn", "failBtn", "expiredWinBtn", "selectBtn: Button", "addBtn: Button", "waitBtn", "rate" }, c => $@"
Canvas/ScratchPop/content/lottery/{c}") + @"
Canvas/ScratchPop/content/lottery/normalContent/lotteryReward: Text
Canvas/ScratchPop/content/lottery/addBtn/price: Text
Canvas/ScratchPop/content/lottery/rate/Text: Text
Canvas/ScratchPop/content/lottery/winContent/level: Text
Canvas/ScratchPop/content/lottery/winContent/reward: Text
-Canvas/ScratchPop/content/lottery/winContent/expired
Canvas/ScratchPop/content/lottery/winBtn/ClaimBtn: Button
Canvas/ScratchPop/content/lottery/winBtn/ChangeBtn: Button
Canvas/ScratchPop/content/lottery/failBtn/ClaimBtn: Button
Canvas/ScratchPop/content/lottery/failBtn/ChangeBtn: Button
Canvas/ScratchPop/content/lottery/expiredWinBtn/ClaimBtn: Button
Canvas/ScratchPop/content/lottery/expiredWinBtn/backBtn: Button
" + Lines(Enumerable.Range(0, 5), i => Lines(new[] { "line", "no", "yes", "normal" }, c => $@"
Canvas/ScratchPop/content/lottery/curNumberBg/line/{i}/{c}")) + @"
-Canvas/ScratchPop/content/SelectPop
" + Lines(new[] { "lastNumber: Text", "clearBtn: Button", "randomBtn: Button", "curNumber: Text", "ClaimBtn: Button", "ClaimBtn/price: Text", "backBtn: Button" }, c => $@"
Canvas/ScratchPop/content/SelectPop/content/bg/{c}") + Lines(Enumerable.Range(0, 10), i => $@"
Canvas/ScratchPop/content/SelectPop/content/bg/grid/{i}/select: Button
Canvas/ScratchPop/content/SelectPop/content/bg/grid/{i}/select/Text: Text
Canvas/ScratchPop/content/SelectPop/content/bg/grid/{i}/clear: Button
Canvas/ScratchPop/content/SelectPop/content/bg/grid/{i}/clear/Text: Text") + @"
-Canvas/ScratchPop/content/lotteryGuide
Canvas/ScratchPop/content/lotteryGuide/content/back: Button
Canvas/ScratchPop/content/lotteryGuide/content/5: Text
-Canvas/FemaleBathCarPop
Canvas/FemaleBathCarPop/bg/claim: Button
Canvas/FemaleBathCarPop/bg/back: Button
-Canvas/FemaleBathPop
Canvas/FemaleBathPop/bg/claim: Button
Canvas/FemaleBathPop/bg/back: Button
-Canvas/mudSale
" + Lines(new[] { "sale1/remainTime: Text", "sale1/fillBg/fill: Image", "sale1/back: Button", "sale1/claim: Button", "sale2/content/value: Text", "sale2/content2/value: Text", "sale2/content3/value: Text", "sale2/reward/money: Text", "sale2/fillBg/fill: Image", "sale2/claim: Button", "sale2/claim/money: Text", "sale2/exit: Button", "sale2/back: Button", "-sale2/guideClaim: Button", "sale2/guideClaim/money: Text" }, c => c.StartsWith("-") ? $@"
-Canvas/mudSale/{c.Substring(1)}" : $@"
Canvas/mudSale/{c}") + @"
-Canvas/tiliPop
-Canvas/tiliPop/content/remain: Text
Canvas/tiliPop/content/Pop1/claim: Button
Canvas/tiliPop/content/Pop1/back: Button
Canvas/tiliPop/content/Pop2/back: Button
Canvas/tiliPop/content/Pop2/remain: Text
-Canvas/Title
Canvas/Title/back: Button
" + Lines(new[] { "curTitle: Text", "nextTitle: Text", "grid/imageBg/image: Image", "grid/imageBg/skillName: Text", "grid/imageBg/waitImage", "grid/areaBg: Image", "grid/areaBg/areaName: Text", "upgrade: Button", "upgrade/mask", "upgradeNot: Button", "unlockText", "waitText", "backBtn: Button" }, c => $@"
Canvas/Title/bg/{c}") + Lines(Enumerable.Range(1, 3), i => $@"
Canvas/Title/bg/requireBg/cell{i}/content: Text
Canvas/Title/bg/requireBg/cell{i}/true/target: Text
Canvas/Title/bg/requireBg/cell{i}/false/target: Text") + @"
Canvas/Title/bg/requireBg/mask
-Canvas/Title/upgradePop
Canvas/Title/upgradePop/name: Text
Canvas/Title/upgradePop/imageBg/image: Image
Canvas/Title/upgradePop/imageBg/name: Text
Canvas/Title/upgradePop/descriptionBg/description: Text
Canvas/Title/upgradePop/claim: Button
Canvas/Title/upgradePop/ring
-Canvas/Setting
Canvas/Setting/back: Button
" + Lines(new[] { "AudioBtn: Button", "HapticBtn: Button", "audio/true", "audio/false", "haptic/true", "haptic/false", "backBtn: Button", "xieyi: Button", "yinsi: Button" }, c => $@"
Canvas/Setting/bg/{c}") + @"
-Canvas/Skill
" + Lines(new[] { "back: Button", "skillGrid", "unlockDownBg", "downBg/toolBg/tool: Image", "downBg/name: Text", "downBg/level: Text", "downBg/buffBg/normal/cur: Text", "downBg/buffBg/normal/exp: Text", "downBg/buffBg/upgrade/cur: Text", "downBg/buffBg/upgrade/next: Text", "downBg/buffBg/upgrade/curExp: Text", "downBg/buffBg/upgrade/nextExp: Text", "unlockDownBg/toolBg/tool: Image", "unlockDownBg/content: Text", "downBg/jinxiu/price: Text", "downBg/tupoAd/free", "downBg/tupoAd/Text", "downBg/tupoAd/Image", "downBg/tupoAd/time: Text", "downBg/fillBg/fill: Image", "downBg/fillBg/fillText: Text", "downBg/jinxiu: Button", "downBg/jinxiu/peixunRemain/count: Text", "downBg/jinxiu/peixunRemain/time: Text", "downBg/jinxiuAd: Button", "downBg/jinxiuUnlock", "downBg/tupo: Button", "-downBg/GuideFinger", "downBg/tupoAd: Button", "downBg/manjiBtn", "downBg/jinxiuCountAd: Button" }, c => c.StartsWith("-") ? $@"
-Canvas/Skill/bg/{c.Substring(1)}" : $@"
Canvas/Skill/bg/{c}") + Lines(Enumerable.Range(0, 9), i => Lines(new[] { "selectedBtn: Button", "selected", "tool: Image", "unlockTool: Image", "unlockTool/Text: Text", "info/name: Text", "info/level: Text", "cd/time: Text", "tag: Image", "tag/Text: Text", "upgradeTag" }, c => $@"
Canvas/Skill/bg/skillGrid/{i}/{c}")) + @"
-Canvas/Skill/bg/linggan
Canvas/Skill/bg/linggan/mask/guang
Canvas/Skill/bg/linggan/deng/Star/0
Canvas/Skill/bg/linggan/deng/Star/1
Canvas/Skill/bg/linggan/count: Text
Canvas/Skill/bg/linggan/adBtn: Button
CanvasFlyGold: Canvas, FlyGold
CanvasFlyGold/target
CanvasFlyGold/generate
CanvasFlyGold/buffTarget
CanvasFlyGold/starTarget
CanvasFlyGold/tiliTarget
CanvasFlyGold/titleTarget

# the scene's models: six areas of ten new models and fewer old ones, a camera for each
" + Lines(Enumerable.Range(0, 6), a => Lines(Enumerable.Range(0, 10), i => $@"
Build/new{a}/{i}
Build/new{a}/{i}/pos1
Build/new{a}/{i}/pos2
Cameras/new{a}/{i}: CinemachineVirtualCamera") + Lines(Enumerable.Range(0, OldCount[a]), i => $@"
Build/old{a}/{i}
Cameras/old{a}/{i}: CinemachineVirtualCamera")) + @"

# the managers; Start runs in this order: those DevelopManager.Start calls first (FemaleBath.ShowEnter),
# those that answer its checks after it (MudSaleManager saves the car guide flag, which DevelopManager reads
# first; SkillManager's CheckPoint asks DevelopManager)
Managers: LevelDataInit, UIPenetrate, PsManager, MoneyManager2, TimeManager, OnlineRunManager, TiliRemainTime, SkillRemainTimeManager, TitleManager, GuideManager, PlotManager, VipManager, OnlineManager, ScratchManager, FemaleBath, TiliManager, SettingManager, AreaUnlockManager, LoadManager, StartGameBuild, DevelopManager, MudSaleManager, SkillManager
# the timers that run on through the other scenes, kept from the first load (BuildDevelop)
InstanceCreator: InstanceCreator
Linggan: LingganManager
Money: MoneyUpManager
Money/pos/linyu
Money/pos/paozao
Load/bg/tag
Load/bg/leftPos
Load/bg/rightPos
Load/bg/fill: Image
Load/bg/Text: Text

# the work finger (GuideManager's start hint); the tester panel behind the settings' buttons 1-4
WorkFinger: WorkFinger
Cheat: Cheat
" + Lines(Enumerable.Range(1, 4), i => $@"
Canvas/Setting/bg/cheat/{i}: Button") + @"
-Canvas/Setting/bg/cheat/Cheat
" + Lines(new[] { "100W", "999AD", "JS", "MUD", "SKILL", "TILI", "noAd" }, c => $@"
Canvas/Setting/bg/cheat/Cheat/{c}: Button") + @"

# the guides' spotlight targets (GuideManager)
Canvas/Common/bg/title/Image/mask
-Canvas/Title/bg/upgrade/mask/GuideFinger
Canvas/Main/OnlineEnter/mask
Canvas/OnlinePop/content/mask1
Canvas/OnlinePop/content/mask2
Canvas/Skill/bg/downBg/toolBg/mask
Canvas/Skill/bg/downBg/normalBtnMask
Canvas/Skill/bg/downBg/timeBtnMask
";

    /// <summary>The builder of each scene the game loads by name (and of the two it loads by none,
    /// under the example's names), run when it is loaded; the story's prefabs in Resources.</summary>
    public static void Register()
    {
        // Each entry is a lambda, so the hub is built again from scratch at every load of
        // "Develop" rather than reused.
        Host.Scenes["Develop"] = () => BuildDevelop().Load();
        // RubBack and GuideScene share one level builder and differ only in the guide flag.
        Host.Scenes["RubBack"] = () => BuildLevel().Load();
        Host.Scenes["GuideScene"] = () => BuildLevel(guide: true).Load();
        Host.Scenes["CarScene"] = () => BuildCar().Load();
        // The map's builder only makes the camera, MSMgr and the canvas. The map and its UI are
        // the Resources prefabs that StoryPrefabs puts in below.
        Host.Scenes["MainScene"] = () => BuildMainScene().Load();
        Host.Scenes["Facility"] = () => BuildFacility().Load();
        Host.Scenes["Acupuncture"] = () => BuildAcupuncture().Load();
        // Runs once per Register call, not per scene load, so every load of MainScene finds the
        // same prefab objects in Host.Resources.
        StoryPrefabs();
    }

    /// <summary>
    /// Concatenates one string per item. Each generator in this file starts its string with a
    /// newline, so the result is one list line per item, and an empty sequence gives "". For
    /// example, Range(0, 2) with i =&gt; "\nA{i}" gives "\nA0\nA1". Nested calls give every
    /// combination, so BathBricks yields 250 brick lines.
    /// </summary>
    static string Lines<T>(System.Collections.Generic.IEnumerable<T> items, System.Func<T, string> line) => string.Concat(items.Select(line));

    /// <summary>A new run of the program: builds the persistent objects, sets their inspector fields
    /// and loads them; registers the Resources prefabs the hub loads (the tip, the street's passers-by).</summary>
    public static SceneBuilder LoadPersistent()
    {
        InstanceCreator.IsHaveUsed = false; // a new run of the program: the game's static caches are empty
        // The prefab and sprite caches are cleared together with the InstanceCreator flag, so a
        // second run in the same process does not get objects left over from the first.
        Utils.prefabsDic.Clear();
        Utils.spriteDic.Clear();
        // The tip prefab is a RectTransform with one child named "Text" that carries the Text
        // component.
        GameObject tip = Host.Prefab("tip");
        tip.AddComponent<RectTransform>();
        Host.Prefab("Text").transform.SetParent(tip.transform, false);
        // GetChild(0) is the Text object parented just above, because it is the tip's only child.
        tip.transform.GetChild(0).gameObject.AddComponent<Text>();
        Host.Resources["tip"] = tip;
        // Makes five passer-by prefabs named Npc_01 to Npc_05. The name is "Npc_0" plus the index,
        // which gives two digits only up to 9.
        for (int i = 1; i <= 5; i++)
        {
            Host.Resources["Npc_0" + i] = Prefab("Npc_0" + i, typeof(NPCWalk));
            ((GameObject)Host.Resources["Npc_0" + i]).tag = "Npc";
        }
        // Global and LevelData share one object, which the Persistent list declares.
        SceneBuilder b = World.Build(Persistent);
        // The audio source is a separate prefab object, not a component on the AudioManager
        // object.
        b.Get<AudioManager>("AudioManager").audioSource = Prefab("audio", typeof(AudioSource));
        // the level's pain sounds: one at random, the guide's the fifth
        b.Get<AudioManager>("AudioManager").tongku = Enumerable.Range(0, 5).Select(_ => new AudioClip()).ToArray();
        // The objects are loaded first and marked DontDestroyOnLoad after that, so they are
        // already in the scene when marked.
        b.Load();
        // Only TGManager and AudioManager are marked here; Global is not marked in this method.
        Object.DontDestroyOnLoad(b["TGManager"]);
        Object.DontDestroyOnLoad(b["AudioManager"]);
        // Returned so that callers can reach Global, LevelData and the managers by path.
        return b;
    }

    /// <summary>Builds the hub with its inspector fields set; Load() puts it in the scene.</summary>
    public static SceneBuilder BuildDevelop()
    {
        SceneBuilder b = World.Build(Develop);
        // Overrides the builder's positions for each path in the table. Paths that are not in the
        // table keep the position the build gives them.
        foreach (var (path, at) in Positions) b[path].transform.position = at;
        // The visitor places' z is relative to the floor line. For example, bathOld0 at (3, 1)
        // ends up at (3, 0, 21), and zuoyu0 at (2, -1.5) ends up at (2, 0, 18.5).
        foreach (var (name, x, z) in VisitorPlaces) b["Visitors/" + name].transform.position = new Vector3(x, 0, z + Floor);
        // The UI over the whole screen: the scratch pop's backdrop covers the street while it is open.
        ((RectTransform)b["Canvas"].transform).sizeDelta = ((RectTransform)b["Canvas/ScratchPop"].transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        ((RectTransform)b["Canvas/ScratchPop/content/ScratchGuide/content/one/card"].transform).sizeDelta = CardSize;
        // All the hub's managers share the single "Managers" object, so each Get below reaches a
        // different component on that object.
        var dm = b.Get<DevelopManager>("Managers");
        dm.mask = b.Get<Image>("Canvas/mask");
        dm.mudCountText = b.Get<TextMesh>("MudCount");
        // One parent per area, six in all. Each new parent has children 0-9 with pos1 and pos2,
        // and each old parent has OldCount[a] children, which is 8 for every area.
        dm.newEquip = Enumerable.Range(0, 6).Select(a => b["Build/new" + a].transform).ToArray();
        dm.oldEquip = Enumerable.Range(0, 6).Select(a => b["Build/old" + a].transform).ToArray();
        // Camera parents follow the same layout as the model parents: ten cameras under each new
        // area and eight under each old area.
        dm.newCamera = Enumerable.Range(0, 6).Select(a => b["Cameras/new" + a].transform).ToArray();
        dm.oldCamera = Enumerable.Range(0, 6).Select(a => b["Cameras/old" + a].transform).ToArray();
        dm.viewCamera = b["Main Camera/viewCamera"].transform;
        dm.rubPlayCamera = b.Get<CinemachineVirtualCamera>("Cameras/rubPlay");
        dm.qiantaiCamera = b.Get<CinemachineVirtualCamera>("Cameras/qiantai");
        dm.linyuCamera = b.Get<CinemachineVirtualCamera>("Cameras/linyu");
        dm.paozaoCamera = b.Get<CinemachineVirtualCamera>("Cameras/paozao");
        dm.cuozaoCamera = b.Get<CinemachineVirtualCamera>("Cameras/cuozao");
        dm.zuoyuCamera = b.Get<CinemachineVirtualCamera>("Cameras/zuoyu");
        dm.sangnaCamera = b.Get<CinemachineVirtualCamera>("Cameras/sangna");
        dm.airMat = new Material();
        // Ten sprites per area, one for each of the area's ten new models.
        dm.area1Sprites = Sprites(10); dm.area2Sprites = Sprites(10); dm.area3Sprites = Sprites(10);
        dm.area4Sprites = Sprites(10); dm.area5Sprites = Sprites(10); dm.area6Sprites = Sprites(10);
        // The old-model sprite arrays also hold ten each, although each area lists only eight old
        // models.
        dm.area1SpritesOld = Sprites(10); dm.area2SpritesOld = Sprites(10); dm.area3SpritesOld = Sprites(10);
        dm.area4SpritesOld = Sprites(10); dm.area5SpritesOld = Sprites(10); dm.area6SpritesOld = Sprites(10);

        // The loading screen is the Load object, with its bar fill, text and the two end points of
        // the tag.
        b.Get<LoadManager>("Managers").loadGo = b["Load"];
        b.Get<TitleManager>("Managers").title = b["Canvas/Title"];
        b.Get<SettingManager>("Managers").setting = b["Canvas/Setting"];
        // Particle and animation prefabs come from Host.Prefab and are not children of the hub.
        b.Get<PsManager>("Managers").buildPs = Host.Prefab("buildPs");
        var guide = b.Get<GuideManager>("Managers");
        guide.dazaPs = Host.Prefab("dazaPs");
        // bossGuide is listed with a leading '-', like the other objects in the list that start
        // hidden.
        guide.bossGuideCamera = b["Cameras/bossGuide"];
        guide.bossGuideAnima = Host.Prefab("bossGuideAnima");
        var plot = b.Get<PlotManager>("Managers");
        plot.lihuiPop = b["Plot/lihuiPop"].transform;
        plot.vipPop = b["Plot/vipPop"].transform;
        plot.qiantaiPop = b["Plot/qiantaiPop"].transform;
        plot.meiAnimator = b.Get<Animator>("Plot/lihuiPop/mei1");
        // vip2 is the only one of these three plot people listed with a leading '-'.
        plot.vip1Person = b["Plot/vip1"]; plot.vip2Person = b["Plot/vip2"]; plot.normalPerson = b["Plot/normal"];
        var vip = b.Get<VipManager>("Managers");
        // The VIP prefab gets a pathfinding agent, a destination setter, a child "model" with an
        // Animator, and then VipCustomer.
        vip.vipMan = Prefab("vipMan", typeof(Pathfinding.AIPath));
        vip.vipMan.AddComponent<Pathfinding.AIDestinationSetter>();
        // Passing false keeps the child's local position at the prefab's origin instead of keeping
        // its world position.
        Prefab("model", typeof(Animator)).transform.SetParent(vip.vipMan.transform, false);
        vip.vipMan.AddComponent<VipCustomer>();
        vip.birthPos = b["Vip/birth"].transform;
        vip.targetPos = b["Vip/target"].transform;
        vip.leavePos = b["Vip/leave"].transform;
        var areas = b.Get<AreaUnlockManager>("Managers");
        // Five entries per unlock array (k = 0-4). Six AreaTrigger objects are listed, so these
        // arrays are one shorter than the trigger list.
        areas.oldGos = Enumerable.Range(0, 5).Select(k => b["Areas/old" + k]).ToArray();
        areas.newGos = Enumerable.Range(0, 5).Select(k => b["Areas/new" + k]).ToArray();
        areas.unlockGos = Enumerable.Range(0, 5).Select(k => b["Areas/unlock" + k]).ToArray();
        areas.unlockPs = Enumerable.Range(0, 5).Select(k => b["Areas/ps" + k]).ToArray();
        areas.linyuPs = b["Areas/linyuPs"];
        areas.paozaoPs = b["Areas/paozaoPs"];
        areas.sangnaPs = b["Areas/sangnaPs"];
        // Every unlock camera point stands at View, because the Positions table appends all five
        // as View.
        areas.unlockCameraPos = Enumerable.Range(0, 5).Select(k => b["Areas/cameraPos" + k].transform).ToArray();
        // Five title sprites, matching the five unlock arrays above.
        areas.titleUnlockImage = Sprites(5);
        var money = b.Get<MoneyUpManager>("Money");
        money.posParent = b["Money/pos"].transform;
        // The money-up popup is built as its own prefab outside the hub's list, with a sprite
        // child.
        money.moneyUp = SceneBuilder.Build("moneyUp: MoneyUpAnima\nmoneyUp/sprite: SpriteRenderer")["moneyUp"];
        var scratch = b.Get<ScratchManager>("Managers");
        scratch.scratchCamera = b["Cameras/scratch"];
        // Two separate scratch ticket prefabs: a single card and a five-card sheet.
        scratch.oneTicket = Ticket(false);
        scratch.fiveTicket = Ticket(true);
        // The bath camera starts hidden at (12, -8, -30). That is the main camera's depth, moved
        // right and down to the bath's board and cart, which are at x = 6.
        b.Get<FemaleBath>("Managers").femaleCamera = b["Cameras/female"];
        b.Get<Cheat>("Cheat").cheat = b["Canvas/Setting/bg/cheat"];
        // Fills the visitors' manager and the street, desk and robot fields.
        Visitors(b);
        // These bone paths are made with Make instead of being listed in Develop, because in the
        // list format a colon starts the component list.
        b.Make("女澡堂/worker/person/mixamorig:Hips/brickPos");
        b.Make("女澡堂/tuiche/mixamorig:Hips/parent");
        var mud = b.Get<MudSaleManager>("Managers");
        // Both sale panels' back buttons close the sale through the same MudSaleManager method.
        b.Get<Button>("Canvas/mudSale/sale1/back").onClick.AddListener(mud.CloseSale);
        b.Get<Button>("Canvas/mudSale/sale2/back").onClick.AddListener(mud.CloseSale);
        // Kept across scenes by InstanceCreator (once a run of the program): the mud sale's countdown
        // goes on in the truck scene and the levels; the bath's work time is counted during a shift.
        b.Get<InstanceCreator>("InstanceCreator").instances = new[] { Prefab("MudSaleRemainTime", typeof(MudSaleRemainTime)), Prefab("FemaleBathRemainTime", typeof(FemaleBathRemainTime)) };
        var skill = b.Get<SkillManager>("Managers");
        // Nine sprites per skill array, one per cell in skillGrid 0-8.
        skill.skillSprite1 = Sprites(9); skill.skillSprite2 = Sprites(9); skill.skillSprite3 = Sprites(9);
        skill.skillSpriteShadow = Sprites(9); skill.skillSpriteShadow2 = Sprites(9); skill.tagSprites = Sprites(9);
        // The cell that shows an added skill is a separate prefab with its own image and text.
        skill.skillAddCell = SceneBuilder.Build("skillAddCell: SkillCellAnima\nskillAddCell/image: Image\nskillAddCell/text: Text")["skillAddCell"];
        var online = b.Get<OnlineManager>("Managers");
        // OnlineManager and CustomerNewManager get the same desk transform, Scene/qiantai, which
        // stands at (0, 0, 20).
        online.qiantaiPos = b["Scene/qiantai"].transform;
        // Each flying icon is its own prefab with an Image, made by Prefab under its own name.
        online.flyGold = Prefab("onlineGold", typeof(Image)).transform;
        online.flyExp = Prefab("onlineExp", typeof(Image)).transform;
        online.flyGoldWithText = Prefab("flyGoldWithText", typeof(Image)).transform;
        online.flyExpWithText = Prefab("flyExpWithText", typeof(Image)).transform;
        online.flySkillExp = Prefab("flySkillExp", typeof(Image)).transform;
        var fly = b.Get<FlyGold>("CanvasFlyGold");
        fly.flyGold = Prefab("flyGold", typeof(Image)).transform;
        fly.flyTili = Prefab("flyTili", typeof(Image)).transform;
        fly.flyStar = Prefab("flyStar", typeof(Image)).transform;
        fly.flyTitle = Prefab("flyTitle", typeof(Image)).transform;
        fly.flyBuff = Prefab("flyBuff", typeof(Image)).transform;
        // FlyGold's icons start at the generate point and fly to one of the five target children
        // of CanvasFlyGold.
        fly.generatePos = b["CanvasFlyGold/generate"].transform;
        fly.targetPos = b["CanvasFlyGold/target"].transform;
        fly.targetBuffPos = b["CanvasFlyGold/buffTarget"].transform;
        fly.targetStarPos = b["CanvasFlyGold/starTarget"].transform;
        fly.targetTiliPos = b["CanvasFlyGold/tiliTarget"].transform;
        fly.targetTitlePos = b["CanvasFlyGold/titleTarget"].transform;
        fly.moneyScale = b["Canvas/Common/bg/money"].transform;
        // Both experience scale targets are the title bar's transform.
        fly.expScale1 = fly.expScale2 = b["Canvas/Common/bg/title"].transform;
        fly.tiliScale = b["Canvas/Common/bg/tili"].transform;
        return b;
    }

    /// <summary>The visitors' manager's places and prefabs, the changing room, the street's corners,
    /// the desk clerk's idles and the robot's lanes.</summary>
    static void Visitors(SceneBuilder b)
    {
        // The changing room is a thin trigger wall, 0.1 wide in x and 8 deep in z. At x = 0.5 and
        // z = 20 it spans z = 16 to 24. A visitor crosses it when going from the desk side (x ≤ 0)
        // to the facilities (x ≥ 1), for example from birth at z = 22 to bathOld0 at z = 21.
        var change = b.Get<BoxCollider>("Visitors/Change");
        change.isTrigger = true;
        change.size = new Vector3(0.1f, 2, 8);
        // Looks up a visitor place by its name under Visitors.
        Transform V(string name) => b["Visitors/" + name].transform;
        // Builds name0 to name(n-1). For example, Row("target", 3) gives target0, target1 and
        // target2, the names VisitorPlaces lists.
        Transform[] Row(string name, int n) => Enumerable.Range(0, n).Select(i => V(name + i)).ToArray();
        var m = b.Get<CustomerNewManager>("Visitors");
        m.aiTargetPos = Row("target", 3);
        m.bathOldPos = Row("bathOld", 2);
        m.bathNewPos = Row("bathNew", 2);
        // The leave and birth places are single-element arrays.
        m.aiLeavePos = new[] { V("leave") };
        m.aiBirthPos = new[] { V("birth") };
        m.aiInitPos = Row("init", 2);
        m.rubPos = V("rub"); m.rubTargetPos = V("rubTarget"); m.cuozaoPos = V("cuozao"); m.idlePos = V("idle");
        m.qiantaiPos = b["Scene/qiantai"].transform; m.cuozaoPerson = V("person"); m.iceboxPos = V("icebox");
        // The fridge fields hold the parents; their door children are left and right (the old
        // fridge has only right).
        m.newIcebox = V("newIcebox"); m.oldIcebox = V("oldIcebox");
        m.zuoyuPos = Row("zuoyu", 4);
        m.sangnaTargetPos = Row("sangna", 5); m.sangnaOldPos = Row("sangnaOld", 5); m.sangnaNewPos = Row("sangnaNew", 5);
        // The road field is the parent, whose children a and b are the road's two ends.
        m.roadPos = V("road");
        // One road-walker prefab, tagged "Walker" to tell it apart from the street's "Npc"
        // passers-by.
        m.roadCustomers = new[] { Prefab("walker", typeof(Animator)) };
        m.roadCustomers[0].tag = "Walker";
        // a visitor: two outfits and three hair styles, a bath outfit, the effects; a body that the
        // changing room's trigger meets
        SceneBuilder g = SceneBuilder.Build(@"
guest#Guest: AIPath, AIDestinationSetter, DevelopCustomer, Rigidbody, BoxCollider
guest/youth/normal/shirt: Animator, SkinnedMeshRenderer
guest/youth/normal/coat: Animator, SkinnedMeshRenderer
guest/youth/bath/towel: Animator, SkinnedMeshRenderer
guest/youth/hair/h0
guest/youth/hair/h1
guest/youth/hair/h2
guest/youth/linyu: ParticleSystem
guest/change: ParticleSystem
guest/steam: ParticleSystem");
        // The steam particle system fills DevelopCustomer's hairPs field.
        g.Get<DevelopCustomer>("guest").hairPs = g.Get<ParticleSystem>("guest/steam");
        // A kinematic body is not moved by physics, but it still gives trigger contacts with the
        // changing room's wall.
        g.Get<Rigidbody>("guest").isKinematic = true;
        // The visitor's body is a 0.3 × 2 × 0.3 box, narrow enough to pass the 0.1-wide wall in
        // one crossing.
        g.Get<BoxCollider>("guest").size = new Vector3(0.3f, 2, 0.3f);
        // One guest prefab is the only entry in the manager's customer list.
        m.customers = new[] { g["guest"] };

        var street = b.Get<CreateNPC>("Street");
        // The street's two corners, placed by the Positions table at z = 24 and z = 30, are handed
        // to CreateNPC through Serialized.
        foreach (string corner in new[] { "leftDown", "rightUp" })
            Serialized(street, corner, b["Street/" + corner].transform);
        // The desk clerk has three idle animations.
        b.Get<QiantaiAnima>("Scene/qiantai/clerk").animaCount = 3;
        // The robot gets the lane parent; its children 0-2 each hold a p and a q end.
        b.Get<RobotMove>("Robot").moveArea = b["RobotArea"].transform;
    }

    /// <summary>
    /// The reward children under each card's result. "thank" has no component; the other four each
    /// carry a count Text. Both ticket layouts use this list.
    /// </summary>
    static readonly string[] Results = { "thank", "money/count: Text", "title/count: Text", "tili/count: Text", "skill/count: Text" };

    /// <summary>The scratch card prefabs (assets outside the scene): one card, and five under
    /// "five" with their reward slots; each card is CardSize on screen.</summary>
    static Transform Ticket(bool five)
    {
        // The cards' size is set after the layout is built, over every EraseProgress found
        // including hidden ones, so the single card and all five cards get CardSize.
        Transform ticket = TicketLayout(five);
        foreach (EraseProgress card in ticket.GetComponentsInChildren<EraseProgress>(true)) ((RectTransform)card.transform).sizeDelta = CardSize;
        return ticket;
    }

    /// <summary>
    /// Returns the root transform, "five" or "one". The five-card sheet has cards 0-4, each with a
    /// back button, result children and a reward slot under bg/reward whose four reward icons are
    /// listed with a leading '-'.
    /// </summary>
    static Transform TicketLayout(bool five) => five
        ? SceneBuilder.Build(Lines(Enumerable.Range(0, 5), i => $@"
five/five/{i}/card: RectTransform, ScratchCardManager, EraseProgress
five/five/{i}/back: Button
five/five/{i}/back/Text: Text
-five/bg/reward/{i}/content
five/bg/reward/{i}/content/reward: Text" + Lines(Results, r => $@"
five/five/{i}/result/{r}") + Lines(new[] { "money", "title", "tili", "skill" }, r => $@"
-five/bg/reward/{i}/content/{r}")))["five"].transform
        : SceneBuilder.Build(@"
one/ScratchCard: RectTransform, ScratchCardManager, EraseProgress
one/back: Button
one/back/Text: Text" + Lines(Results, r => $@"
one/ScratchCard/result/{r}"))["one"].transform;

    /// <summary>
    /// Makes n separate new Sprite objects.
    /// </summary>
    static Sprite[] Sprites(int n) => Enumerable.Range(0, n).Select(_ => new Sprite()).ToArray();

    /// <summary>
    /// Makes a prefab object through Host.Prefab and adds the given component type to it.
    /// </summary>
    static GameObject Prefab(string name, System.Type component)
    {
        GameObject go = Host.Prefab(name);
        // AddComponent takes the Type at run time, so one helper covers every component used
        // above.
        go.AddComponent(component);
        return go;
    }
}
