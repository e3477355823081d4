/*
 * Builds the main screen's button bar when the scene starts and routes each button's click to the
 * panel it opens. Awake publishes the single instance through the static Instance property, and
 * Start then calls InitBtn, which finds the top and down rows under Canvas/Main and wires every
 * button. The data and market buttons share the BrandManager board and differ only in which of its
 * tab buttons they click afterwards, while gaizao opens the RemodelManager panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class MainUIManager : MonoBehaviour
{
    /// <summary>
    /// Holds whichever MainUIManager ran Awake last; a second copy in the scene would silently
    /// replace the first.
    /// </summary>
    private static MainUIManager instance;

    private Button renwuBtn;
    private Button shujuBtn;
    private Button yingxiaoBtn;
    private Button gaizaoBtn;
    private Button rewardAdBtn;
    private Button addCustomerBtn;
    private Button finishQuickBtn;
    private Button doubleBtn;
    private Button offlineBtn;
    private Button doubleBuffBtn;
    private Button vipBtn;
    private Button settingBtn;

    public static MainUIManager Instance { get => instance; }

    /// <summary>
    /// The instance is set here rather than in Start, so other scripts can rely on Instance from
    /// their own Start.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        InitBtn();
    }

    private void InitBtn()
    {
        // GameObject.Find only sees an active object named Canvas, while Transform.Find also
        // reaches inactive children; if any name on the path is missing, the chained calls throw
        // instead of returning null.
        Transform top = GameObject.Find("Canvas").transform.Find("Main").Find("top");
        Transform down = GameObject.Find("Canvas").transform.Find("Main").Find("down");
        renwuBtn = top.Find("renwu").GetComponent<Button>();
        shujuBtn = top.Find("shuju").GetComponent<Button>();
        yingxiaoBtn = top.Find("yingxiao").GetComponent<Button>();
        gaizaoBtn = top.Find("gaizao").GetComponent<Button>();
        rewardAdBtn = top.Find("rewardAd").GetComponent<Button>();
        addCustomerBtn = top.Find("addCustomer").GetComponent<Button>();
        finishQuickBtn = top.Find("finishQuick").GetComponent<Button>();
        doubleBtn = down.Find("double").GetComponent<Button>();
        offlineBtn = down.Find("offline").GetComponent<Button>();
        doubleBuffBtn = down.Find("doubleBuff").GetComponent<Button>();
        vipBtn = down.Find("vip").GetComponent<Button>();
        settingBtn = down.Find("setting").GetComponent<Button>();

        // Clearing first keeps exactly one code-added handler per button if InitBtn runs again;
        // listeners set in the Inspector are not removed by this call.
        renwuBtn.onClick.RemoveAllListeners();
        renwuBtn.onClick.AddListener(() =>
        {
            TipPop.GenerateTip("暂未开放", 1f);
        });
        shujuBtn.onClick.RemoveAllListeners();
        shujuBtn.onClick.AddListener(() =>
        {
            // The board is opened first and then a click on its data tab is simulated through
            // onClick.Invoke, so that tab's own handler picks the page; the market button below
            // reuses the same board with marketSelectBtn.
            BrandManager.Instance.OpenBoard();
            BrandManager.Instance.dataSelectBtn.onClick.Invoke();
        });
        yingxiaoBtn.onClick.RemoveAllListeners();
        yingxiaoBtn.onClick.AddListener(() =>
        {
            BrandManager.Instance.OpenBoard();
            BrandManager.Instance.marketSelectBtn.onClick.Invoke();
        });
        gaizaoBtn.onClick.RemoveAllListeners();
        gaizaoBtn.onClick.AddListener(() =>
        {
            RemodelManager.Instance.OpenRemodel();
        });
        rewardAdBtn.onClick.RemoveAllListeners();
        rewardAdBtn.onClick.AddListener(() =>
        {

        });
        addCustomerBtn.onClick.RemoveAllListeners();
        addCustomerBtn.onClick.AddListener(() =>
        {

        });
        finishQuickBtn.onClick.RemoveAllListeners();
        finishQuickBtn.onClick.AddListener(() =>
        {

        });
        doubleBtn.onClick.RemoveAllListeners();
        doubleBtn.onClick.AddListener(() =>
        {

        });
        offlineBtn.onClick.RemoveAllListeners();
        offlineBtn.onClick.AddListener(() =>
        {

        });
        doubleBuffBtn.onClick.RemoveAllListeners();
        doubleBuffBtn.onClick.AddListener(() =>
        {

        });
        vipBtn.onClick.RemoveAllListeners();
        vipBtn.onClick.AddListener(() =>
        {

        });
        settingBtn.onClick.RemoveAllListeners();
        settingBtn.onClick.AddListener(() =>
        {

        });
    }
}
