using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The story map ("MainScene", J39) and its prefabs in Resources: the map (New_MainScene), its UI
/// (MainUI), the talk box (TalkUI) and the level-complete screen that a level opens (CompleteUI,
/// J40). Global and LevelData come from the persistent objects.
/// </summary>
public static partial class Scenes
{
    /// <summary>The scene: the camera, whose clips fly over area 1 on the first launch, MSMgr,
    /// which loads the map and its UI, and the canvas the tips show on.</summary>
    public const string MainScene = @"
Main Camera#MainCamera: Camera, MobileTouchCamera, Animator, New_CameraAni
MSMgr: MSMgr
Canvas: Canvas
";

    /// <summary>The map: child 0 holds the areas' actors, children 1-3 the areas' ten slots, each
    /// slot its variants V0-V3 with the inner objects the event clips switch; the players the
    /// start clips move.</summary>
    public static readonly string NewMainScene = @"
New_MainScene: Animator, New_AniEvent
New_MainScene/Actors/A1
New_MainScene/Actors/A2
New_MainScene/Actors/A3
" + Lines(Enumerable.Range(1, 3), a => Lines(Enumerable.Range(1, 10), i => Lines(Enumerable.Range(0, 4), v => Lines(Enumerable.Range(0, 6), k => $@"
New_MainScene/Area{a}/S{i}/V{v}/C{k / 2}/G{k % 2}: Animator")))) + @"
New_MainScene/Players/P1: Animator
New_MainScene/Players/P2: Animator
New_MainScene/Players/P3: Animator
New_MainScene/Players/Customer: Animator
-New_MainScene/Area1/S5/V2/C1
New_MainScene/Area3/S6/V1/C0: Animator
";

    /// <summary>The map's UI: area, coins, the level's line, the progress bar, the play and event
    /// buttons with their pointing hands, the three-option purchase and the single event.</summary>
    public static readonly string MainUI = @"
MainUI: RectTransform, New_MainUI
MainUI/area: Text
MainUI/coin: Text
-MainUI/talk
MainUI/talk/t: Text
MainUI/pro: Image
MainUI/slider: Text
MainUI/play: RectTransform, Image, Button
MainUI/event: RectTransform, Image, Button
MainUI/playHand: RectTransform, Hand
-MainUI/playHand/img: Image
MainUI/eventHand: RectTransform, Hand
-MainUI/eventHand/img: Image
-MainUI/buy
MainUI/buy/close: Button
" + Lines(Enumerable.Range(0, 3), i => $@"
MainUI/buy/b{i}: Button
MainUI/buy/b{i}/t: Text
MainUI/buy/b{i}/img: Image
MainUI/buy/b{i}/pay
MainUI/buy/b{i}/free") + @"
MainUI/buy/ad: Button
MainUI/buy/ad/t: Text
-MainUI/ev
MainUI/ev/close: Button
MainUI/ev/text: Text
MainUI/ev/left: Button
MainUI/ev/left/t: Text
-MainUI/ev/right: Button
MainUI/ev/right/t: Text
MainUI/addCoin: Button
MainUI/addCoin/t: Text
";

    /// <summary>The level-complete screen: coins, day, the skin bar, the coin and skin buttons.</summary>
    public const string CompleteUI = @"
CompleteUI: RectTransform, Canvas, New_CompleteUI
CompleteUI/coin: Text
CompleteUI/day: Text
CompleteUI/ratio: Text
CompleteUI/mask: Image
CompleteUI/title: Text, New_Text
-CompleteUI/GetCoin
CompleteUI/GetCoin/ads: CanvasGroup, Button
CompleteUI/GetCoin/ads/t: Text
CompleteUI/GetCoin/no: CanvasGroup, Button
-CompleteUI/info: CanvasGroup
CompleteUI/info/t: Text
-CompleteUI/noAds: CanvasGroup, Button
-CompleteUI/GetSkin
CompleteUI/GetSkin/gift: CanvasGroup, Button
CompleteUI/GetSkin/skip: CanvasGroup, Button
CompleteUI/skinPos
CompleteUI/giftBox
CompleteUI/skins
-CompleteUI/coinAni: Animator
-CompleteUI/p0
-CompleteUI/p1
";

    /// <summary>Registers the story's prefabs in Resources (the map, its UI, the talk box and the
    /// level-complete screen) with their inspector fields and clips.</summary>
    static void StoryPrefabs()
    {
        SceneBuilder map = SceneBuilder.Build(NewMainScene);
        // The clips of the map's animator (New_AniEvent's methods are their events): each area's
        // start (area 1's in two parts around its talk), the play button's and the slots' (a buy
        // slot has nothing to play before its purchase, so no Before clip).
        Clips(map.Get<Animator>("New_MainScene"),
            ("AreaStartAni_1", 3f, "0 Area1_StartCamera; 2.5 Area1_StartAni_ToTalk"),
            ("AreaStartAni_1_2", 2f, "0 Area1_StartCamera2; 0.5 Area1_StartAni_ToMove; 1.5 Area1_StartAni_End"),
            ("AreaStartAni_2", 2f, "0 Area2_StartAni_Start; 0.5 Area2_StartAni_Camera; 1.8 Area2_StartAni_End"),
            ("AreaStartAni_3", 2f, "0 Area3_StartAni_Start; 0.5 Area3_StartAni_Camera; 1.8 Area3_StartAni_End"),
            ("PlayBtnAni", 1f, "0.8 PlayeBtnAni"),
            ("Area_1_Index_1_After", 1f, ""),
            ("Area_1_Index_5_After", 1f, "0.2 Area1_Slot5_2_Ani"),
            ("Area_1_Index_7_After", 1f, "0.2 Area1_Slot7_2_Ani1; 0.8 Area1_Slot7_2_Ani2"),
            ("Area_2_Index_4_After", 1f, "0.2 Area2_Slot4_2_Ani"),
            ("Area_2_Index_6_Before", 1f, "0.2 Area2_Slot6_1_Ani"),
            ("Area_2_Index_6_After", 1f, "0.8 Area2_Slot6_2_Ani"),
            ("Area_2_Index_8_After", 1f, "0.2 Area2_Slot8_2_Ani"),
            ("Area_3_Index_2_After", 1f, "0.2 Area3_Slot2_Ani1; 0.8 Area3_Slot2_Ani2"),
            ("Area_3_Index_4_After", 1f, "0.8 Area3_Slot4_Ani2"),
            ("Area_3_Index_6_Before", 1f, "0.8 Area3_Slot6_Ani1"),
            ("Area_3_Index_6_After", 1f, "0.8 Area3_Slot6_Ani2"),
            ("Area_3_Index_8_After", 1f, "0.8 Area3_Slot8_Ani2"));
        Inspect(map.Get<New_AniEvent>("New_MainScene"), map, @"BtnAni_Customer=New_MainScene/Players/Customer;
            Area1_StartAni_Player=New_MainScene/Players/P1; area2_Player=New_MainScene/Players/P2; area3_Player=New_MainScene/Players/P3;
            Area1_Slot5_2=New_MainScene/Area1/S5/V2/C0/G0; Area1_Slot5_2_1=New_MainScene/Area1/S5/V2/C1;
            Area1_Slot7_2=New_MainScene/Area1/S7/V2/C0/G0; landlord=New_MainScene/Area2/S4/V2/C0/G0; robber=New_MainScene/Area2/S8/V2/C0/G0;
            Area3_Slot2_1=New_MainScene/Area3/S2/V1/C0/G0; Area3_Slot4_2=New_MainScene/Area3/S4/V2/C0/G0;
            Area3_Slot6_1=New_MainScene/Area3/S6/V1/C0; Area3_Slot6_2=New_MainScene/Area3/S6/V2/C0/G0");
        Host.Resources["New_MainScene"] = map["New_MainScene"];

        SceneBuilder ui = SceneBuilder.Build(MainUI);
        string Each(string format) => string.Join("|", Enumerable.Range(0, 3).Select(i => string.Format(format, i)));
        Inspect(ui.Get<New_MainUI>("MainUI"), ui, @"areaText=MainUI/area; coinText=MainUI/coin; TextGroup=MainUI/talk; proValue=MainUI/pro;
            sliderText=MainUI/slider; playBtn=MainUI/play; eventBtn=MainUI/event; closeBtn=MainUI/buy/close; butBtnGroup=MainUI/buy;
            eventBtnGroup=MainUI/ev; eventCloseBtn=MainUI/ev/close; eventText=MainUI/ev/text; eventLeftBtn=MainUI/ev/left;
            eventLeftBtn_Text=MainUI/ev/left/t; eventRigthBtn=MainUI/ev/right; eventRightBtn_Text=MainUI/ev/right/t;
            AddCoinADS_Btn=MainUI/buy/ad; AddCoinADS_Btn_Text=MainUI/buy/ad/t; " + $"buyBtn={Each("MainUI/buy/b{0}")}; " +
            $"buyBtnText={Each("MainUI/buy/b{0}/t")}; buyBtnImg={Each("MainUI/buy/b{0}/img")}; buyGroupList={Each("MainUI/buy/b{0}/pay")}; " +
            $"freeGroupList={Each("MainUI/buy/b{0}/free")}");
        ui.Get<Hand>("MainUI/playHand").trans = ui.Get<RectTransform>("MainUI/play");
        ui.Get<Hand>("MainUI/eventHand").trans = ui.Get<RectTransform>("MainUI/event");
        ui.Get<Hand>("MainUI/eventHand").isEvent = true;
        Host.Resources["MainUI"] = ui["MainUI"];

        SceneBuilder talk = SceneBuilder.Build("TalkUI: RectTransform, TalkControl\nTalkUI/text: Text\nTalkUI/hand: Image");
        Inspect(talk.Get<TalkControl>("TalkUI"), talk, "text=TalkUI/text; hand=TalkUI/hand");
        Host.Resources["TalkUI"] = talk["TalkUI"];
        // The toast New_Toast shows (past the story's last event).
        Host.Resources["Toast"] = SceneBuilder.Build("Toast: Canvas\nToast/bg\nToast/bg/text: Text")["Toast"];

        SceneBuilder done = SceneBuilder.Build(CompleteUI);
        Inspect(done.Get<New_CompleteUI>("CompleteUI"), done, @"coinText=CompleteUI/coin; dayText=CompleteUI/day;
            GiftBoxRatio=CompleteUI/ratio; proMask=CompleteUI/mask; InfoText2=CompleteUI/info/t; Coin_ADSBtnText=CompleteUI/GetCoin/ads/t;
            Coin_ADSBtn=CompleteUI/GetCoin/ads; Coin_NOADSBtn=CompleteUI/GetCoin/no; Gift_ADSBtn=CompleteUI/GetSkin/gift;
            SkipGiftBtn=CompleteUI/GetSkin/skip; Coin_NoADS_Btn=CompleteUI/noAds; GetCoinGroup=CompleteUI/GetCoin; GetSkin=CompleteUI/GetSkin;
            infoGrop=CompleteUI/info; coin_adsbtn=CompleteUI/GetCoin/ads; coin_noadsbtn=CompleteUI/GetCoin/no; gift_adsbtn=CompleteUI/GetSkin/gift;
            gift_noadsbtn=CompleteUI/GetSkin/skip; coin_noADS_Btn=CompleteUI/noAds; skinPos=CompleteUI/skinPos; giftBox=CompleteUI/giftBox;
            skinGroup=CompleteUI/skins; coinAniGroup=CompleteUI/coinAni; partiList=CompleteUI/p0|CompleteUI/p1");
        Serialized(done.Get<New_Text>("CompleteUI/title"), "TID", "TID_11");
        Clips(done.Get<Animator>("CompleteUI/coinAni"), ("Complete_CoinAni", 1f, ""));
        Host.Resources["CompleteUI"] = done["CompleteUI"];
    }

    /// <summary>Builds the story map; Load() puts it in the scene.</summary>
    public static SceneBuilder BuildMainScene()
    {
        SceneBuilder b = World.Build(MainScene);
        Clips(b.Get<Animator>("Main Camera"), ("Area1_StartCamera", 1f, ""), ("Area1_StartCamera2", 1f, ""));
        // Looking down on the map as MSMgr places it: the current slot 51.7 left and 47.5 behind.
        b["Main Camera"].transform.rotation = Quaternion.LookRotation(new Vector3(-51.7f, -78.7f, -47.5f), Vector3.up);
        return b;
    }

    /// <summary>An animator's clips: their lengths as the scripts read them and their events
    /// ("seconds Method; ..."), sent to the scripts on the animator's object.</summary>
    static void Clips(Animator a, params (string name, float length, string events)[] clips) =>
        a.runtimeAnimatorController.animationClips = clips.Select(c => new AnimationClip
        {
            name = c.name, length = c.length,
            events = c.events.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim().Split(' '))
                .Select(e => new AnimationEvent { time = float.Parse(e[0], CultureInfo.InvariantCulture), functionName = e[1] }).ToArray(),
        }).ToArray();

    /// <summary>Sets a script's inspector fields "field=path; list=path|path" to the objects built
    /// at those paths (or their component of the field's type), as the engine deserializes them.</summary>
    static void Inspect(object target, SceneBuilder b, string pairs)
    {
        foreach (string pair in pairs.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
        {
            string[] kv = pair.Split('=');
            FieldInfo f = target.GetType().GetField(kv[0].Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object Of(Type t, string p) => t == typeof(GameObject) ? b[p.Trim()] : (object)b[p.Trim()].GetComponent(t);
            if (f.FieldType.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(f.FieldType);
                foreach (string p in kv[1].Split('|')) list.Add(Of(f.FieldType.GetGenericArguments()[0], p));
                f.SetValue(target, list);
            }
            else f.SetValue(target, Of(f.FieldType, kv[1]));
        }
    }
}
