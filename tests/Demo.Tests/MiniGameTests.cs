using System;
using System.Collections.Generic;
using System.Linq;
using PaintIn3D;
using PaintIn3D.Examples;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The level's mini-games J21-J24, each started as MainManager starts it (the setup calls of
/// SetParameter/ShowBody, then Play) and played by the driver's presses and drags. MainManager is
/// the level's (its Awake is another job): here it stands inactive with the singleton fields a
/// mini-game reads, and the upsell bar (NewCellManager) that its CheckPlayEnd opens counts the ends.
/// </summary>
public class MiniGameTests : EngineTest
{
    const string LevelSpec = @"
Data: LevelData
Audio: AudioManager
Comfort: ComfortManager
Cell: NewCellManager
-Main: MainManager, AudioSource
-Sell: SellManager
Main Camera#MainCamera: Camera
Canvas: Canvas
Canvas/Progress/fill: Image
Canvas/Slider/brush/fill: Image
Canvas/Guide/BrushGuide/step1Text
Canvas/Guide/BrushGuide/step2Text
Canvas/Guide/poxGuideText
Canvas/Guide/MilkBathGuide/step1_milk
Canvas/Guide/MilkBathGuide/step1_wine
Canvas/Guide/MilkBathGuide/step2_milk
Canvas/Guide/MilkBathGuide/step2_wine
Canvas/Guide/PluckGuide/0
Canvas/Guide/PluckGuide/1
" + MiniGameLevel.NewSell;

    static GameObject Prefab(string spec) => SceneBuilder.Build(spec).Roots.First();

    /// <summary>The level's shared objects plus the mini-game's own (spec); the tool prefabs are
    /// named after their skin level ("brush1".."brush3").</summary>
    static SceneBuilder Build(string spec)
    {
        foreach (string n in new[] { "good1", "good2", "good3", "good4", "good5", "bad1", "bad2", "doubt", "fail" })
            Host.Resources["comfortTip/comfort_" + n] = Prefab("tip\ntip/text: Image\ntip/image: Image");
        SceneBuilder b = World.Build(LevelSpec + spec);
        b.Get<AudioManager>("Audio").audioSource = Prefab("audio: AudioSource");
        MainManager main = b.Get<MainManager>("Main");
        GameObject[] Tools(string n) => Enumerable.Range(1, 3).Select(i => Host.Prefab(n + i)).ToArray();
        main.brushTool = Tools("brush"); main.poxLeftTool = Tools("poxL"); main.poxRightTool = Tools("poxR");
        main.milkTool = Tools("milk"); main.wineTool = Tools("wine"); main.pluckTool = Tools("pluck");
        main.tongkuAudio = b.Get<AudioSource>("Main");
        return b;
    }

    /// <summary>Puts the scene in place with MainManager's singletons as ShowBody leaves them for
    /// body 1 (instanceField is its static for this mini-game) and runs the first frame.</summary>
    static MainManager Load(SceneBuilder b, string instanceField, Component manager)
    {
        b.Load();
        MainManager main = b.Get<MainManager>("Main");
        MiniGameLevel.Field(typeof(MainManager), "instance", main);
        MiniGameLevel.Field(typeof(MainManager), instanceField, manager);
        MiniGameLevel.Field(main, "bodyPlayCount", 5);
        MiniGameLevel.Field(main, "curPlayTypeList", new List<int> { 1, 1, 1, 1, 1, 1 });
        main.bodyType = 1;
        SellManager sell = b.Get<SellManager>("Sell");
        MiniGameLevel.Field(typeof(SellManager), "instance", sell);
        sell.cellSprites = new List<Sprite[]> { new Sprite[9] };
        return main;
    }

    /// <summary>CheckPlayEnd calls so far: each one opens the upsell bar once more.</summary>
    static int Ends => NewCellManager.Instance.sellCount;

    static void Drag(IEnumerable<Vector3> path, Action each = null)
    {
        bool first = true;
        foreach (Vector3 p in path)
        {
            Host.Pointer(p);
            if (first) Host.Mouse(0, true);
            first = false;
            each?.Invoke();
            Host.Step();
        }
        Host.Mouse(0, false);
        Host.Step();
    }

    static IEnumerable<Vector3> Line(Vector3 from, Vector3 step, int frames) => Enumerable.Range(0, frames).Select(i => from + step * i);

    // ---- J21 back scrub and mud ball ----

    const string BrushSpec = @"
Body/Rub: SkinnedMeshRenderer, MeshCollider, UpdateMeshCollider
Body/Back: BrushManager, MeshRenderer
Body/Back/FillBgBrush/Fill: SpriteRenderer
Body/Back/FillBgMud/Fill: SpriteRenderer
Body/Back/bound/up
Body/Back/bound/down
Body/Back/bound/left
Body/Back/bound/right
Body/Back/FadePaint/toolParent
Body/Back/mudDestroy: BoxCollider, MudDestroy
Body/Back/mudEndPos
Body/Back/clearNormal
Body/Back/clearYouqi
Body/Back/Brush: BrushController
Body/Back/Brush/b: ParticleSystem
Body/Back/MudGenerate: MudGenerate
Body/Back/MudGenerate/mud
Body/Back/Ball: MudSphereController
-Body/Back/Ball/Sphere: BoxCollider, MudSphereTrigger
Body/Back/Ball/fx: ParticleSystem
Body/Back/step1Fx: ParticleSystem
Body/Back/Paint: P3dChannelCounter, MeshRenderer
";

    class Scrub
    {
        public SceneBuilder b;
        public BrushManager brush;
        public P3dChannelCounter counter;
        public Transform mud;
        public SkinnedMeshRenderer rub;
    }

    /// <summary>The back with its dirt counted at 0.5, started as MainManager does: InitMat in
    /// SetParameter, Play 0.1 s later; the brush has slid in.</summary>
    static Scrub StartScrub(bool youqi = false)
    {
        SceneBuilder b = Build(BrushSpec);
        b["Body/Rub"].layer = 12;
        b["Body/Back/Ball/Sphere"].layer = 11;
        SkinnedMeshRenderer rub = b.Get<SkinnedMeshRenderer>("Body/Rub");
        rub.sharedMesh.bounds = new Bounds(Vector3.zero, new Vector3(1, 0.1f, 1));
        b["Body/Back/bound/up"].transform.position = new Vector3(0, 0, 0.4f);
        b["Body/Back/bound/down"].transform.position = new Vector3(0, 0, -0.4f);
        b["Body/Back/bound/left"].transform.position = new Vector3(-0.4f, 0, 0);
        b["Body/Back/bound/right"].transform.position = new Vector3(0.4f, 0, 0);
        b["Body/Back/Brush"].transform.position = new Vector3(0, 0.2f, 0);
        b["Body/Back/Ball"].transform.position = new Vector3(0, 0.2f, 0);
        b.Get<BoxCollider>("Body/Back/Ball/Sphere").size = Vector3.one * 0.1f;
        BrushManager brush = b.Get<BrushManager>("Body/Back");
        brush.brushController = b.Get<BrushController>("Body/Back/Brush");
        brush.mudGenerate = b.Get<MudGenerate>("Body/Back/MudGenerate");
        brush.mudSphereController = b.Get<MudSphereController>("Body/Back/Ball");
        brush.zangMat = new[] { new Material(), new Material() };
        brush.youqiMat = new[] { new Material() };
        brush.mesh = b.Get<MeshRenderer>("Body/Back");
        brush.clearNormal = b["Body/Back/clearNormal"];
        brush.clearYouqi = b["Body/Back/clearYouqi"];
        GameObject mudPiece = Prefab("mud: BoxCollider");
        mudPiece.GetComponent<BoxCollider>().size = Vector3.one * 0.004f;
        brush.mudGenerate.mudPrefab = new[] { mudPiece, mudPiece, mudPiece };
        brush.mudGenerate.mudParent = b["Body/Back/MudGenerate/mud"].transform;
        brush.mudGenerate.brush = b["Body/Back/Brush/b"].transform;
        MudSphereController ball = brush.mudSphereController;
        ball.step1Fx = b.Get<ParticleSystem>("Body/Back/step1Fx");
        ball.rubBack = b["Body/Rub"];
        ball.counter = b.Get<P3dChannelCounter>("Body/Back/Paint");
        ball.counter.RatioA = 0.5f;

        Load(b, "brushInstance", brush);
        brush.isYouqi = youqi;
        brush.typeIndex = 1;
        brush.InitMat();
        Host.Step();
        brush.Play();
        Host.Run(0.7f);
        return new Scrub { b = b, brush = brush, counter = ball.counter, mud = brush.mudGenerate.mudParent, rub = rub };
    }

    /// <summary>Scrubs four rows over the back while the renderer's dirt count falls to lastRatio.</summary>
    static void ScrubRows(Scrub s, float lastRatio)
    {
        int frame = 0;
        var path = Enumerable.Range(0, 4).SelectMany(row => Line(new Vector3(row % 2 == 0 ? 0 : 1800, row * 400), new Vector3(row % 2 == 0 ? 60 : -60, 0), 30));
        Drag(path, () => s.counter.RatioA = Mathf.Lerp(0.5f, lastRatio, ++frame / 120f));
    }

    /// <summary>Rolls the ball over the back; the ball's trigger meets mud pieces as it goes.</summary>
    static void RollBall(Scrub s, int frames, int piecesPerFrame)
    {
        Collider sphere = s.b.Get<Collider>("Body/Back/Ball/Sphere");
        Drag(Line(new Vector3(0, 0), new Vector3(40, 20), frames), () =>
        {
            foreach (Transform m in s.mud.Cast<Transform>().Take(piecesPerFrame).ToList())
                Host.Trigger("Enter", sphere, m.GetComponent<Collider>());
        });
    }

    [Fact]
    public void J21_scrub_drops_mud_along_the_stroke_then_the_ball_rolls_it_up_and_the_job_ends_once()
    {
        Scrub s = StartScrub();
        Assert.Same(s.brush.zangMat[1], s.brush.mesh.material);
        Assert.Equal("brush1(Clone)", s.b["Body/Back/FadePaint/toolParent"].transform.GetChild(0).name);
        Assert.True(GameObject.Find("Canvas/Guide/BrushGuide/step1Text") != null);
        // The back breathes: its collider follows the pose, and the brush rides it.
        s.rub.sharedMesh.bounds = new Bounds(Vector3.zero, new Vector3(1, 0.2f, 1));
        Host.Step();

        ScrubRows(s, 0.3f);
        Assert.InRange(s.mud.childCount, 40, 200);
        foreach (Transform m in s.mud)
        {
            Assert.Equal(0.1f, m.position.y, 3);
            Assert.InRange(m.position.z, -0.38f, 0.36f);
        }
        Assert.Equal(0.4f, s.b.Get<Image>("Canvas/Progress/fill").fillAmount, 2);
        Assert.True(GameObject.Find("Canvas/Guide/BrushGuide") == null);

        // The renderer counts the back clean: the ball comes out.
        s.counter.RatioA = 0.00005f;
        Host.Run(1.5f);
        Assert.True(s.b["Body/Back/Ball/Sphere"].activeSelf);
        Assert.False(s.b.Get<MeshRenderer>("Body/Back/Paint").enabled);
        Assert.False(s.b.Get<UpdateMeshCollider>("Body/Rub").enabled);
        Assert.True(GameObject.Find("Canvas/Guide/BrushGuide/step2Text") != null);
        int total = s.mud.childCount;

        RollBall(s, 12, 3);
        Assert.Equal(total - 36, s.mud.childCount);
        Assert.Equal(36f / total, s.b.Get<Image>("Canvas/Progress/fill").fillAmount, 2);
        Assert.Equal(0, Ends);
        RollBall(s, 60, 3);
        Assert.InRange(s.mud.childCount, 0, 4);
        Host.Run(1.2f);
        Assert.False(s.mud.gameObject.activeSelf);
        Assert.Equal(1, Ends);
        Assert.True(GameObject.Find("Canvas/NewSell") != null);
        Host.Run(20f);
        Assert.Equal(1, Ends);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J21_past_90_percent_the_timer_ends_the_scrub_once_even_if_the_back_is_then_counted_clean()
    {
        Scrub s = StartScrub(youqi: true);
        // Oily skin: the one oily material (typeIndex clamped) and the oily cleaner.
        Assert.Same(s.brush.youqiMat[0], s.brush.mesh.material);
        Assert.True(s.brush.clearYouqi.activeSelf);
        Assert.False(s.brush.clearNormal.activeSelf);

        ScrubRows(s, 0.04f);
        Host.Run(4f);
        Assert.False(s.b["Body/Back/Ball/Sphere"].activeSelf);
        Host.Run(1.5f);
        Assert.True(s.b["Body/Back/Ball/Sphere"].activeSelf);
        s.counter.RatioA = 0f;
        Host.Run(1.5f);
        RollBall(s, 60, 3);
        Host.Run(20f);
        Assert.Equal(1, Ends);
        Assert.Empty(Host.Errors);
    }

    // ---- J22 pimples ----

    const string PoxSpec = @"
Body/Pox: SmallPoxManager, Animator
Body/Pox/initPos
Body/Pox/hand/left: PoxLeftHandController
Body/Pox/hand/left/toolParent2
Body/Pox/hand/right/FillBg/Fill: SpriteRenderer
Body/Pox/hand/right/toolParent1
Body/Pox/hand/leftPos
Body/Pox/arrow
Body/Pox/cam
-Canvas/PoxGuide: PoxGuide
Canvas/PoxGuide/finger/finger: Image
Canvas/PoxGuide/finger/arrow: Image
Canvas/PoxGuide/ring/1: Image
Canvas/PoxGuide/ring/2: Image
Canvas/PoxGuide/initPos
";

    /// <summary>Three pit slots of two looks each; SetPitCount as SetParameter calls it, then Play
    /// 0.1 s after the first frame and the hand's slide-in.</summary>
    static (SceneBuilder b, SmallPoxManager pox) StartPox(int pits)
    {
        string spec = PoxSpec;
        for (int i = 0; i < 3; i++)
            foreach (string v in new[] { "a", "b" })
                spec += $"Body/Pox/pits/{i}/{v}/pox\nBody/Pox/pits/{i}/{v}/targetPos\nBody/Pox/pits/{i}/{v}/fx: ParticleSystem\n";
        SceneBuilder b = Build(spec);
        for (int i = 0; i < 3; i++)
            b["Body/Pox/pits/" + i].transform.position = new Vector3(i * 0.3f, 0, 0);
        b["Body/Pox/hand/leftPos"].transform.localPosition = new Vector3(0.07f, 0, 0);
        b["Body/Pox/initPos"].transform.position = new Vector3(0, 0.5f, 0);
        SmallPoxManager pox = b.Get<SmallPoxManager>("Body/Pox");
        PoxLeftHandController hand = b.Get<PoxLeftHandController>("Body/Pox/hand/left");
        pox.leftHandController = hand;
        pox.poxGuide = b.Get<PoxGuide>("Canvas/PoxGuide");
        pox.animator = b.Get<Animator>("Body/Pox");
        hand.pitParent = b["Body/Pox/pits"].transform;
        hand.backCamera = b["Body/Pox/cam"].transform;
        hand.poxGuide = b["Body/Pox/arrow"];
        Load(b, "poxInstance", pox);
        pox.SetPitCount(pits);
        Host.Step();
        Host.Run(0.1f);
        pox.Play();
        Host.Run(0.6f);
        return (b, pox);
    }

    /// <summary>Presses and pushes the finger up until the pit under the hand bursts (or not).</summary>
    static void Squeeze(int frames = 30) => Drag(Line(new Vector3(500, 300), new Vector3(0, 50), frames));

    static int Burst(SceneBuilder b) => b["Body/Pox/pits"].transform.Cast<Transform>()
        .SelectMany(slot => slot.Cast<Transform>()).Count(v => v.gameObject.activeInHierarchy && !v.Find("pox").gameObject.activeSelf);

    [Fact]
    public void J22_each_pit_is_squeezed_until_it_bursts_then_the_hand_moves_on_and_the_job_ends_once()
    {
        ES3.Save("toolSkinLevel1", 2);
        var (b, pox) = StartPox(2);
        Assert.Equal(2, b["Body/Pox/pits"].transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        Assert.Equal("poxL2(Clone)", b["Body/Pox/hand/left/toolParent2"].transform.GetChild(0).name);
        Assert.Equal("poxR2(Clone)", b["Body/Pox/hand/right/toolParent1"].transform.GetChild(0).name);

        Squeeze(3);
        Assert.True(GameObject.Find("Canvas/Guide/poxGuideText") != null);
        Assert.True(GameObject.Find("Canvas/PoxGuide") != null);
        Assert.Equal(0, Burst(b));
        Squeeze();
        Assert.Equal(1, Burst(b));
        Assert.Equal(0.5f, b.Get<Image>("Canvas/Progress/fill").fillAmount, 3);
        Assert.Contains("tongku", pox.animator.triggers);
        Host.Run(1.8f);
        Squeeze();
        Assert.Equal(2, Burst(b));
        Assert.Equal(1f, b.Get<Image>("Canvas/Progress/fill").fillAmount, 3);
        Assert.Equal(0, Ends);
        Host.Run(2.5f);
        Assert.Equal(1, Ends);
        Assert.False(b["Canvas/Progress"].activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J22_more_pits_asked_than_the_body_has_are_clamped_and_a_light_press_bursts_nothing()
    {
        var (b, pox) = StartPox(9);
        Assert.Equal(3, b["Body/Pox/pits"].transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        for (int i = 1; i <= 3; i++)
        {
            Squeeze(4);
            Assert.Equal(i - 1, Burst(b));
            Squeeze();
            Assert.Equal(i, Burst(b));
            Host.Run(1.8f);
        }
        Host.Run(1f);
        Assert.Equal(1, Ends);
        Assert.Empty(Host.Errors);
    }

    // ---- J23 milk or wine bath ----

    const string BathSpec = @"
Body/Bath: MilkBathManager
Body/Bath/person: SkinnedMeshRenderer, P3dChannelCounter
Body/Bath/skin: SkinnedMeshRenderer
Body/Bath/Step1/milk: WineController
Body/Bath/Step1/milk/toolParent
Body/Bath/Step1/wine: WineController
Body/Bath/Step1/wine/toolParent
Body/Bath/Step1/birthPos
Body/Bath/Step1/initPos
-Body/Bath/Step2: WineHandController
Body/Bath/Step2/left/hand: Animator
Body/Bath/Step2/left/fxPos
Body/Bath/Step2/right/hand: Animator
Body/Bath/Step2/right/fxPos
Body/Bath/Step2/lianyiLeft
Body/Bath/Step2/lianyiRight
-Body/Bath/Step2/Paint: P3dPaintDecal, WineTagAnima
Body/Bath/Step2/LeftBirthPos
Body/Bath/Step2/RightBirthPos
Body/Bath/step1fx: ParticleSystem
Body/Bath/bound/up
Body/Bath/bound/down
Body/Bath/bound/left
Body/Bath/bound/right
Body/Bath/cucao
";

    /// <summary>The bath set up as SetParameter does (isMilk, ShowCucao on the first body), its
    /// Start, then Play 0.1 s later; the bottle has come in.</summary>
    static (SceneBuilder b, MilkBathManager bath, P3dChannelCounter person) StartBath(bool milk)
    {
        Host.Resources["lianyiLeft"] = Prefab("ringL: P3dPaintDecal");
        Host.Resources["lianyiRight"] = Prefab("ringR: P3dPaintDecal");
        SceneBuilder b = Build(BathSpec);
        MilkBathManager bath = b.Get<MilkBathManager>("Body/Bath");
        bath.personCounter = b.Get<P3dChannelCounter>("Body/Bath/person");
        bath.skinRenderer = b.Get<SkinnedMeshRenderer>("Body/Bath/skin");
        bath.milkSkinMat = new Material();
        bath.wineSkinMat = new Material();
        WineHandController hands = b.Get<WineHandController>("Body/Bath/Step2");
        hands.fx = Host.Prefab("wineFx");
        hands.fxMilk = Host.Prefab("milkFx");
        b["Body/Bath/bound/up"].transform.position = new Vector3(0, 0, 0.3f);
        b["Body/Bath/bound/down"].transform.position = new Vector3(0, 0, -0.3f);
        b["Body/Bath/bound/left"].transform.position = new Vector3(-0.3f, 0, 0);
        b["Body/Bath/bound/right"].transform.position = new Vector3(0.3f, 0, 0);
        b["Body/Bath/Step1/birthPos"].transform.position = new Vector3(1, 0.2f, 0);
        Load(b, "milkInstance", bath);
        bath.isMilk = milk;
        bath.ShowCucao();
        Host.Step();
        Host.Run(0.1f);
        bath.Play();
        Host.Run(1.1f);
        return (b, bath, bath.personCounter);
    }

    /// <summary>Drags over the body while the renderer's painted share moves from one value to
    /// another (a pour raises it, the slaps rub it off).</summary>
    static void Rub(P3dChannelCounter person, float from, float to, int frames, Action each = null)
    {
        int f = 0;
        Drag(Line(new Vector3(500, 500), new Vector3(30, 10), frames), () => { person.RatioA = Mathf.Lerp(from, to, ++f / (float)frames); each?.Invoke(); });
    }

    [Fact]
    public void J23_wine_is_poured_until_the_body_is_covered_then_the_hands_slap_it_off_and_the_job_ends_once()
    {
        ES3.Save("toolSkinLevel8", 2);
        ES3.Save("toolSkinLevel4", 3);
        var (b, bath, person) = StartBath(milk: false);
        Assert.Equal("wine2(Clone)", b["Body/Bath/Step1/wine/toolParent"].transform.GetChild(0).name);
        Assert.False(b["Body/Bath/Step1/milk"].activeSelf);
        Assert.Same(bath.wineSkinMat, bath.skinRenderer.material);
        Assert.False(b["Body/Bath/cucao"].activeSelf);
        Assert.Same(b["Body"].transform, b["Body/Bath/cucao"].transform.parent);
        Assert.Equal(new Vector3(0, 0, 0), b["Body/Bath/Step1/wine"].transform.position);

        Rub(person, 0f, 0.2f, 20);
        Assert.Equal(0.2f / 0.255f, b.Get<Image>("Canvas/Progress/fill").fillAmount, 2);
        Assert.InRange(b["Body/Bath/Step1/wine"].transform.position.x, 0.05f, 0.3f);
        Rub(person, 0.2f, 0.3f, 5);
        Assert.False(b["Body/Bath/Step1"].activeSelf);
        Assert.True(b["Canvas/Guide/MilkBathGuide/step2_wine"].activeSelf);

        Host.Run(1.1f);
        bool leftRing = false, rightRing = false;
        Rub(person, 0.3f, 0.1f, 30, () =>
        {
            leftRing |= GameObject.Find("ringL(Clone)") != null;
            rightRing |= GameObject.Find("ringR(Clone)") != null;
        });
        Assert.True(leftRing && rightRing);
        Assert.InRange(b.Get<P3dPaintDecal>("Body/Bath/Step2/Paint").Radius, 0.025f, 0.027f);
        Assert.Equal(0.2f / 0.295f, b.Get<Image>("Canvas/Progress/fill").fillAmount, 2);
        Rub(person, 0.1f, 0.004f, 10);
        Assert.Equal(0, Ends);
        Host.Run(1.1f);
        Assert.Equal(1, Ends);
        Host.Run(12f);
        Assert.Equal(1, Ends);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J23_milk_bottle_dragged_past_the_tub_stays_inside_and_milk_gone_in_one_frame_ends_the_job_once()
    {
        ES3.Save("toolSkinLevel2", 3);
        var (b, bath, person) = StartBath(milk: true);
        Assert.Equal("milk3(Clone)", b["Body/Bath/Step1/milk/toolParent"].transform.GetChild(0).name);
        Assert.Same(bath.milkSkinMat, bath.skinRenderer.material);
        Drag(Line(new Vector3(0, 0), new Vector3(400, 400), 10));
        Assert.Equal(new Vector3(0.3f, 0, 0.3f), b["Body/Bath/Step1/milk"].transform.position);

        Rub(person, 0f, 0.3f, 5);
        Host.Run(1.1f);
        // The renderer counts the milk gone at the first slap.
        Rub(person, 0.001f, 0.001f, 1);
        Host.Run(10f);
        Assert.Equal(1, Ends);
        Assert.Empty(Host.Errors);
    }

    // ---- J24 hair removal ----

    const string PluckSpec = @"
Body/Pluck: PluckManager, Animator
Body/Pluck/bound/leftUp
Body/Pluck/bound/rightDown
Body/Pluck/hairParent
Body/Pluck/back: Animator, PluckBackController, BoxCollider
Body/Pluck/area: BoxCollider
Body/Pluck/step1fx: ParticleSystem
Body/Pluck/boundMove/up
Body/Pluck/boundMove/down
Body/Pluck/boundMove/left
Body/Pluck/boundMove/right
Body/Pluck/Step1/pluck: PluckController
Body/Pluck/Step1/pluck/toolParent
-Body/Pluck/Step1/pluck/paint: BoxCollider, HairChange
Body/Pluck/Step1/initPos
Body/Pluck/Step1/birthPos
Body/Pluck/model1
Body/Pluck/model2
Body/Pluck/red
";

    /// <summary>A back (layer 17) with a hairy patch (layer 18), hairType set as SetParameter
    /// does before the first frame's Start grows the hair, then Play; the tool has come in.</summary>
    static (SceneBuilder b, PluckManager pluck) StartPluck()
    {
        SceneBuilder hair = SceneBuilder.Build("hair\nhair/1/1/m: BoxCollider, HairGo\nhair/1/1/m/a\nhair/1/1/m/b");
        hair.Get<HairGo>("hair/1/1/m").hair1 = hair["hair/1/1/m/a"];
        hair.Get<HairGo>("hair/1/1/m").hair2 = hair["hair/1/1/m/b"];
        SceneBuilder b = Build(PluckSpec);
        b["Body/Pluck/back"].layer = 17;
        b["Body/Pluck/area"].layer = 18;
        b.Get<BoxCollider>("Body/Pluck/back").size = new Vector3(1, 0.1f, 1);
        b.Get<BoxCollider>("Body/Pluck/area").size = new Vector3(0.4f, 0.1f, 0.4f);
        b["Body/Pluck/bound/leftUp"].transform.position = new Vector3(-0.3f, 0.05f, 0.3f);
        b["Body/Pluck/bound/rightDown"].transform.position = new Vector3(0.3f, 0.05f, -0.3f);
        b["Body/Pluck/boundMove/up"].transform.position = new Vector3(0, 0, 0.25f);
        b["Body/Pluck/boundMove/down"].transform.position = new Vector3(0, 0, -0.25f);
        b["Body/Pluck/boundMove/left"].transform.position = new Vector3(-0.25f, 0, 0);
        b["Body/Pluck/boundMove/right"].transform.position = new Vector3(0.25f, 0, 0);
        b["Body/Pluck/Step1/initPos"].transform.position = new Vector3(-0.2f, 0, -0.2f);
        b["Body/Pluck/Step1/birthPos"].transform.position = new Vector3(0.5f, 0.3f, 0);
        PluckManager pluck = b.Get<PluckManager>("Body/Pluck");
        pluck.hairGo = hair["hair"];
        pluck.type_Model = new[] { b["Body/Pluck/model1"], b["Body/Pluck/model2"] };
        pluck.redPaint = b["Body/Pluck/red"];
        pluck.animator = b.Get<Animator>("Body/Pluck");
        Load(b, "pluckInstance", pluck);
        // A test-sized patch: 100 hairs in place of the body's 2000 (the stand-in's ray casts
        // walk every object), with the progress counted against it as in the game.
        MiniGameLevel.Field(pluck, "hairMaxCount", 100);
        pluck.hairType = 2;
        Host.Step();
        Host.Run(0.1f);
        pluck.Play();
        Host.Run(1.1f);
        return (b, pluck);
    }

    /// <summary>Sweeps the tool over rows of the back; its pad meets the hairs under it.</summary>
    static void Pluck(SceneBuilder b, int rows)
    {
        Transform tool = b["Body/Pluck/Step1/pluck"].transform;
        Collider pad = b.Get<Collider>("Body/Pluck/Step1/pluck/paint");
        Transform hairs = b["Body/Pluck/hairParent"].transform;
        var path = Enumerable.Range(0, rows).SelectMany(row => Line(new Vector3(row % 2 == 0 ? 0 : 1800, row * 200), new Vector3(row % 2 == 0 ? 120 : -120, 0), 15))
            .TakeWhile(_ => MainManager.PluckInstance.hairFinishCount < 95);
        Drag(path, () =>
        {
            foreach (Collider m in hairs.GetComponentsInChildren<Collider>().Where(c => c.enabled).ToList())
                if (new Vector2(m.transform.position.x - tool.position.x, m.transform.position.z - tool.position.z).magnitude < 0.06f)
                    Host.Trigger("Enter", pad, m);
        });
    }

    [Fact]
    public void J24_hairs_are_pulled_by_the_sweeping_tool_then_the_back_turns_and_is_pulled_out_and_the_job_ends_once()
    {
        ES3.Save("toolSkinLevel3", 2);
        ES3.Save("toolSkinLevel5", 3);
        var (b, pluck) = StartPluck();
        Transform hairs = b["Body/Pluck/hairParent"].transform;
        Assert.Equal("pluck2(Clone)", b["Body/Pluck/Step1/pluck/toolParent"].transform.GetChild(0).name);
        Assert.True(b["Body/Pluck/model2"].activeSelf);
        Assert.False(b["Body/Pluck/model1"].activeSelf);
        Assert.Equal(100, hairs.childCount);
        foreach (Transform h in hairs)
        {
            Assert.InRange(h.position.x, -0.2f, 0.2f);
            Assert.Equal(0.05f, h.position.y, 3);
        }
        Assert.True(b["Canvas/Guide/PluckGuide/0"].activeSelf);

        Pluck(b, 4);
        Assert.InRange(pluck.hairFinishCount, 10, 90);
        Assert.Equal(pluck.hairFinishCount / 100f, b.Get<Image>("Canvas/Progress/fill").fillAmount, 3);
        Assert.False(b["Canvas/Guide/PluckGuide/0"].activeSelf);
        Pluck(b, 9);
        Assert.Equal(100, pluck.hairFinishCount);
        Assert.False(b["Canvas/Progress"].activeSelf);
        Assert.True(b["Canvas/Guide/PluckGuide/1"].activeSelf);

        Drag(Line(new Vector3(500, 0), new Vector3(0, 50), 50));
        Assert.InRange(b.Get<Animator>("Body/Pluck/back").normalizedTime, 0.7f, 0.75f);
        Assert.Equal("jiaoshui", b.Get<Animator>("Body/Pluck/back").state);
        Assert.Contains("tongku", pluck.animator.triggers);
        Host.Run(1.2f);
        Assert.Equal(1, Ends);
        Assert.Same(b["Body/Pluck/back"].transform, hairs.parent);
        Assert.Empty(Host.Errors);
    }
}
