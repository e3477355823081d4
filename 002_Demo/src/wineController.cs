/*
 * Controls the wine bottle in the milk-bath step. Enter tweens it from the manager's birth point
 * to its start point, then starts the drag loop, while a sound replays every second until Exit
 * stops both by name. After a fresh press, holding the mouse or a touch moves the bottle on X and
 * Z inside four boundary transforms. Its height follows the ground under it through a downward
 * raycast. Each held frame it also reports fill progress, pulses haptics, and now and then shows a
 * comfort tip.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 酒瓶操控器脚本类
/// </summary>
public class WineController : MonoBehaviour
{
    // 酒倒的起始垂直高度
    private Vector3 initDownPoint;

    // 起始水平位置
    private Vector3 transInitPos;

    // 是否能够安慰
    private bool couldComfort;

    void Awake()
    {
        // If this first ray misses, initDownPoint stays Vector3.zero; later misses return initDownPoint,
        // which gives no height change.
        initDownPoint = GetDownPoint();
        // Only the Y of this Awake-time position is used later, as the base height for ground
        // following.
        transInitPos = transform.position;
    }

    /// <summary>
    /// 酒瓶移动的协程函数
    /// </summary>
    private IEnumerator CuppingMove()
    {
        Vector3 downPos = Input.mousePosition;
        Vector3 offset = Vector3.zero;
        Vector3 transPos = transform.position;
        MilkBathManager milkBathManager;
        // Falls back to a scene search when no MainManager exists.
        if (MainManager.Instance != null)
        {
            milkBathManager = MainManager.MilkInstance;
        }
        else
        {
            milkBathManager = FindObjectOfType<MilkBathManager>();
        }

        Vector3 boundUp = milkBathManager.boundUp.position; //上边界
        Vector3 boundDown = milkBathManager.boundDown.position; //下边界
        Vector3 boundLeft = milkBathManager.boundLeft.position; //左边界
        Vector3 boundRight = milkBathManager.boundRight.position; //右边界
        float hapticTime = 0; //震动时间
        // Dragging needs a press inside this loop, so a button already held when the loop starts
        // does not move the bottle.
        bool firstDown = false; //第一次落下
        couldComfort = false;
        // The first comfort tip becomes possible after a random 0.5 to 2.5 s.
        StartCoroutine(Delay(Random.Range(0.5f, 2.5f), () => { couldComfort = true; }));
        //开始监测
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                downPos = Input.mousePosition;
                transPos = transform.position;
                milkBathManager.HideGuide();
                firstDown = true;
            }

            if (Input.GetMouseButton(0) && firstDown)
            {
                //屏幕移动向量
                offset = (Input.mousePosition - downPos) * 0.001f * 0.35f;
                // The offset is normalised to a 750x1334 reference screen, and screen Y maps to
                // world Z. On a 1500-pixel-wide screen, that 100 px drag moves 0.0175 on X.
                Vector3 wineVec = transPos
                                  + new Vector3(offset.x * (750f / Screen.width), 0,
                                      offset.y * (1334f / Screen.height));
                // The height change is the ground height under the bottle now minus the ground
                // height at Awake.
                Vector3 groundDelta = GetDownPoint() - initDownPoint;
                transform.position = new Vector3(Mathf.Clamp(wineVec.x, boundLeft.x, boundRight.x),
                    transInitPos.y + groundDelta.y, Mathf.Clamp(wineVec.z, boundDown.z, boundUp.z));
                milkBathManager.CheckStep1Progress();

                hapticTime += Time.deltaTime;
                // While held, a soft haptic fires about every 0.2 s.
                if (hapticTime > 0.2f)
                {
                    hapticTime = 0;
                    MMVibrationManager.Haptic(HapticTypes.SoftImpact, false);
                }

                if (couldComfort)
                {
                    ComfortManager.Instance.GenerateTip(false);
                    couldComfort = false;
                    // After each tip, another is allowed only after a new random 0.5 to 2.5 s
                    // delay.
                    StartCoroutine(Delay(Random.Range(0.5f, 2.5f), () => { couldComfort = true; }));
                }
            }

            // Waits one frame, so input is read every frame.
            yield return null;
        }
    }

    private IEnumerator WineAudio()
    {
        var wineAudio = AudioManager.Instance.PlayAudio("wineIn").GetComponent<AudioSource>();
        // The clip does not loop and is stopped here, so each Play below starts it from the
        // beginning once per second.
        wineAudio.loop = false;
        wineAudio.Stop();
        while (true)
        {
            wineAudio.Play();
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// 获取向下碰撞点
    /// </summary>
    private Vector3 GetDownPoint()
    {
        // Casts from 10 units above the bottle straight down for 100 units, so it reaches 90 units
        // below, and hits only layer 15.
        if (Physics.Raycast(new Ray(transform.position + Vector3.up * 10f, Vector3.down), out var hit, 100f, 1 << 15))
        {
            return hit.point;
        }

        return initDownPoint;
    }

    /// <summary>
    /// 入场表现
    /// </summary>
    public void Enter()
    {
        MilkBathManager milkBathManager;
        if (MainManager.Instance != null)
        {
            milkBathManager = MainManager.MilkInstance;
        }
        else
        {
            milkBathManager = FindObjectOfType<MilkBathManager>();
        }

        transform.position = milkBathManager.wineBirthPos.position;
        transform.DOMove(milkBathManager.wineInitPos.position, 1f).OnComplete(() =>
        {
            // Started by name so Exit can stop it with the string overload.
            StartCoroutine("CuppingMove");
            milkBathManager.ShowFillStep1();
        });
        StartCoroutine("WineAudio");
    }

    /// <summary>
    /// 出场表现
    /// </summary>
    public void Exit()
    {
        StopCoroutine("CuppingMove");
        StopCoroutine("WineAudio");
    }

    /// <summary>
    /// Calls the action once after waiting the given seconds.
    /// </summary>
    private IEnumerator Delay(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }
}
