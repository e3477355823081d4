/*
 * Scrubs the "jiaoshui" animation by vertical drag; Start sets the animator speed to 0, so only
 * CheckProgress moves it. StartBackController prepares the looping pluckOut sound and starts
 * CheckProgress. While the button is held, the clip's normalized time is its time at press plus
 * the scaled upward drag, clamped to 0–1. Reaching 0.7 finishes step 2 and ends the loop. Holding
 * also runs HoldTongku, which repeats the tongku reaction every 0.5 s until release.
 */
using MoreMountains.NiceVibrations;
using System.Collections;
using UnityEngine;

public class PluckBackController : MonoBehaviour
{
    private Animator animator;
    private AudioSource pluckOut;
    private void Start()
    {
        animator = GetComponent<Animator>();
        animator.speed = 0;
    }

    public void StartBackController()
    {
        pluckOut = AudioManager.Instance.PlayAudio("pluckOut").GetComponent<AudioSource>();
        pluckOut.loop = true;
        // Stopped at once so that CheckAudio can start and pause it as the pointer moves.
        pluckOut.Stop();
        StartCoroutine("CheckProgress");
    }

    private IEnumerator CheckProgress()
    {
        Vector3 downPos = Input.mousePosition;
        Vector3 dragOffset = Vector3.zero;
        float curNormalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        float hapticTime = 0;
        Vector3 lastPos = Vector3.zero;
        // A drag counts only after a press is seen inside this loop.
        bool firstDown = false;
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                downPos = Input.mousePosition;
                curNormalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                MainManager.PluckInstance.HideGuide(1);
                StartCoroutine("HoldTongku");
                lastPos = Input.mousePosition;
                firstDown = true;
            }

            if (Input.GetMouseButton(0) & firstDown)
            {

                dragOffset = (Input.mousePosition - downPos) * 0.001f * 0.5f;
                // Scaling by the screen size ties the effect to the fraction of screen dragged. On
                // a 1334-pixel-tall screen, a 400-pixel upward drag adds 400 × 0.0005 = 0.2 to the
                // time; on a screen twice as tall it adds half that.
                Vector3 scaledDrag = new Vector3(dragOffset.x *(750.0f/Screen.width), 0, dragOffset.y * (1334.0f / Screen.height));

                float time = curNormalizedTime + scaledDrag.z;
                time = Mathf.Clamp(time, 0, 1);

                GetComponent<Animator>().Play("jiaoshui", -1, time);
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.7f)
                {
                    MainManager.PluckInstance.FinishStep2();
                    StopCoroutine("HoldTongku");
                    Destroy(pluckOut.gameObject);
                    yield break;
                }

                hapticTime += Time.deltaTime;
                if (hapticTime > 0.1f)
                {
                    hapticTime = 0;
                    MMVibrationManager.Haptic(HapticTypes.Failure);
                }

                CheckAudio(lastPos, pluckOut);
                lastPos = Input.mousePosition;
            }

            if (Input.GetMouseButtonUp(0))
            {
                StopCoroutine("HoldTongku");
                pluckOut.Stop();
            }

            yield return null;
        }
    }

    /// <summary>
    /// Sound plays only while the pointer has moved up more than 0.1 pixel since the last frame; a
    /// still or downward drag pauses it.
    /// </summary>
    private void CheckAudio(Vector3 lastPos, AudioSource audio)
    {
        if (Input.mousePosition.y - lastPos.y > 0.1f)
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

    private IEnumerator HoldTongku()
    {
        Animator animator = MainManager.PluckInstance.animator;
        while (true)
        {
            animator.SetTrigger("tongku");
            ComfortManager.Instance.GenerateTip(true);
            if (!MainManager.Instance.tongkuAudio.isPlaying)
            {
                MainManager.Instance.tongkuAudio.Play();
            }
            yield return new WaitForSeconds(0.5f);
        }
    }
}
