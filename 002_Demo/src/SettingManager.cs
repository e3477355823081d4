/*
 * Runs a settings popup: opening it pops the panel in with a scale tween, and its buttons flip
 * persisted audio and haptic flags stored through ES3. Both flags default to true when nothing is
 * saved. Start has to run InitUi first, because it finds every child object and binds the button
 * handlers that the other methods rely on. OpenSetting and CloseSetting also change LevelData's
 * popup flag and counter, so each open call needs a matching close.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class SettingManager : MonoBehaviour
{
    private static SettingManager instance;
    public GameObject setting;
    private Button backBtn;
    private Button backBtn2;
    private Button audioBtn;
    private Button hapticBtn;
    
    private Transform bg;
    private Transform audioTrans;
    private Transform hapticTrans;
    private Vector3 initPos;
    private Vector3 targetPos;
    private Button xieyiBtn;
    private Button yinsiBtn;

    public static SettingManager Instance
    {
        get {return instance;}
    }
    void Awake()
    {
        // Awake sets the static reference, so if several instances exist, the last one to wake
        // replaces the others.
        instance = this;
    }
    void Start()
    {
        InitUi();
        targetPos = bg.localPosition;
        initPos = bg.localPosition + Vector3.up * 170;
    }
    public void OpenSetting()
    {
        DevelopManager.Instance.HideHighlighter();
        setting.SetActive(true);
        backBtn.gameObject.SetActive(true);
        bg.localScale = Vector3.zero;
        // The panel grows from zero to full size over half a second, and OutBack makes it
        // overshoot slightly before it settles.
        bg.DOScale(1,0.5f).SetEase(Ease.OutBack);
        LevelData.Instance.inPop = true;
        // The counter goes up on each open and down in CloseSetting, so an open or close without
        // its pair leaves the count off.
        LevelData.Instance.inPopCount++;
        Cheat.Instance.Init();
    }
    public void CloseSetting()
    {
        DevelopManager.Instance.ShowHighlighter();
        backBtn.gameObject.SetActive(false);
        setting.SetActive(false);
        LevelData.Instance.inPop = false;
        LevelData.Instance.inPopCount--;
        Cheat.Instance.OnCheatClose();
    }
    void InitUi()
    {
        backBtn = setting.transform.Find("back").GetComponent<Button>();
        bg = setting.transform.Find("bg");
        audioBtn = bg.Find("AudioBtn").GetComponent<Button>();
        hapticBtn = bg.Find("HapticBtn").GetComponent<Button>();
        audioTrans = bg.Find("audio");
        hapticTrans = bg.Find("haptic");
        backBtn2 = bg.Find("backBtn").GetComponent<Button>();
        xieyiBtn = bg.Find("xieyi").GetComponent<Button>();
        yinsiBtn = bg.Find("yinsi").GetComponent<Button>();
        
        // Listeners added in code are cleared before binding, so each button keeps one handler
        // from this script.
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(()=>{
            CloseSetting();
            DevelopManager.Instance.ButtonHaptic();
            // The object PlayAudio returns is destroyed five seconds later.
            Destroy(AudioManager.Instance.PlayAudio("backClick"),5);
        });
        backBtn2.onClick.RemoveAllListeners();
        backBtn2.onClick.AddListener(()=>{
            // The panel's own back button reuses the outer back button's handler by invoking its
            // click event.
            backBtn.onClick.Invoke();
        });
        hapticBtn.onClick.RemoveAllListeners();
        hapticBtn.onClick.AddListener(()=>{
            // This is a toggle. With nothing saved, the load returns true, false is stored, and
            // haptics are switched off.
            var haptic = ES3.Load<bool>("haptic",true);
            ES3.Save<bool>("haptic",!haptic);
            MoreMountains.NiceVibrations.MMVibrationManager.SetHapticsActive(!haptic);
            UpdateUi();
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"),5);
        });
        audioBtn.onClick.RemoveAllListeners();
        audioBtn.onClick.AddListener(()=>{
            var audio = ES3.Load<bool>("audio",true);
            ES3.Save<bool>("audio",!audio);
            UpdateUi();
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"),5);
            // UpdateBgm is called only after the new audio flag has been saved.
            AudioManager.Instance.UpdateBgm();
        });
        xieyiBtn.onClick.RemoveAllListeners();
        xieyiBtn.onClick.AddListener(()=>{
            // Opens a fixed web page through the platform's URL handler.
            Application.OpenURL(new WWW("https://ohayoo.cn/game_sdk/fe/dealNew?game=老板搓个澡&company=示例游戏公司").url);
        });
        yinsiBtn.onClick.RemoveAllListeners();
        yinsiBtn.onClick.AddListener(()=>{
            Application.OpenURL(new WWW("https://ohayoo.cn/game_sdk/fe/clauseNew?game=老板搓个澡&company=示例游戏公司&register_address=示例市示例路1号&update_date=2020-11-10&valid_date=2020-11-20").url);
        });
        UpdateUi();
    }
    void UpdateUi()
    {
        // Each indicator has "true" and "false" children, and exactly one of them is shown to
        // match the stored flag.
        var haptic = ES3.Load<bool>("haptic",true);
        var audio = ES3.Load<bool>("audio",true);
        hapticTrans.Find("true").gameObject.SetActive(haptic);
        hapticTrans.Find("false").gameObject.SetActive(!haptic);
        audioTrans.Find("true").gameObject.SetActive(audio);
        audioTrans.Find("false").gameObject.SetActive(!audio);
    }
}
