/*
 * Drives a tool over a surface by drag. Enter caches reference points, flies the tool from
 * birthPos to initPos in 1 s and then starts CuppingMove. Exit stops that loop, shrinks and hides
 * the tool, and destroys its sound. While the button is held, the tool follows the drag from where
 * it was at the press, clamped in x and z to the four bound transforms. It also rides the surface
 * height, aligns its up axis to the surface normal and calls CheckStep1Progress each frame.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PluckController : MonoBehaviour
{
    private Vector3 initDownPoint;
    private Vector3 transInitPos;
    private Vector3 targetPos;
    private Vector3 birthPos;
    private GameObject paint;
    private AudioSource pluckIn;
    private void Init()
    {
        // initDownPoint is read here before it has been assigned, so a miss on this first cast
        // gives the field's default, the world origin.
        initDownPoint = GetDownPoint();
        transInitPos = transform.position;
        targetPos = transform.parent.Find("initPos").position;
        birthPos = transform.parent.Find("birthPos").position;
        paint = transform.Find("paint").gameObject;
    }

  

    private void Start()
    {
    }

    //position变化
   
    private IEnumerator CuppingMove()
    {
        // Per-frame drag loop, which runs until Exit stops it by name. A drag counts only after a
        // press is seen inside the loop.
        Vector3 downPos = Input.mousePosition;
        Vector3 dir = Vector3.zero;
        Vector3 transPos = transform.position;

        Vector3 boundUp = MainManager.PluckInstance.boundUp.position;
        Vector3 boundDown = MainManager.PluckInstance.boundDown.position;
        Vector3 boundLeft = MainManager.PluckInstance.boundLeft.position;
        Vector3 boundRight = MainManager.PluckInstance.boundRight.position;

        Vector3 lastPos = Vector3.zero;
        bool firstDown = false;

        float hapticTime = 0;
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                downPos = Input.mousePosition;
                transPos = transform.position;
                paint.SetActive(true);
                MainManager.PluckInstance.HideGuide(0);

                lastPos = Input.mousePosition;
                firstDown = true;
            }

            if (Input.GetMouseButton(0) & firstDown)
            {
                // Moves 0.00035 world units per pixel, scaled by 750/Screen.width and
                // 1334/Screen.height so that the fraction of screen dragged sets the distance.
                // Screen y maps to world z.
                dir = (Input.mousePosition - downPos) * 0.001f * 0.35f;
                Vector3 realDir = new Vector3(dir.x * (750.0f / Screen.width), 0, dir.y * (1334.0f / Screen.height));

                Vector3 tempPos = transPos + realDir;
                // Height follows the surface: if the ground under the tool is 0.01 higher than
                // under the start point, the tool rises 0.01 above its starting height.
                Vector3 heightDir = GetDownPoint() - initDownPoint;
                transform.position = new Vector3(Mathf.Clamp(tempPos.x, boundLeft.x, boundRight.x), transInitPos.y + heightDir.y, Mathf.Clamp(tempPos.z, boundDown.z, boundUp.z));
                transform.up = GetDownNormal();

                MainManager.PluckInstance.CheckStep1Progress();

                CheckAudio(lastPos, pluckIn);
                lastPos = Input.mousePosition;

                hapticTime += Time.deltaTime;
                if (hapticTime > 0.1f)
                {
                    hapticTime = 0;
                    MMVibrationManager.Haptic(HapticTypes.SoftImpact);
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                paint.SetActive(false);
                pluckIn.Stop();
            }

            yield return null;
        }
    }

    /// <summary>
    /// Unlike the pluckOut sound, this one plays on movement of more than 0.1 pixel in any
    /// direction.
    /// </summary>
    private void CheckAudio(Vector3 lastPos, AudioSource audio)
    {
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


    private Vector3 GetDownPoint()
    {
        RaycastHit hit;
        // Only colliders in layer mask 131072 count. A miss returns initDownPoint, so the tool
        // keeps its starting height.
        if (Physics.Raycast(new Ray(transform.position + Vector3.up * 10, Vector3.down), out hit, 100, 131072))
        {
            return hit.point;
        }
        return initDownPoint;
    }

    private Vector3 GetDownNormal()
    {
        RaycastHit hit;
        if (Physics.Raycast(new Ray(transform.position + Vector3.up * 10, Vector3.down), out hit, 100, 131072))
        {
            return hit.normal;
        }
        return Vector3.zero;
    }

    public void Enter()
    {
        Init();
        transform.position = birthPos;
        transform.DOMove(targetPos, 1).OnComplete(()=> 
        {
            StartCoroutine("CuppingMove");
        });
        
        // Created and then stopped at once so that CheckAudio can play it on movement; Exit
        // destroys its object.
        pluckIn = AudioManager.Instance.PlayAudio("pluckIn").GetComponent<AudioSource>();
        pluckIn.loop = true;
        pluckIn.Stop();
    }

    public void Exit()
    {
        StopCoroutine("CuppingMove");
        transform.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });

        Destroy(pluckIn.gameObject);
    }
}
