/*
 * Keeps one persistent GameData; forms are built before loading because a fresh save reads
 * Utils.devForm.
 */
using UnityEngine;

public class Global : MonoBehaviour
{
    public static Global ins;

    public GameData data { get; private set; }
    private void Awake()
    {
        ins = this;
        Utils.InitForm();
        data = GameData.Load();

        DontDestroyOnLoad(gameObject);
    }
}
