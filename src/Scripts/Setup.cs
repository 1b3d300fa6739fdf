// A level or menu scene's setup object: shows or hides the scene's contents, applies its height fog
// and, in a menu scene, may bring the main menu to a starting state once the game is ready.
using System.Collections;
using UnityEngine;

public class Setup : MonoBehaviour
{
    public GameObject[] sceneContents = new GameObject[0];
    public Material heightFogMaterial;
    public Texture2D heightFogTexture;
    public MainMenu.State menuStartState = MainMenu.State.None;

    Coroutine _menuStateCoroutine;

    void Start()
    {
        Singleton<EnvironmentManager>.Instance.RegisterEnvironment(gameObject.scene.name, this);
        if (menuStartState != MainMenu.State.None)
        {
            _menuStateCoroutine = StartCoroutine(MenuStateRoutine());
        }
    }

    public void SetSceneContents(bool active = true)
    {
        foreach (GameObject content in sceneContents)
        {
            if (content != null)
            {
                content.SetActive(active);
            }
        }
        if (active)
        {
            ApplyHeightFogMat();
        }
    }

    public void ApplyHeightFogMat()
    {
        if (heightFogMaterial != null && heightFogTexture != null)
        {
            heightFogMaterial.SetTexture("_HeightFogTex", heightFogTexture);
        }
    }

    public void CancelMenuStateCoroutine()
    {
        if (_menuStateCoroutine != null)
        {
            StopCoroutine(_menuStateCoroutine);
            _menuStateCoroutine = null;
        }
    }

    IEnumerator MenuStateRoutine()
    {
        while (!Singleton<Game>.Instance.Initialized || MainMenu.Instance() == null)
        {
            yield return null;
        }
        _menuStateCoroutine = null;
        MainMenu.Instance().SetState(menuStartState);
    }
}
