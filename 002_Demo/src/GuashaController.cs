/*
 * Moves a scraping tool over a surface on layer 16 from pointer drags and plays each stroke's
 * paint marks, haptics, sound and animator reactions. Enter records the starting surface point and
 * starts GuashaMove, which runs every frame until Exit stops it. Exit also shrinks the tool,
 * destroys its audio object and stops HoldTongku 0.1 s later. GuashaMove samples the pointer
 * across one frame: dragging down presses the tool and scrapes, while dragging up lifts it to
 * hover and slide. While scraping it runs HoldTongku, which repeats animator triggers, comfort
 * tips and a sound every 0.5 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using DG.Tweening;
using MoreMountains.NiceVibrations;

public class GuashaController : MonoBehaviour
{
    private Vector3 initDownPoint;

    private Vector3 transInitPos;

    /// <summary>
    /// Drag resistance, kept between 1 and 2; the drag offset is divided by it, so at 2 the tool
    /// moves half as far for the same drag.
    /// </summary>
    private float zuli;

    private AudioSource guashaAudio;

    /// <summary>
    /// True while a comfort tip is cooling down; SetComfortTip clears it 0.5 to 2 s after
    /// HoldTongku shows one.
    /// </summary>
    private bool inComfortTip;

    public void Enter()
	{
        // The height of the surface under the tool at entry, taken on layer 16. If nothing is hit,
        // it returns the uninitialised initDownPoint, which is zero.
        initDownPoint = GetDownPoint();
        transInitPos = transform.position;
        StartCoroutine("GuashaMove");

        // The looping source is created stopped; CheckAudio plays it only while the pointer moves
        // during a stroke.
        guashaAudio = AudioManager.Instance.PlayAudio("guasha").GetComponent<AudioSource>();
        guashaAudio.Stop();
        guashaAudio.loop = true;
    }

    public void Exit()
	{
        HidePaint();
        StopCoroutine("GuashaMove");

        transform.DOScale(0f, 0.7f).SetEase(Ease.InBack);
        Destroy(guashaAudio.gameObject);

        Invoke("StopTongku", 0.1f);
	}

    private void StopTongku()
	{
        StopCoroutine("HoldTongku");
    }

    IEnumerator GuashaMove()
	{
        var downPos = Input.mousePosition;
        var dragOffset = Vector3.zero;
        var transPos = transform.position;

        bool inDown = false;

        zuli = 1f;

        //挨着点击的时间
        float holdTime = 0f;
        //时间间隔
        float holdChangeTime = 0f;

        bool inGuasha1 = true;

        var boundUp = MainManager.GuashaInstance.boundUp.position;
        var boundDown = MainManager.GuashaInstance.boundDown.position;
        var boundLeft = MainManager.GuashaInstance.boundLeft.position;
        var boundRight = MainManager.GuashaInstance.boundRight.position;

        var hapticTime = 0f;

        var lastPos = Vector3.zero;

        bool firstDown = false;

        while (true)
        {
            // A new press rebases the drag on the current pointer and tool position, resets the
            // resistance and schedules the first paint switch 0.3 to 0.6 s later. firstDown keeps
            // a button already held before Enter from dragging the tool.
            if (Input.GetMouseButtonDown(0))
            {
                downPos = Input.mousePosition;
                transPos = transform.position;

                zuli = 1f;

                holdTime = 0f;
                holdChangeTime = Random.Range(0.3f, 0.6f);

                inGuasha1 = Random.Range(0, 2) == 1;

                MainManager.GuashaInstance.HideGuide();

                firstDown = true;
            }
            if (Input.GetMouseButton(0) && firstDown)
            {
                holdTime += Time.deltaTime;


                // Pixels become world units through 0.001 * 0.35 / zuli, scaled to a 750 x 1334
                // reference screen, with screen y mapped to world z. E.g. a 100 px drag at zuli 1
                // on a 750-wide screen moves 0.035 units in x, and 0.0175 at zuli 2.
                dragOffset = (Input.mousePosition - downPos) * 0.001f * 0.35f / zuli;
                var dragPos = transPos + new Vector3(dragOffset.x * (750f / Screen.width), 0, dragOffset.y * (1334f / Screen.height));
                // How far the surface under the tool has risen or fallen since Enter; it is added
                // to the start height so the tool follows the surface.
                var heightOffset = GetDownPoint() - initDownPoint;


                var mousePos = Input.mousePosition;

                // Waiting one frame here lets the comparisons below measure the pointer's vertical
                // motion over that frame, where negative means downward.
                yield return null;

                if (inDown)
                {
                    if (Input.mousePosition.y - mousePos.y < 0)
                    {
                        // While the button is held, Paint2 toggles on and off at random intervals;
                        // after the first switch, each interval is 0.3 to 6 s.
                        if(holdTime> holdChangeTime)
						{
                            if(inGuasha1)
							{
                                inGuasha1 = false;

                                holdTime = 0f;
                                holdChangeTime = Random.Range(0.3f, 6f);
                            }
                            else
						    {
                                inGuasha1 = true;

                                holdTime = 0f;
                                holdChangeTime = Random.Range(0.3f, 6f);//来个隐藏的彩蛋 有时候可能很久
                            }
                        }
                        if(inGuasha1)
						{
                            ShowPaint(false);
                        }
						else
						{
                            ShowPaint(true);
                        }
                        // While pressed, x stays fixed; only the height and the clamped z follow
                        // the drag.
                        transform.position = new Vector3(transform.position.x, transInitPos.y + heightOffset.y, Mathf.Clamp(dragPos.z, boundDown.z, boundUp.z));

                        //数值越大舒服刮痧的范围越大
                        if(Input.mousePosition.y - mousePos.y < -0.1f)
						{
                            // Only downward motion above 0.1 px adds resistance, at 0.5 per
                            // second, so a continuous stroke reaches half speed after about 2 s.
                            zuli += Time.deltaTime / 2;
                        }
                        zuli = Mathf.Clamp(zuli, 1f, 2f);

                        MainManager.GuashaInstance.CheckFinish();
                        // HoldTongku is started by name on each scraping frame and stopped by name
                        // when the stroke lifts or the button is released.
                        StartCoroutine("HoldTongku");

                        hapticTime += Time.deltaTime;
                        // Haptic pulses fire at most about once per 0.1 s of scraping.
                        if (hapticTime > 0.1f)
                        {
                            hapticTime = 0f;
                            MMVibrationManager.Haptic(HapticTypes.Success);
                        }

                        CheckAudio(lastPos, guashaAudio);
                        lastPos = Input.mousePosition;
                    }
                    else
                    {
                        // Any frame without downward motion lifts the tool: the marks hide, the
                        // audio pauses and the drag rebases on the current spot so the tool does
                        // not jump.
                        HidePaint();
                        inDown = false;
                        dragOffset = Vector3.zero;
                        downPos = Input.mousePosition;
                        transPos = transform.position;
                        StopCoroutine("HoldTongku");

                        guashaAudio.Pause();
                    }
                }
                else
                {
                    // Downward motion presses the tool on the next frame; upward motion slides it
                    // in x and z at 0.015 above the surface height, clamped to the bounds.
                    if (Input.mousePosition.y - mousePos.y < 0)
                    {
                        inDown = true;
                    }
                    HidePaint();
                    if (Input.mousePosition.y - mousePos.y > 0)
                    {
                        transform.position = new Vector3(Mathf.Clamp(dragPos.x, boundLeft.x, boundRight.x), transInitPos.y + heightOffset.y + 0.015f, Mathf.Clamp(dragPos.z, boundDown.z, boundUp.z));
                    }
                }
                // Tilts the tool so its up axis matches the surface normal below it; on a miss
                // GetDownNormal returns zero.
                transform.up = GetDownNormal();
            }

            // Release stops the audio instead of pausing it and rebases the drag in the same way
            // as a lift.
            if (Input.GetMouseButtonUp(0))
            {
                inDown = false;
                dragOffset = Vector3.zero;
                downPos = Input.mousePosition;
                transPos = transform.position;
                StopCoroutine("HoldTongku");

                guashaAudio.Stop();
            }

            // A held stroke has already waited its frame above, so each frame is counted once.
            if (!(Input.GetMouseButton(0) && firstDown)) yield return null;
        }
    }

    private void CheckAudio(Vector3 lastPos, AudioSource audio)
	{
        // Compares against the pointer position from the previous scraping frame: a move of more
        // than 0.1 px keeps the sound playing, and a still pointer pauses it.
        if (Vector3.Distance(lastPos, Input.mousePosition) > 0.1f)
        {
            if (!audio.isPlaying)
            {
                audio.Play();
            }
        }
        else
		{
            audio.Pause();
        }
    }

    private void SetComfortTip()
	{
        inComfortTip = false;
    }

    IEnumerator HoldTongku()
    {
        // Runs until stopped. Every 0.5 s it triggers tongku on each non-null animator, shows a
        // comfort tip unless one is cooling down, and restarts tongkuAudio if it has ended.
        var animators = MainManager.GuashaInstance.animators;
        var audio = MainManager.Instance.tongkuAudio;
        while (true)
        {
            for (int i = 0; i < animators.Length; i++)
            {
                if(animators[i] != null)
                {
                    animators[i].SetTrigger("tongku");
                }
            }
            if(!inComfortTip)
			{
                inComfortTip = true;
                ComfortManager.Instance.GenerateTip(true);
                Invoke("SetComfortTip", Random.Range(0.5f, 2f));
            }
            if(!audio.isPlaying)
			{
                audio.Play();
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void ShowPaint(bool contain2)
	{
        transform.Find("Paint1").gameObject.SetActive(true);
        transform.Find("Paint2").gameObject.SetActive(contain2);
    }

    private void HidePaint()
    {
        transform.Find("Paint1").gameObject.SetActive(false);
        transform.Find("Paint2").gameObject.SetActive(false);
    }

    private Vector3 GetDownPoint()
    {
        Ray ray = new Ray(transform.position + Vector3.up * 10f, Vector3.down);
        RaycastHit hit;
        // Casts 100 units down from 10 above the tool against layer 16 only, so surfaces on other
        // layers are ignored.
        if (Physics.Raycast(ray, out hit, 100, 1 << 16))
        {
            return hit.point;
        }
        else
        {
            return initDownPoint;
        }
    }

    private Vector3 GetDownNormal()
    {
        Ray ray = new Ray(transform.position + Vector3.up * 10f, Vector3.down);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100, 1 << 16))
        {
            return hit.normal;
        }
        else
        {
            return Vector3.zero;
        }
    }
}
