using System.Linq;
using System.Reflection;
using PaintIn3D;
using PaintIn3D.Examples;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level ("RubBack"): MainManager, the upsell bar, the extra offer, the bill and the feedback
/// pop-ups, and the four bodies of MainManager.bodyScene. The back, the arm and the leg each hold
/// the nine treatment nodes in MainManager's order (brush, pox, cupping, guasha, milk, wine,
/// pluck, ear, pin); the milk and the wine bath are one node (one MilkBathManager a body plays
/// both), the ear node of these bodies is empty (the ear is played on the ear body). Each node
/// holds its mini-game's objects. The bill's coins fly in on the hub's FlyGold (on its start after
/// the claim), which the level does not hold. "GuideScene" is the same list played without MainManager:
/// GuideScenePlayCheck shows the tutorial's or the VIP guest's body and starts its scrub or bath.
/// </summary>
public static partial class Scenes
{
    static readonly string[] Bodies = { "back", "arm", "leg" };

    /// <summary>The nodes in MainManager's order (backPlays, armPlays, legPlays).</summary>
    public static readonly string[] Nodes = { "Brush", "Pox", "Cupping", "Guasha", "MilkBath", "MilkBath", "Pluck", "Ear", "Pin" };

    /// <summary>The node of each treatment (LevelData.toolQueue's names), as MainManager sorts them.</summary>
    public static readonly System.Collections.Generic.Dictionary<string, string> NodeOf = new System.Collections.Generic.Dictionary<string, string>
    {
        { "搓背", "Brush" }, { "挤痘", "Pox" }, { "奶浴", "MilkBath" }, { "脱毛", "Pluck" }, { "拔火罐", "Cupping" },
        { "采耳", "Ear" }, { "针灸", "Pin" }, { "刮痧", "Guasha" }, { "红酒浴", "MilkBath" },
    };

    /// <summary>Each node's height under its body: the pin node lies on top (PinManager casts its
    /// rays on every layer), the others under it, apart, so that a tool of one never touches the
    /// models of another.</summary>
    static readonly (string node, float y)[] NodeHeights =
        { ("Pin", 0f), ("Brush", -0.1f), ("Pox", -0.2f), ("Cupping", -0.3f), ("Guasha", -0.4f), ("MilkBath", -0.5f), ("Pluck", -0.6f), ("Ear", 0f) };

    /// <summary>Pit slots of the pimple game, cup points, pin spots.</summary>
    const int PoxPits = 6, CupPoints = 6, PinSpots = 4;

    /// <summary>What both level scenes hold. A body's play area is 0.2 x 0.32 around its centre,
    /// seen from the camera 0.4 above the top node; the back's brush and the leg's bath are the
    /// ones the guide scene starts (the level's MainManager shows its own).</summary>
    public static readonly string Level = @"
Main Camera#MainCamera: Camera
EventSystem: EventSystem
Manager: LevelDataInit, SellManager, NewCellManager, SettleManager, MoneyManager2, FullAdTime, ComfortManager
Canvas: Canvas
-Canvas/mask: Image
-Canvas/Mask: Image
Canvas/Slider/null
Canvas/Slider/brush/fill: Image
-Canvas/Progress/fill: Image
-Canvas/Guide/BrushGuide/step1Text
-Canvas/Guide/BrushGuide/step2Text
-Canvas/Guide/poxGuideText
-Canvas/Guide/MilkBathGuide/step1_milk
-Canvas/Guide/MilkBathGuide/step1_wine
-Canvas/Guide/MilkBathGuide/step2_milk
-Canvas/Guide/MilkBathGuide/step2_wine
-Canvas/Guide/PluckGuide/0
-Canvas/Guide/PluckGuide/1
-Canvas/Guide/CuppingGuide/g0
-Canvas/Guide/CuppingGuide/g1
-Canvas/Guide/CuppingGuide/g2
-Canvas/Guide/PinGuide
-Canvas/Guide/GuashaGuide
-Canvas/PoxGuide: PoxGuide
Canvas/PoxGuide/finger/finger: Image
Canvas/PoxGuide/finger/arrow: Image
Canvas/PoxGuide/ring/1: Image
Canvas/PoxGuide/ring/2: Image
Canvas/PoxGuide/initPos
Canvas/NewSell/bg: Image
Canvas/NewSell/bg/target/tool: Image
Canvas/NewSell/point: Image
Canvas/NewSell/fillBg/addition: Text
Canvas/NewSell/fillBg/fill: Image
-Canvas/NewSell/fillBg/fail: Image
Canvas/NewSell/sellBtn: Image, Button
Canvas/NewSell/sellBtn/count: Text
-Canvas/NewSell/failPop
Canvas/NewSell/failPop/bg/circle: Image
Canvas/NewSell/failPop/bg/tool: Image
Canvas/NewSell/failPop/bg/claim: Button
Canvas/NewSell/failPop/bg/claim/rate: Text
-Canvas/NewSell/failPop/bg/guideClaim: Button
Canvas/NewSell/failPop/bg/guideClaim/rate: Text
Canvas/NewSell/danmu/success: Text
Canvas/NewSell/danmu/fail: Text
Canvas/NewSell/danmu/star: Image
Canvas/NewSell/danmu/up
Canvas/NewSell/danmu/down
-Canvas/NewSell/successPop
Canvas/NewSell/successPop/bg/claim: Button
Canvas/NewSell/successPop/bg/rate: Text
Canvas/NewSell/successPop/bg/tool: Image
-Canvas/NewSell/rotate: Image
-Canvas/NewSell/GuideFinger
-Canvas/Sell
Canvas/Sell/bg/title
-Canvas/Sell/bg/Success
-Canvas/Sell/bg/Fail
-Canvas/Sell/bg/SuccessBg: Image
Canvas/Sell/bg/SuccessBg/ring: Image
Canvas/Sell/bg/back: Button
Canvas/Sell/bg/back/text: Text
" + Lines(Enumerable.Range(0, 3), i => $@"
Canvas/Sell/bg/CellParent/c{i}: Image
Canvas/Sell/bg/CellParent/c{i}/typeImage: Image
Canvas/Sell/bg/CellParent/c{i}/typeName: Text
Canvas/Sell/bg/CellParent/c{i}/reward: Text
Canvas/Sell/bg/CellParent/c{i}/Btn: Button
-Canvas/Sell/bg/CellParent/c{i}/selected
-Canvas/Sell/bg/CellParent/c{i}/success
-Canvas/Sell/bg/CellParent/c{i}/fail
-Canvas/Sell/bg/Descrip/d{i}") + Lines(new[] { "normal", "rate", "ad", "success", "fail" }, n => $@"
-Canvas/Sell/bg/Button/{n}: Button") + @"
-Canvas/Settle
Canvas/Settle/bg/Mask/shadow: Image
-Canvas/Settle/bg/x5
-Canvas/Settle/bg/x5Mask
Canvas/Settle/bg/Mask/CheckList/grid/vip/cell
" + Lines(new[] { "Buff/Reward: Text", "Buff/Buff: Text", "Normal/Reward: Text", "Normal/star: Text", "Mud/mud: Text", "DoubleClaim: Button", "DoubleClaim/Reward: Text", "DoubleClaim/star: Text", "Claim: Button" }, c => $@"
Canvas/Settle/bg/Mask/CheckList/down/{c}") + @"
Canvas/Settle/bg/Mask/CheckList/down/Buff: Button, SettleBuffTip
-Canvas/Settle/bg/Mask/CheckList/down/Buff/tip" + Lines(new[] { "normal/r0" }.Concat(Enumerable.Range(0, 4).Select(i => "vip/normal/v" + i)), row => Lines(new[] { "name", "price", "exp" }, t => $@"
Canvas/Settle/bg/Mask/CheckList/grid/{row}/{t}: Text")) + Lines(Enumerable.Range(0, 4), i => $@"
Canvas/Settle/bg/Mask/CheckList/grid/vip/normal/v{i}/rate/rate: Text") + Lines(Bodies, BodyLines) + @"
-Body/ear
-Body/ear/Ear: New_EarMgr
Body/ear/Ear/camera: Camera
Body/ear/Ear/far
Body/ear/Ear/close
Body/ear/Ear/light/lamp: Light
";

    /// <summary>A body's nine nodes and their mini-games; the body and its nodes start hidden but
    /// for the nodes the guide scene plays (MainManager shows the level's own).</summary>
    static string BodyLines(string b) => $@"
-Body/{b}
-Body/{b}/Pin: PinManager, Animator
Body/{b}/Pin/step1fx: ParticleSystem
Body/{b}/Pin/pinPos
Body/{b}/Pin/Cube
Body/{b}/Pin/body: BoxCollider, SkinnedMeshRenderer
Body/{b}/Pin/bed: BoxCollider" + Lines(Enumerable.Range(0, PinSpots), i => $@"
-Body/{b}/Pin/PointParent/c{i}") + Lines(Enumerable.Range(0, 10), i => $@"
Body/{b}/Pin/linePoint/l{i}: MeshRenderer") + $@"
-Body/{b}/Pin/linePoint
{(b == "back" ? "" : "-")}Body/{b}/Brush: BrushManager, MeshRenderer
Body/{b}/Brush/Rub: SkinnedMeshRenderer, MeshCollider, UpdateMeshCollider
Body/{b}/Brush/Paint: P3dChannelCounter, MeshRenderer, BoxCollider
Body/{b}/Brush/FillBgBrush/Fill: SpriteRenderer
Body/{b}/Brush/FillBgMud/Fill: SpriteRenderer
Body/{b}/Brush/bound/up
Body/{b}/Brush/bound/down
Body/{b}/Brush/bound/left
Body/{b}/Brush/bound/right
Body/{b}/Brush/FadePaint/toolParent
Body/{b}/Brush/mudDestroy: BoxCollider, MudDestroy
Body/{b}/Brush/mudEndPos
Body/{b}/Brush/clearNormal
Body/{b}/Brush/clearYouqi
Body/{b}/Brush/Brush: BrushController, P3dPaintSphere
Body/{b}/Brush/Brush/b: ParticleSystem
Body/{b}/Brush/MudGenerate: MudGenerate
Body/{b}/Brush/MudGenerate/mud
Body/{b}/Brush/Ball: MudSphereController, Rigidbody
-Body/{b}/Brush/Ball/Sphere: BoxCollider, MudSphereTrigger
Body/{b}/Brush/Ball/fx: ParticleSystem
Body/{b}/Brush/step1Fx: ParticleSystem
-Body/{b}/Pox: SmallPoxManager, Animator
Body/{b}/Pox/initPos
Body/{b}/Pox/arrow
Body/{b}/Pox/hand/left: PoxLeftHandController
Body/{b}/Pox/hand/left/toolParent2
Body/{b}/Pox/hand/right/FillBg/Fill: SpriteRenderer
Body/{b}/Pox/hand/right/toolParent1
Body/{b}/Pox/hand/leftPos" + Lines(Enumerable.Range(0, PoxPits), i => Lines(new[] { "a", "b" }, v => $@"
Body/{b}/Pox/pits/p{i}/{v}/pox
Body/{b}/Pox/pits/p{i}/{v}/targetPos
Body/{b}/Pox/pits/p{i}/{v}/fx: ParticleSystem")) + $@"
-Body/{b}/Cupping: CuppingManager
Body/{b}/Cupping/target
Body/{b}/Cupping/bound/up
Body/{b}/Cupping/bound/down
Body/{b}/Cupping/bound/left
Body/{b}/Cupping/bound/right
Body/{b}/Cupping/person/skin: MeshCollider
Body/{b}/Cupping/body: BoxCollider
Body/{b}/Cupping/back: Animator
Body/{b}/Cupping/back/fade: P3dGraduallyFade" + Lines(Enumerable.Range(0, CupPoints), i => $@"
Body/{b}/Cupping/pos{i}
Body/{b}/Cupping/points/point{i}: CuppingPoint, P3dPaintSphere, BoxCollider
Body/{b}/Cupping/points/point{i}/Paint
-Body/{b}/Cupping/points/point{i}/PaintRing: P3dPaintDecal
Body/{b}/Cupping/points/point{i}/fx1: ParticleSystem
Body/{b}/Cupping/points/point{i}/fx2: ParticleSystem
Body/{b}/Cupping/points/point{i}/fx4: ParticleSystem
Body/{b}/Cupping/points/point{i}/fx5: ParticleSystem") + $@"
-Body/{b}/Guasha: GuashaManager
Body/{b}/Guasha/initPos
Body/{b}/Guasha/birthPos
Body/{b}/Guasha/guashaban: GuashaController, BoxCollider, Rigidbody
Body/{b}/Guasha/guashaban/toolParent
-Body/{b}/Guasha/guashaban/Paint1: P3dPaintSphere
-Body/{b}/Guasha/guashaban/Paint2: P3dPaintSphere
Body/{b}/Guasha/finishFx: ParticleSystem
Body/{b}/Guasha/bound/up
Body/{b}/Guasha/bound/down
Body/{b}/Guasha/bound/left
Body/{b}/Guasha/bound/right
Body/{b}/Guasha/FillBg/Fill: SpriteRenderer
Body/{b}/Guasha/body: BoxCollider
Body/{b}/Guasha/back: Animator
Body/{b}/Guasha/counter: P3dChannelCounter, BoxCollider
Body/{b}/Guasha/counter2: P3dChannelCounter, BoxCollider
{(b == "leg" ? "" : "-")}Body/{b}/MilkBath: MilkBathManager
Body/{b}/MilkBath/person: SkinnedMeshRenderer, P3dChannelCounter, BoxCollider
Body/{b}/MilkBath/skin: SkinnedMeshRenderer
Body/{b}/MilkBath/body: BoxCollider
Body/{b}/MilkBath/Step1/milk: WineController, P3dPaintSphere
Body/{b}/MilkBath/Step1/milk/toolParent
Body/{b}/MilkBath/Step1/wine: WineController, P3dPaintSphere
Body/{b}/MilkBath/Step1/wine/toolParent
Body/{b}/MilkBath/Step1/birthPos
Body/{b}/MilkBath/Step1/initPos
-Body/{b}/MilkBath/Step2: WineHandController
Body/{b}/MilkBath/Step2/left/hand: Animator
Body/{b}/MilkBath/Step2/left/fxPos
Body/{b}/MilkBath/Step2/right/hand: Animator
Body/{b}/MilkBath/Step2/right/fxPos
Body/{b}/MilkBath/Step2/lianyiLeft
Body/{b}/MilkBath/Step2/lianyiRight
-Body/{b}/MilkBath/Step2/Paint: P3dPaintDecal, WineTagAnima, P3dPaintSphere
Body/{b}/MilkBath/Step2/LeftBirthPos
Body/{b}/MilkBath/Step2/RightBirthPos
Body/{b}/MilkBath/step1fx: ParticleSystem
Body/{b}/MilkBath/bound/up
Body/{b}/MilkBath/bound/down
Body/{b}/MilkBath/bound/left
Body/{b}/MilkBath/bound/right
Body/{b}/MilkBath/cucao
-Body/{b}/Pluck: PluckManager, Animator
Body/{b}/Pluck/bound/leftUp
Body/{b}/Pluck/bound/rightDown
Body/{b}/Pluck/hairParent
Body/{b}/Pluck/back: Animator, PluckBackController, BoxCollider
Body/{b}/Pluck/area: BoxCollider
Body/{b}/Pluck/step1fx: ParticleSystem
Body/{b}/Pluck/boundMove/up
Body/{b}/Pluck/boundMove/down
Body/{b}/Pluck/boundMove/left
Body/{b}/Pluck/boundMove/right
Body/{b}/Pluck/Step1/pluck: PluckController
Body/{b}/Pluck/Step1/pluck/toolParent
-Body/{b}/Pluck/Step1/pluck/paint: BoxCollider, HairChange, Rigidbody
Body/{b}/Pluck/Step1/initPos
Body/{b}/Pluck/Step1/birthPos
Body/{b}/Pluck/red" + Lines(Enumerable.Range(1, 8), i => $@"
Body/{b}/Pluck/model{i}") + $@"
-Body/{b}/Ear";

    /// <summary>The level's driver.</summary>
    public static readonly string RubBack = Level + "\nMain: MainManager";

    /// <summary>The guided level: GuideScenePlayCheck in place of MainManager, with the views
    /// PlayViewChange switches.</summary>
    public static readonly string GuideScene = Level + @"
Guide: GuideScenePlayCheck
View: PlayViewChange
-View/viewMan
-View/viewWoman
-View/viewGuide
-View/posInit";

    /// <summary>Builds a level scene with its inspector fields and registers the Resources
    /// prefabs its scripts load; Load() puts it in the scene.</summary>
    public static SceneBuilder BuildLevel(bool guide = false)
    {
        LevelResources();
        SceneBuilder b = World.Build(guide ? GuideScene : RubBack);
        void At(string path, float x, float y, float z) => b[path].transform.localPosition = new Vector3(x, y, z);
        void Box(string path, float x, float y, float z) => b.Get<BoxCollider>(path).size = new Vector3(x, y, z);
        // a paint sphere: the alpha it paints and its radius
        void Paints(string path, float alpha, float radius)
        {
            var sphere = b.Get<P3dPaintSphere>(path);
            sphere.Color = new Color(1, 1, 1, alpha);
            sphere.Radius = radius;
        }
        GameObject[] Skins(string name, params System.Type[] components) => Enumerable.Range(1, 3).Select(i => Prefab(name + i, components)).ToArray();

        At("Main Camera", 0, 0.4f, 0);
        b["Main Camera"].transform.eulerAngles = new Vector3(90, 0, 0);
        var canvas = (RectTransform)b["Canvas"].transform;
        canvas.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
        b.Get<RectTransform>("Canvas/NewSell/bg").sizeDelta = new Vector2(600, 60);
        b.Get<RectTransform>("Canvas/Settle/bg/Mask/shadow").sizeDelta = new Vector2(600, 841);
        var sell = b.Get<SellManager>("Manager");
        sell.sell = b["Canvas/Sell"];
        sell.cellSprites1 = Sprites(9); sell.cellSprites2 = Sprites(9); sell.cellSprites3 = Sprites(9);
        sell.cellBgSprites = Sprites(3);
        b.Get<SettleManager>("Manager").settleNew = b["Canvas/Settle"];

        foreach (string body in Bodies)
        {
            string p = "Body/" + body + "/";
            foreach (var (node, y) in NodeHeights) At(p + node, 0, y, 0);

            // the scrub: the dirty layer counted covered, the brush clears it and drops mud, the ball rolls it up
            b[p + "Brush/Rub"].layer = 12;
            b.Get<SkinnedMeshRenderer>(p + "Brush/Rub").sharedMesh.bounds = new Bounds(Vector3.zero, new Vector3(0.2f, 0.02f, 0.32f));
            b[p + "Brush/Paint"].layer = 2;
            At(p + "Brush/Paint", 0, 0.01f, 0);
            Box(p + "Brush/Paint", 0.2f, 0.002f, 0.32f);
            At(p + "Brush/bound/up", 0, 0, 0.15f); At(p + "Brush/bound/down", 0, 0, -0.15f);
            At(p + "Brush/bound/left", -0.09f, 0, 0); At(p + "Brush/bound/right", 0.09f, 0, 0);
            At(p + "Brush/Brush", -0.09f, 0.01f, 0.15f);
            At(p + "Brush/Ball", -0.09f, 0.05f, 0.15f);
            b[p + "Brush/Ball"].transform.localScale = Vector3.one * 0.05f;
            b.Get<Rigidbody>(p + "Brush/Ball").isKinematic = true;
            b[p + "Brush/Ball/Sphere"].layer = 11;
            b.Get<BoxCollider>(p + "Brush/Ball/Sphere").isTrigger = true;
            Box(p + "Brush/Ball/Sphere", 1.2f, 1.2f, 1.2f);
            At(p + "Brush/mudDestroy", 0, 0, 0.3f); // beyond the neck, out of the ball's reach
            Box(p + "Brush/mudDestroy", 0.2f, 0.02f, 0.05f);
            b.Get<BoxCollider>(p + "Brush/mudDestroy").isTrigger = true;
            At(p + "Brush/mudEndPos", 0.2f, 0.1f, 0.2f);
            var brush = b.Get<BrushManager>(p + "Brush");
            brush.enabled = !guide;
            brush.brushController = b.Get<BrushController>(p + "Brush/Brush");
            brush.mudGenerate = b.Get<MudGenerate>(p + "Brush/MudGenerate");
            brush.mudSphereController = b.Get<MudSphereController>(p + "Brush/Ball");
            brush.zangMat = Materials(3);
            brush.youqiMat = Materials(1); // one oily look: a higher look number is clamped
            brush.mesh = b.Get<MeshRenderer>(p + "Brush");
            brush.clearNormal = b[p + "Brush/clearNormal"];
            brush.clearYouqi = b[p + "Brush/clearYouqi"];
            brush.mudGenerate.mudPrefab = Enumerable.Range(1, 3).Select(i => Prefab("mud" + i, typeof(BoxCollider))).ToArray();
            foreach (GameObject mud in brush.mudGenerate.mudPrefab) mud.GetComponent<BoxCollider>().size = Vector3.one * 0.004f;
            brush.mudGenerate.mudParent = b[p + "Brush/MudGenerate/mud"].transform;
            brush.mudGenerate.brush = b[p + "Brush/Brush/b"].transform;
            var ball = brush.mudSphereController;
            ball.step1Fx = b.Get<ParticleSystem>(p + "Brush/step1Fx");
            ball.rubBack = b[p + "Brush/Rub"];
            ball.counter = b.Get<P3dChannelCounter>(p + "Brush/Paint");
            ball.counter.StartA = 1;
            Paints(p + "Brush/Brush", 0, 0.03f);

            // the pimples: pit slots of two looks over the back, the hand squeezes one at a time
            for (int i = 0; i < PoxPits; i++)
            {
                At(p + "Pox/pits/p" + i, i % 2 == 0 ? -0.05f : 0.05f, 0, -0.1f + 0.1f * (i / 2));
                foreach (string v in new[] { "a", "b" }) At($"{p}Pox/pits/p{i}/{v}/targetPos", 0, -0.01f, 0);
            }
            At(p + "Pox/hand/leftPos", 0.07f, 0, 0);
            At(p + "Pox/initPos", 0.15f, 0.1f, -0.15f);
            var pox = b.Get<SmallPoxManager>(p + "Pox");
            var hand = b.Get<PoxLeftHandController>(p + "Pox/hand/left");
            pox.leftHandController = hand;
            pox.poxGuide = b.Get<PoxGuide>("Canvas/PoxGuide");
            pox.animator = b.Get<Animator>(p + "Pox");
            hand.pitParent = b[p + "Pox/pits"].transform;
            hand.backCamera = b["Main Camera"].transform;
            hand.poxGuide = b[p + "Pox/arrow"];

            // cupping: the cups wait in a row, the one selected comes to the target, is dragged onto
            // a chosen point (its trigger) and placed when the point's ring is small
            b[p + "Cupping/body"].layer = 14;
            Box(p + "Cupping/body", 0.2f, 0.02f, 0.32f);
            At(p + "Cupping/target", 0.05f, 0.03f, -0.14f);
            for (int i = 0; i < CupPoints; i++)
            {
                At(p + "Cupping/pos" + i, 0.14f, 0.03f, -0.15f + 0.05f * i);
                At(p + "Cupping/points/point" + i, i % 2 == 0 ? -0.05f : 0.05f, 0.01f, -0.08f + 0.08f * (i / 2));
                Box(p + "Cupping/points/point" + i, 0.02f, 0.02f, 0.02f);
                b.Get<BoxCollider>(p + "Cupping/points/point" + i).isTrigger = true;
                Paints(p + "Cupping/points/point" + i, 0.16f, 0.01f);
            }
            At(p + "Cupping/bound/up", 0, 0, 0.15f); At(p + "Cupping/bound/down", 0, 0, -0.15f);
            At(p + "Cupping/bound/left", -0.09f, 0, 0); At(p + "Cupping/bound/right", 0.09f, 0, 0);
            var cupping = b.Get<CuppingManager>(p + "Cupping");
            cupping.cuppingPos = Enumerable.Range(0, CupPoints).Select(i => b[p + "Cupping/pos" + i].transform).ToArray();
            cupping.targetPos = b[p + "Cupping/target"].transform;
            cupping.acupointParent = b[p + "Cupping/points"].transform;
            cupping.animators = new[] { b.Get<Animator>(p + "Cupping/back") };

            // scraping: the board strokes down the back; Paint1 clears the counter, Paint2 (some
            // strokes) the second one lying above it
            b[p + "Guasha/body"].layer = 16;
            Box(p + "Guasha/body", 0.2f, 0.02f, 0.32f);
            At(p + "Guasha/initPos", 0, 0.01f, 0.12f);
            At(p + "Guasha/birthPos", 0, 0.1f, 0.2f);
            At(p + "Guasha/bound/up", 0, 0, 0.15f); At(p + "Guasha/bound/down", 0, 0, -0.15f);
            At(p + "Guasha/bound/left", -0.09f, 0, 0); At(p + "Guasha/bound/right", 0.09f, 0, 0);
            Box(p + "Guasha/guashaban", 0.03f, 0.01f, 0.01f);
            b.Get<Rigidbody>(p + "Guasha/guashaban").isKinematic = true;
            At(p + "Guasha/guashaban/Paint2", 0, 0.03f, 0);
            b[p + "Guasha/counter"].layer = b[p + "Guasha/counter2"].layer = 2;
            At(p + "Guasha/counter", 0, 0.01f, 0);
            Box(p + "Guasha/counter", 0.2f, 0.002f, 0.32f);
            At(p + "Guasha/counter2", 0, 0.04f, 0);
            Box(p + "Guasha/counter2", 0.2f, 0.002f, 0.32f);
            var guasha = b.Get<GuashaManager>(p + "Guasha");
            guasha.counter = b.Get<P3dChannelCounter>(p + "Guasha/counter");
            guasha.counter2 = b.Get<P3dChannelCounter>(p + "Guasha/counter2");
            guasha.counter.StartA = guasha.counter2.StartA = 1;
            Paints(p + "Guasha/guashaban/Paint1", 0, 0.008f);
            Paints(p + "Guasha/guashaban/Paint2", 0, 0.008f);
            guasha.animators = new[] { b.Get<Animator>(p + "Guasha/back") };
            guasha.shiqi = new[] { Prefab("shiqi", typeof(ParticleSystem), typeof(ShiqiTrigger), typeof(BoxCollider)) };
            guasha.shiqi[0].GetComponent<BoxCollider>().isTrigger = true;
            guasha.shiqi[0].GetComponent<BoxCollider>().size = new Vector3(0.05f, 0.05f, 0.05f);
            guasha.shiqi[0].transform.localPosition = new Vector3(0, 0.01f, 0.07f); // where the first stroke begins

            // the milk or wine bath: the bottle pours (paints the body), the hands slap it off
            b[p + "MilkBath/body"].layer = 15;
            Box(p + "MilkBath/body", 0.2f, 0.02f, 0.32f);
            b[p + "MilkBath/person"].layer = 2;
            At(p + "MilkBath/person", 0, 0.01f, 0);
            Box(p + "MilkBath/person", 0.2f, 0.002f, 0.32f);
            At(p + "MilkBath/bound/up", 0, 0, 0.15f); At(p + "MilkBath/bound/down", 0, 0, -0.15f);
            At(p + "MilkBath/bound/left", -0.09f, 0, 0); At(p + "MilkBath/bound/right", 0.09f, 0, 0);
            At(p + "MilkBath/Step1/initPos", -0.09f, 0.02f, 0.15f);
            At(p + "MilkBath/Step1/birthPos", 0.2f, 0.1f, 0.2f);
            At(p + "MilkBath/Step2", -0.09f, 0.02f, 0.15f);
            At(p + "MilkBath/Step2/LeftBirthPos", -0.2f, 0.1f, 0.2f);
            At(p + "MilkBath/Step2/RightBirthPos", 0.2f, 0.1f, 0.2f);
            var bath = b.Get<MilkBathManager>(p + "MilkBath");
            bath.personCounter = b.Get<P3dChannelCounter>(p + "MilkBath/person");
            Paints(p + "MilkBath/Step1/milk", 1, 0.03f);
            Paints(p + "MilkBath/Step1/wine", 1, 0.03f);
            Paints(p + "MilkBath/Step2/Paint", 0, 0.04f);
            bath.skinRenderer = b.Get<SkinnedMeshRenderer>(p + "MilkBath/skin");
            bath.milkSkinMat = new Material();
            bath.wineSkinMat = new Material();
            var hands = b.Get<WineHandController>(p + "MilkBath/Step2");
            hands.fx = Host.Prefab("wineFx");
            hands.fxMilk = Host.Prefab("milkFx");

            // hair removal: hairs grow on the patch (layer 18) of the back (layer 17); the tool's pad
            // pulls those it meets, then the back turns and is pulled out by an upward drag
            b[p + "Pluck/back"].layer = 17;
            Box(p + "Pluck/back", 0.2f, 0.02f, 0.32f);
            b[p + "Pluck/area"].layer = 18;
            Box(p + "Pluck/area", 0.16f, 0.02f, 0.26f);
            At(p + "Pluck/bound/leftUp", -0.08f, 0.05f, 0.13f);
            At(p + "Pluck/bound/rightDown", 0.08f, 0.05f, -0.13f);
            At(p + "Pluck/boundMove/up", 0, 0, 0.15f); At(p + "Pluck/boundMove/down", 0, 0, -0.15f);
            At(p + "Pluck/boundMove/left", -0.09f, 0, 0); At(p + "Pluck/boundMove/right", 0.09f, 0, 0);
            At(p + "Pluck/Step1/initPos", -0.09f, 0.02f, 0.15f);
            At(p + "Pluck/Step1/birthPos", 0.2f, 0.1f, 0.2f);
            Box(p + "Pluck/Step1/pluck/paint", 0.05f, 0.03f, 0.05f);
            b.Get<BoxCollider>(p + "Pluck/Step1/pluck/paint").isTrigger = true;
            b.Get<Rigidbody>(p + "Pluck/Step1/pluck/paint").isKinematic = true;
            var pluck = b.Get<PluckManager>(p + "Pluck");
            pluck.hairGo = Hair();
            pluck.type_Model = Enumerable.Range(1, 8).Select(i => b[p + "Pluck/model" + i]).ToArray();
            pluck.redPaint = b[p + "Pluck/red"];
            pluck.animator = b.Get<Animator>(p + "Pluck");

            // acupuncture: a row of pins beside the body, stones on its spots
            b[p + "Pin/body"].layer = 21;
            Box(p + "Pin/body", 0.2f, 0.02f, 0.32f);
            At(p + "Pin/bed", 0, -0.05f, 0);
            Box(p + "Pin/bed", 0.6f, 0.02f, 0.6f);
            for (int i = 0; i < PinSpots; i++) At(p + "Pin/PointParent/c" + i, i % 2 == 0 ? -0.05f : 0.05f, 0.01f, i < 2 ? -0.06f : 0.06f);
            At(p + "Pin/pinPos", 0.09f, 0.05f, -0.2f);
            var pin = b.Get<PinManager>(p + "Pin");
            pin.animator = b.Get<Animator>(p + "Pin");
            pin.bloodPs = Host.Prefab("blood");
            pin.successPs = Host.Prefab("success");
        }

        // the ear: its own camera flies from far to close; the ailments lie where the tools reach
        At("Body/ear/Ear/far", 0.12f, 0.3f, -0.3f);
        At("Body/ear/Ear/close", 0.12f, 0.1f, 0);

        if (guide)
        {
            // the tutorial's and the VIP man's scrub on the back, the VIP woman's bath on the leg
            b.Get<GuideScenePlayCheck>("Guide").playType = new[] { b["Body/back"], b["Body/back"], b["Body/leg"] };
            return b;
        }
        var main = b.Get<MainManager>("Main");
        main.tempLevel = 1;
        main.mask = b.Get<Image>("Canvas/mask");
        main.bodyScene = new[] { "back", "arm", "leg", "ear" }.Select(n => b["Body/" + n]).ToArray();
        GameObject[] Nine(string body) => Nodes.Select(n => b[$"Body/{body}/{n}"]).ToArray();
        main.backPlays = Nine("back");
        main.armPlays = Nine("arm");
        main.legPlays = Nine("leg");
        main.earPlays = new[] { b["Body/ear/Ear"] };
        main.earMgr = b.Get<New_EarMgr>("Body/ear/Ear");
        T[] Managers<T>(string node) => Bodies.Select(n => b.Get<T>($"Body/{n}/{node}")).ToArray();
        main.brushManagers = Managers<BrushManager>("Brush");
        main.smallPoxManagers = Managers<SmallPoxManager>("Pox");
        main.cuppingManagers = Managers<CuppingManager>("Cupping");
        main.guashaManagers = Managers<GuashaManager>("Guasha");
        main.milkBathManagers = Managers<MilkBathManager>("MilkBath");
        main.pluckManagers = Managers<PluckManager>("Pluck");
        main.pinManagers = Managers<PinManager>("Pin");
        main.brushTool = Skins("brush");
        main.poxLeftTool = Skins("poxLeft");
        main.poxRightTool = Skins("poxRight");
        main.cuppingTool = Enumerable.Range(1, 3).Select(i => Cup("cup" + i)).ToArray();
        main.guashaTool = Skins("board");
        main.milkTool = Skins("milkBottle");
        main.wineTool = Skins("wineBottle");
        main.pluckTool = Skins("pluckTool");
        main.pinTool = Skins("pin");
        main.cuppingYuqing = Host.Prefab("yuqing");
        main.cuppingClear = Host.Prefab("clear");
        // a stone's life is its index + 1
        main.shizhen = Enumerable.Range(1, 3).Select(i => SceneBuilder.Build($"stone{i}\nstone{i}/c")["stone" + i]).ToArray();
        return b;
    }

    /// <summary>A cup (the cupping tool): it touches a point by its trigger; the knife cuts along
    /// its path, the bulge (Sphere) rises into it.</summary>
    static GameObject Cup(string name)
    {
        SceneBuilder c = SceneBuilder.Build($@"
{name}: CuppingController, BoxCollider, Rigidbody
-{name}/Paint
-{name}/knife
{name}/knife/knife
{name}/knife/target
{name}/knifePath/a
{name}/knifePath/b
-{name}/Sphere
{name}/enter
{name}/dir");
        c.Get<BoxCollider>(name).isTrigger = true;
        c.Get<BoxCollider>(name).size = new Vector3(0.03f, 0.03f, 0.03f);
        c.Get<Rigidbody>(name).isKinematic = true;
        c[name + "/enter"].transform.localPosition = new Vector3(0, -0.02f, 0);
        c.Get<CuppingController>(name).cuppingUpEase = new AnimationCurve();
        return c[name];
    }

    /// <summary>One hair: the joint PluckManager sways, its collider the pad meets ("m"), the two
    /// looks HairGo swaps.</summary>
    static GameObject Hair()
    {
        SceneBuilder h = SceneBuilder.Build("hair\nhair/1/1/m: BoxCollider, HairGo\nhair/1/1/m/a\nhair/1/1/m/b");
        h.Get<BoxCollider>("hair/1/1/m").size = new Vector3(0.004f, 0.004f, 0.004f);
        h.Get<HairGo>("hair/1/1/m").hair1 = h["hair/1/1/m/a"];
        h.Get<HairGo>("hair/1/1/m").hair2 = h["hair/1/1/m/b"];
        return h["hair"];
    }

    /// <summary>The Resources prefabs the level loads: the comfort tips, the bath's ripples, the
    /// ear's levels ("EarMode/1".."EarMode/10"), its UI, the growth's blood and the three ear
    /// tools. (The tip is the hub's, see LoadPersistent.)</summary>
    static void LevelResources()
    {
        foreach (string n in new[] { "good1", "good2", "good3", "good4", "good5", "bad1", "bad2", "doubt", "fail" })
            Host.Resources["comfortTip/comfort_" + n] = SceneBuilder.Build($"comfort_{n}\ncomfort_{n}/text: Image\ncomfort_{n}/image: Image")["comfort_" + n];
        Host.Resources["lianyiLeft"] = Prefab("lianyiLeft", typeof(P3dPaintDecal));
        Host.Resources["lianyiRight"] = Prefab("lianyiRight", typeof(P3dPaintDecal));
        for (int k = 1; k <= 10; k++) Host.Resources["EarMode/" + k] = EarLevel(k);
        Host.Resources["EarMode/EarUI"] = SceneBuilder.Build("EarUI: Canvas\nEarUI/bar/fill: Image\nEarUI/hint")["EarUI"];
        Host.Resources["EarMode/Blood"] = Host.Prefab("Blood");
        Host.Resources["Ear_Cut"] = EarTool("Ear_Cut: New_EarTools\nEar_Cut/blade", 1);
        GameObject cleaner = EarTool("Ear_Cleaner: New_EarTool2\nEar_Cleaner/tip\nEar_Cleaner/tip/cup/slot0\nEar_Cleaner/tip/cup/slot1", 2);
        Serialized(cleaner.GetComponent<New_EarTool2>(), "pointGroup", cleaner.transform.Find("tip/cup"));
        Host.Resources["Ear_Cleaner"] = cleaner;
        GameObject laser = EarTool("Ear_Laser: New_EarTool3\nEar_Laser/head\nEar_Laser/line1\n-Ear_Laser/line2", 3);
        Serialized(laser.GetComponent<New_EarTool3>(), "line1", laser.transform.Find("line1").gameObject);
        Serialized(laser.GetComponent<New_EarTool3>(), "line2", laser.transform.Find("line2").gameObject);
        Host.Resources["Ear_Laser"] = laser;
    }

    /// <summary>An ear tool: a probe (its long axis is the tool's forward) that meets the ailments
    /// by its trigger.</summary>
    static GameObject EarTool(string spec, int index)
    {
        SceneBuilder t = SceneBuilder.Build(spec);
        GameObject go = t.Roots.First();
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(0.01f, 0.01f, 0.05f);
        go.AddComponent<Rigidbody>().isKinematic = true;
        Serialized(go.GetComponent<New_EarTools>(), "index", index);
        return go;
    }

    /// <summary>Ear level k: hairs and dirt where the cutter sweeps (its depth, x 0.065 to 0.18;
    /// the cleaner reaches the dirt deeper in), and from level 3 a growth on the laser's line;
    /// which and how many change with k.</summary>
    static GameObject EarLevel(int k)
    {
        string root = "ear" + k;
        SceneBuilder e = SceneBuilder.Build(root);
        GameObject Part(string name, float x, float y, float z, params System.Type[] components)
        {
            GameObject go = e.Make(root + "/" + name);
            foreach (System.Type c in components) go.AddComponent(c);
            go.transform.localPosition = new Vector3(x, y, z);
            go.GetComponent<BoxCollider>().size = new Vector3(0.01f, 0.01f, 0.01f);
            if (go.GetComponent<Rigidbody>() is Rigidbody r) r.useGravity = false;
            return go;
        }
        Part("hair0", 0.08f, -0.332f, 0.096f, typeof(New_Ear_Hair), typeof(BoxCollider));
        if (k % 2 == 1) Part("hair1", 0.17f, -0.332f, 0.096f, typeof(New_Ear_Hair), typeof(BoxCollider));
        if (k % 3 != 0) Part("dirt0", 0.1f, -0.332f, 0.096f, typeof(New_Ear_Dirty), typeof(BoxCollider), typeof(Rigidbody));
        if (k % 3 != 1) Part("dirt1", 0.16f, -0.332f, 0.096f, typeof(New_Ear_Dirty), typeof(BoxCollider), typeof(Rigidbody));
        if (k >= 3)
        {
            GameObject lump = Part("lump", 0.12f, -0.25f, 0.005f, typeof(New_Ear_Tumour), typeof(BoxCollider), typeof(Rigidbody), typeof(MeshRenderer));
            lump.GetComponent<BoxCollider>().size = new Vector3(0.02f, 0.02f, 0.02f);
        }
        return e[root];
    }

    /// <summary>Sets a [SerializeField] private field of a prefab's script, as the inspector does.</summary>
    static void Serialized(object script, string field, object value)
    {
        System.Type t = script.GetType();
        while (t.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance) == null) t = t.BaseType;
        t.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(script, value);
    }

    static Material[] Materials(int n) => Enumerable.Range(0, n).Select(_ => new Material()).ToArray();

    static GameObject Prefab(string name, params System.Type[] components)
    {
        GameObject go = Host.Prefab(name);
        foreach (System.Type c in components) go.AddComponent(c);
        return go;
    }
}
