/*
 * Picks one random variant in each pit slot, shows a random subset of pitCount slots, then drives
 * a hand tool that squeezes each shown pit in turn. Start hides the tool and parks its parent on
 * the first pit. StartCheck shows it and waits for a first click, after which OnStart reads the
 * current pit's children and runs the Controller coroutine. Controller turns drags into an orbit
 * and a push toward the pit, sliding the pox toward targetPos as the distance shrinks. When the
 * pox is reached it plays effects, updates the fill, and ReInit either moves to the next queued
 * pit or ends play. The fields pit, pox and pitList are shared by all these steps.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using UnityEngine;

public class PoxLeftHandController : MonoBehaviour {
    Transform pit;
    public Transform pitParent;
    Transform[] allPit;
    /// <summary>
    /// Pits still to do after the current one, taken from the front.
    /// </summary>
    List<Transform> pitList;
    Transform pox;
    Transform poxTargetPos;
    /// <summary>
    /// Kept clamped to the range from minDistance to maxDistance.
    /// </summary>
    float pitDistance;
    float maxDistance;
    float minDistance;
    Vector3 minPoxPos;
    Vector3 maxPoxPos;
    ParticleSystem bowFx;
    public Transform backCamera;
    public GameObject poxGuide;
    [HideInInspector]
    public int pitCount;
    /// <summary>
    /// Number of pits chosen, used as the denominator of the fill ratio.
    /// </summary>
    int poxTotalCount;
    AudioSource poxInAudio;

    void Start () {
        // Each child of pitParent is a slot whose children are alternative pit variants, and only
        // one random variant stays active.
        allPit = new Transform[pitParent.childCount];
        for (int i = 0; i < pitParent.childCount; i++) {
            Transform pitSlot = pitParent.GetChild (i);
            int index = Random.Range (0, pitSlot.childCount);
            for (int j = 0; j < pitSlot.childCount; j++) {
                pitSlot.GetChild (j).gameObject.SetActive (j == index);
            }
            allPit[i] = pitSlot.GetChild (index);
        }
        // All slots start hidden so the activeSelf test below can tell which slots are already
        // picked.
        for (int i = 0; i < allPit.Length; i++) {
            allPit[i].parent.gameObject.SetActive (false);
        }
        // The clamp lets the loop end, since at most allPit.Length slots can be picked; for
        // example, 8 requested with 5 slots becomes 5.
        pitCount = Mathf.Clamp (pitCount, 0, allPit.Length);
        poxTotalCount = pitCount;
        pitList = new List<Transform> ();
        while (pitCount > 0) {
            // Random retry: a hit on a slot that is already active just loops again.
            Transform pitSlot = allPit[Random.Range (0, allPit.Length)].parent;
            if (!pitSlot.gameObject.activeSelf) {
                for (int i = 0; i < pitSlot.childCount; i++) {
                    if (pitSlot.GetChild (i).gameObject.activeSelf) {
                        pitList.Add (pitSlot.GetChild (i));

                        break;
                    }
                }
                pitSlot.gameObject.SetActive (true);
                pitCount--;
            }
        }
        // The first picked pit becomes current and is taken off the queue.
        pit = pitList[0];
        pitList.Remove (pit);
        // The tool stays hidden until StartCheck, with its parent on the pit and the tool at
        // initPos of the grandparent.
        gameObject.SetActive (false);
        transform.parent.position = pit.position;
        transform.position = transform.parent.parent.Find ("initPos").position;
        transform.localEulerAngles = new Vector3 (0, -90, -90);
        transform.parent.Find ("right").gameObject.SetActive (false);
    }

    /// <summary>
    /// Returns false when no pits remain, and the caller then runs the end sequence. Otherwise it
    /// tweens the parent to the next pit, then moves the tool to leftPos and restarts control.
    /// </summary>
    bool ReInit () {
        if (pitList.Count <= 0) return false;
        pit = pitList[0];
        pitList.Remove (pit);
        transform.parent.DOMove (pit.position, 0.3f).OnComplete (() => {
            transform.DOLocalMove (transform.parent.Find ("leftPos").localPosition, 0.3f);
            transform.DOLocalRotate (transform.parent.Find ("leftPos").localEulerAngles, 0.3f).OnComplete (() => {
                OnStart ();
                MainManager.PoxInstance.Guide (pit);
            });
        }).SetEase (Ease.InBack);
        return true;
    }
    public void StartCheck () {
        gameObject.SetActive (true);
        // From() slides the tool in from 0.2 to the right of where it sits.
        transform.DOMove (transform.position + Vector3.right * 0.2f, 0.5f).From ().OnComplete (() => {
            StartCoroutine ("CheckStart");
        });
    }
    /// <summary>
    /// Polls each frame, and the first press snaps the tool to leftPos, shows the right hand and
    /// starts control and the UI.
    /// </summary>
    IEnumerator CheckStart () {
        while (true) {
            if (Input.GetMouseButtonDown (0)) {
                transform.parent.Find ("right").gameObject.SetActive (true);
                transform.localPosition = transform.parent.Find ("leftPos").localPosition;
                transform.localEulerAngles = transform.parent.Find ("leftPos").localEulerAngles;
                OnStart ();
                MainManager.PoxInstance.Guide (pit);
                MainManager.PoxInstance.ShowFill ();
                MainManager.PoxInstance.ShowGuide ();
                yield break;
            }
            yield return null;
        }
    }

    void OnStart () {
        // Expects the pit to have children named pox, targetPos and fx.
        pox = pit.Find ("pox");
        poxTargetPos = pit.Find ("targetPos");
        maxDistance = 0.07f;
        minDistance = 0.04f;
        // The pox sits at minPoxPos at the largest distance and at maxPoxPos at the smallest.
        minPoxPos = pox.position;
        maxPoxPos = poxTargetPos.position;
        bowFx = pit.Find ("fx").GetComponent<ParticleSystem> ();
        StartController ();
        poxGuide.SetActive (true);
    }

    public void StartController () {
        StartCoroutine ("Controller");
        // The looping source is stopped right away so that CheckAudio can play or pause it as the
        // pointer moves.
        poxInAudio = AudioManager.Instance.PlayAudio ("poxIn").GetComponent<AudioSource> ();
        poxInAudio.Stop ();
        poxInAudio.loop = true;
    }

    public void StopController () {
        StopCoroutine ("Controller");
    }

    IEnumerator Controller () {
        Vector3 downPos = Input.mousePosition;
        Vector3 moveV = Vector3.zero;
        float hapticTime = 0;
        Vector3 lastPos = Vector3.zero;
        while (true) {
            // A press only records positions; the held branch is an else-if, so it starts on the
            // next frame.
            if (Input.GetMouseButtonDown (0)) {
                downPos = Input.mousePosition;
                lastPos = Input.mousePosition;
            } else if (Input.GetMouseButton (0)) {
                // downPos is reset and two frames pass, so moveDis is the drag over those frames,
                // scaled to a 750x1334 reference screen. For example, 20 px to the right on a
                // 1500-wide screen gives 0.02 * 0.5 = 0.01, which rotates the tool by -2 degrees.
                downPos = Input.mousePosition;
                yield return null;
                yield return null;
                Vector3 moveDis = (Input.mousePosition - downPos) * 0.001f;
                moveV = new Vector3 (moveDis.x * (750f / Screen.width), 0, moveDis.y * (1334f / Screen.height));
                transform.RotateAround (pit.position, Vector3.up, moveV.x * -200);
                // Beyond 0.1 from the pit, only drags with positive z move the tool along its
                // right axis.
                if (Vector3.Distance (transform.position, pit.position) < 0.1f || moveV.z > 0) {
                    transform.position += -transform.right * 0.1f * moveV.z;
                }
                pitDistance = Mathf.Clamp (Vector3.Distance (transform.position, pit.position), minDistance, maxDistance);
                // Linear map: a distance of 0.07 gives a factor of 0 (start position), 0.04 gives
                // 1 (targetPos), and 0.055 gives halfway.
                pox.position = (minPoxPos + (maxPoxPos - minPoxPos) * (1 - (pitDistance - minDistance) / (maxDistance - minDistance)));
                // The pox is fully pressed: hide it and play the burst, sound, animation, tip,
                // haptic and camera shake.
                if (pitDistance <= minDistance) {
                    pox.gameObject.SetActive (false);
                    bowFx.Play ();
                    Destroy (poxInAudio.gameObject);
                    Destroy (AudioManager.Instance.PlayAudio ("poxBow"), 5f);
                    MainManager.PoxInstance.animator.SetTrigger ("tongku");
                    ComfortManager.Instance.GenerateTip (true);
                    if (MainManager.Instance.tongkuAudio.isPlaying == false) {
                        MainManager.Instance.tongkuAudio.Play ();
                    }
                    MMVibrationManager.Haptic (HapticTypes.Warning);
                    backCamera.DOShakePosition (0.3f, 0.01f).OnComplete (() => { });

                    // pitList already excludes the current pit, so with 3 pits the fill reads 1 -
                    // 2/3 = 1/3 after the first and 1 after the last.
                    float fillAmount = 1 - ((float) pitList.Count / poxTotalCount);
                    MainManager.PoxInstance.UpdateFill (fillAmount);
                    yield return new WaitForSeconds (1f);
                    bowFx.Stop ();
                    pit.DOScale (0, 2f).SetEase (Ease.Linear);
                    poxGuide.gameObject.SetActive (false);
                    MainManager.PoxInstance.HideGuide ();
                    // On success, ReInit's callback starts a fresh Controller through OnStart, so
                    // this one exits here.
                    if (!ReInit ()) {
                        // After the last pit, both hands shrink and the success sound plays; after
                        // 1 s the game checks for the end of play.
                        this.transform.DOScale (0, 0.5f);
                        transform.parent.Find ("right").DOScale (0, 0.5f);
                        Destroy (AudioManager.Instance.PlayAudio ("toolSuccess"), 5f);
                        MainManager.PoxInstance.HideFill ();
                        yield return new WaitForSeconds (1);
                        MainManager.Instance.CheckPlayEnd ();
                    }
                    yield break;
                }
                // Gives a Failure haptic each time the accumulated time passes 0.1 s while
                // dragging.
                hapticTime += Time.deltaTime;
                if (hapticTime > 0.1f) {
                    hapticTime = 0;
                    MMVibrationManager.Haptic (HapticTypes.Failure);
                }
                // Compares against the pointer position saved on the previous pass.
                CheckAudio (lastPos, poxInAudio);
                lastPos = Input.mousePosition;
            }
            if (Input.GetMouseButtonUp (0)) {
                if (poxInAudio != null) {
                    poxInAudio.Stop ();
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Keeps the looped sound playing while the pointer moved more than 0.1 pixels since the last
    /// sample, and pauses it otherwise.
    /// </summary>
    void CheckAudio (Vector3 lastPos, AudioSource audio) {
        if (Vector3.Distance (lastPos, Input.mousePosition) > 0.1f) {
            if (!audio.isPlaying) {
                audio.Play ();
            }
        } else {
            audio.Pause ();
        }
    }
}
