/*
 * Drives the background layer behind the menus: a dedicated camera eased by springs, one particle
 * effect at a time, a swappable texture on the background renderers, and the scene's LocationBGRig
 * objects. Start caches per-renderer materials and the camera's resting pose, then parks
 * everything in State.None with effects off and the holder hidden. Each frame, Update steers the
 * camera toward the resting pose in Location state or toward the current location's dialogue
 * framing in Dialogue state. SetLocation chooses between the flat splash-screen look and a 3D
 * in-game rig, and the static helpers put every rig back to None.
 */
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LocationBGManager : MonoBehaviour
{
    public enum State
    {
        None = 0,
        Location = 10,
        Dialogue = 20,
    }
    
    public enum VFX
    {
        None = 0,
        Dust = 10,
        GodRays = 20,
        FogGround = 30,
        FogBar = 40,
    }
    
    public GameObject bgHolder;
    public PostProcessingAnimator ppAnim;
    
    public Camera bgCamera;
    public Renderer[] bgRenderer;
    /// <summary>
    /// Filled in Start from Renderer.material, which gives each renderer its own material instance,
    /// so texture swaps never reach the shared asset; null until Start runs.
    /// </summary>
    private Material[] _bgMat;
    private int _bgShaderID = Shader.PropertyToID("_MainTex");
    
    /// <summary>
    /// Start sets this to None, so this Location value only holds for frames before Start.
    /// </summary>
    private State _currentState = State.Location;

    private Vector3 _cameraStartPosition;
    private float _cameraStartOrthoSize;
    public SpringVector3 springCameraPosition = new SpringVector3();
    public SpringFloat springCameraOrthoSize = new SpringFloat();

    private LocationData _currentLocation;
    
    public ParticleSystem vfxDust;
    public ParticleSystem vfxGodRays;
    public ParticleSystem vfxFogGround;
    public ParticleSystem vfxFogBar;
    
    private void Start()
    {
        _bgMat = new Material[bgRenderer.Length];
        for (int i = 0; i < bgRenderer.Length; i++)
        {
            _bgMat[i] = bgRenderer[i].material;
        }
        _cameraStartPosition = bgCamera.transform.localPosition;
        _cameraStartOrthoSize = bgCamera.orthographicSize;
        
        // Nothing moves the camera until a caller sets Location or Dialogue.
        SetState(State.None);
        
        ClearVFX();
        SetBGActive(false);
    }

    void Update()
    {
        switch (_currentState)
        {
            case State.None:
                // Returns before the camera assignments below, so the camera stays wherever the
                // springs last put it.
                return;
            case State.Location:
                // In both active states the springs are stepped before their targets are assigned
                // for the frame.
                springCameraOrthoSize.Update();
                springCameraPosition.Update();
                springCameraPosition.TargetValue = _cameraStartPosition;
                springCameraOrthoSize.TargetValue = _cameraStartOrthoSize;
                break;
            case State.Dialogue:
                // With no location set, the springs are not stepped but the camera is still given
                // their current values below.
                if (_currentLocation != null)
                {
                    springCameraOrthoSize.Update();
                    springCameraPosition.Update();
                    springCameraPosition.TargetValue = _currentLocation.bgCameraDialoguePosition;
                    springCameraOrthoSize.TargetValue = _currentLocation.bgCameraDialogueOrthoSize;
                }
                break;
        }
        
        bgCamera.orthographicSize = springCameraOrthoSize.CurrentValue;
        bgCamera.transform.localPosition = springCameraPosition.CurrentPos;
    }

    public void SetLocation(LocationData data)
    {
        _currentLocation = data;
        
        // SplashScreen touches only effects and texture and leaves rigs alone; IngameBG touches
        // only rigs. A null data throws here, after _currentLocation is already set to null.
        switch (data.locationType)
        {
            case LocationData.LocationAestheticsType.SplashScreen:
                SetVFX(data.vfx);
                SetBGMat(data.background.texture);
                break;
            case LocationData.LocationAestheticsType.IngameBG:
                LocationBGRig[] rigs = FindObjectsOfType<LocationBGRig>();
                LocationBGRig currentRig = null;
                for (int i = 0; i < rigs.Length; i++)
                {
                    // If several rigs share this location, the last one becomes current and the
                    // earlier matches are neither cleared nor activated.
                    if (rigs[i].location == data)
                    {
                        currentRig = rigs[i];
                    }
                    else
                    {
                        rigs[i].SetState(State.None);
                    }
                }

                if (currentRig != null)
                {
                    currentRig.SetState(State.Location);
                }

                break;
        }
    }

    private void ClearVFX()
    {
        vfxDust.gameObject.SetActive(false);
        vfxFogGround.gameObject.SetActive(false);
        vfxGodRays.gameObject.SetActive(false);
        vfxFogBar.gameObject.SetActive(false);
    }
    
    public void SetVFX(VFX vfxType)
    {
        // Clearing first leaves at most one effect enabled; None or any unlisted value leaves all
        // four off.
        ClearVFX();
        switch (vfxType)
        {
            case VFX.Dust:
                vfxDust.gameObject.SetActive(true);
                break;
            case VFX.GodRays:
                vfxGodRays.gameObject.SetActive(true);
                vfxGodRays.Play();
                break;
            case VFX.FogGround:
                vfxFogGround.gameObject.SetActive(true);
                break;
            case VFX.FogBar:
                vfxFogBar.gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }

    public void AnimateLocationIn()
    {
        ppAnim.AnimateWeightOut();
    }

    public void AnimateLocationOut()
    {
        ppAnim.AnimateWeightIn();
    }

    public void AnimateDialogueIn()
    {
        ppAnim.AnimateLocationWeightIn();
    }

    public void AnimateDialogueOut()
    {
        Debug.Log("animate out");
        ppAnim.AnimateLocationWeightOut();
    }
    
    public void SetState(State newState)
    {
        _currentState = newState;
    }

    public void SetBGActive(bool bgActive)
    {
        bgHolder.SetActive(bgActive);
    }

    public bool GetBGActive()
    {
        // activeInHierarchy is false whenever a parent is inactive, even if bgHolder's own flag is
        // on.
        return bgHolder.activeInHierarchy;
    }
    
    private void SetBGMat(Texture2D bgTex)
    {
        for (int i = 0; i < _bgMat.Length; i++)
        {
            _bgMat[i].SetTexture(_bgShaderID, bgTex);
        }
    }

    /// <summary>
    /// Static, so it reaches rigs without a manager instance; FindObjectsOfType finds only rigs on
    /// active objects.
    /// </summary>
    public static void ClearBGRigs()
    {
        LocationBGRig[] rigs = FindObjectsOfType<LocationBGRig>();
        for (int i = 0; i < rigs.Length; i++)
        {
            rigs[i].SetState(State.None);
            if (rigs[i].GetContentIsActive())
            {
                rigs[i].SetContentsInactive();
            }
        }
    }

    /// <summary>
    /// Same search as ClearBGRigs, but active contents get a blackout rather than being hidden.
    /// </summary>
    public static void BlackoutBGRigs()
    {
        LocationBGRig[] rigs = FindObjectsOfType<LocationBGRig>();
        for (int i = 0; i < rigs.Length; i++)
        {
            rigs[i].SetState(State.None);
            if (rigs[i].GetContentIsActive())
            {
                rigs[i].LocationBlackout();
            }
        }
    }
}
