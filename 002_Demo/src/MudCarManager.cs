/*
 * Runs the mud-car scene. Start builds a fresh copy of scenePrefab, caches its parts, and starts a
 * poll every 0.2 seconds that waits for all mud under MudParent to settle. Once it has settled,
 * the code stops the falling-mud loop sound and removes each piece's CarMud component. It then
 * plays door and engine sounds, drives the car to carEndPos, fades in a mask and loads the Develop
 * scene. ResetCarScene must come before ShowCarScene, which uses the references it caches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class MudCarManager : MonoBehaviour
{
    private static MudCarManager instance;
    public GameObject scenePrefab;

    private Transform sceneGo;

    private GameObject carScene;
    private Transform mudParent;
    private GameObject car;
    private Transform generatePos;
    private GameObject down;
    private Transform carEndPos;

    private AudioSource carDownAudio;

    public static MudCarManager Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        ResetCarScene();
        ShowCarScene();
    }

    /// <summary>
    /// The previous copy is destroyed first, so only one scene instance exists, and all cached
    /// references point into the new copy.
    /// </summary>
    public void ResetCarScene()
    {
        if (sceneGo != null)
        {
            Destroy(sceneGo.gameObject);
        }
        sceneGo = Instantiate(scenePrefab).transform;

        carScene = sceneGo.Find("camera").gameObject;
        mudParent = sceneGo.Find("MudParent");
        car = sceneGo.Find("car").gameObject;
        generatePos = sceneGo.Find("GeneratePos");
        down = sceneGo.Find("GenerateAir").Find("down").gameObject;
        carEndPos = sceneGo.Find("carEndPos");
    }

    public void ShowCarScene()
    {
        carScene.SetActive(true);
        StartCoroutine("CheckCarMove");
        down.SetActive(false);
        // carDownAudio is only assigned after 0.5s. If the mud settles sooner, there is none to stop
        // and none is started.
        Invoke("PlayMudDownAudio", 0.5f);
    }

    private void PlayMudDownAudio()
    {
        // If the mud settles within the first half second, no loop sound is started, and
        // carDownAudio stays null.
        if (GetMudIsFinishDown()) return;
        carDownAudio = AudioManager.Instance.PlayAudio("mudDownCar").GetComponent<AudioSource>();
        carDownAudio.loop = true;
        carDownAudio.Play();
    }

    /// <summary>
    /// A piece counts as settled at a local y of 4.3 or lower. With no children, the mud counts as
    /// settled at once.
    /// </summary>
    private bool GetMudIsFinishDown()
    {
        bool isFinish = true;
        for (int i = 0;i < mudParent.childCount;i++)
        {
            if (mudParent.GetChild(i).localPosition.y > 4.3f)
            {
                isFinish = false;
                break;
            }
        }
        return isFinish;
    }
    
    private IEnumerator CheckCarMove()
    {
        while (true)
        {
            if (GetMudIsFinishDown() == true)
            {
                // The null check covers runs where PlayMudDownAudio started no sound.
                if (carDownAudio != null) carDownAudio.Stop();
                DestroyMudCheck();
                yield return new WaitForSeconds(0.2f);

                Destroy(AudioManager.Instance.PlayAudio("closeDoor"), 5f);
                yield return new WaitForSeconds(1f);

                Destroy(AudioManager.Instance.PlayAudio("carEngineStart"), 5f);
                yield return new WaitForSeconds(1f);

                // The engine loop fades over 5 seconds while the car moves for 2. Counting the
                // waits (0.2 + 1 + 1 + 2) and the 1-second mask fade, the scene loads about 5.2
                // seconds after settling is detected.
                AudioSource carEngineSource = AudioManager.Instance.PlayAudio("carEngineLoop").GetComponent<AudioSource>();
                carEngineSource.loop = true;

                carEngineSource.DOFade(0, 5f);
                car.transform.DOMove(carEndPos.position, 2f).SetEase(Ease.Linear);
                yield return new WaitForSeconds(2f);
                carScene.transform.Find("mask").GetComponent<SpriteRenderer>().DOFade(1, 1f).OnComplete(
                    () => { SceneManager.LoadScene("Develop"); });
                // Ends the poll so the departure sequence runs only once.
                yield break;
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    public void CarShake()
    {
        car.GetComponent<Animator>().SetTrigger("doudong");
    }

    private void DestroyMudCheck()
    {
        for (int i = 0;i < mudParent.childCount; i++)
        {
            Destroy(mudParent.GetChild(i).GetComponent<CarMud>());
        }
    }
}
