using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class FoliageController : MonoBehaviour
{
  [Header("DEBUG")]
  public bool debug;

  [Header("DO NOT EDIT")]
  public bool slopedSurface;
  public Material defaultSurfaceMaterial;
  public Material grassSurfaceMaterial;

  [Header("Surface Parameters")]
  public SurfaceType surfaceType;
  private SurfaceType _currentSurfaceType;
  public int surfaceMaterialID = 1;

  private MeshRenderer _baseRenderer;
  private FoliageItem[] _foliageItems;

  private MeshRenderer GetBaseRenderer()
  {
    if (_baseRenderer == null)
    {
      _baseRenderer = GetComponent<MeshRenderer>();
    }
    return _baseRenderer;
  }

  private FoliageItem[] GetFoliageItems()
  {
    if (_foliageItems == null)
    {
      _foliageItems = GetComponentsInChildren<FoliageItem>(true);
    }
    return _foliageItems;
  }

  private void SetSurface(bool isGrass)
  {
    var matArray = GetBaseRenderer().sharedMaterials;
    matArray[surfaceMaterialID] = isGrass ? grassSurfaceMaterial : defaultSurfaceMaterial;
    GetBaseRenderer().sharedMaterials = matArray;

    foreach (var item in GetFoliageItems())
    {
      item.Enabled(isGrass);
    }
  }

  private void SetLODGroupTransitionHeight(float[] transitionValues)
  {
    foreach (var item in GetFoliageItems())
    {
      item.SetLODTransition(transitionValues);
    }
  }

  public void SetPlatformProperties()
  {
    foreach (var item in GetFoliageItems())
    {
      item.SetShadowCasting(true);
    }
  }

  void OnDrawGizmosSelected()
  {
    if(!debug)
    {
      return;
    }

    float debugDistance = slopedSurface ? 4f : 2f;

    bool hitFound = false;
    Bounds meshBounds = GetComponent<MeshRenderer>().bounds;

    float topPosY = slopedSurface ? meshBounds.center.y + ((meshBounds.max.y - meshBounds.min.y) / 4f) : meshBounds.max.y;
    float evelatedHeight = 1f;

    Vector3 raycastDownStart = new Vector3(meshBounds.center.x, topPosY - evelatedHeight, meshBounds.center.z);
    Vector3 raycastUpStart = new Vector3(meshBounds.center.x, topPosY + evelatedHeight, meshBounds.center.z);

    float hitPointY = raycastUpStart.y - debugDistance;

    RaycastHit[] hits = Physics.RaycastAll(raycastUpStart, transform.TransformDirection(Vector3.down), debugDistance);

    for (int i = 0; i < hits.Length; i++)
    {
      RaycastHit hit = hits[i];

      if (hit.transform.gameObject.GetComponent<StixGames.GrassShader.GrassRenderer>())
      {
        hitPointY = hit.point.y;
        hitFound = true;
        break;
      }
    }

    Gizmos.color = hitFound ? Color.green : Color.red;
    Gizmos.DrawWireSphere(raycastUpStart, 0.25f);
    Gizmos.DrawLine(raycastUpStart, new Vector3(meshBounds.center.x, hitPointY, meshBounds.center.z));

    if(!hitFound)
    {
      hitPointY = raycastDownStart.y + debugDistance;
      RaycastHit[] secondChanceHits = Physics.RaycastAll(raycastDownStart, transform.TransformDirection(Vector3.up), debugDistance);

      for (int i = 0; i < secondChanceHits.Length; i++)
      {
        RaycastHit hit = secondChanceHits[i];

        if (hit.transform.gameObject.GetComponent<StixGames.GrassShader.GrassRenderer>())
        {
          hitPointY = hit.point.y;
          hitFound = true;
          break;
        }
      }

      Gizmos.color = hitFound ? Color.green : Color.red;
      Gizmos.DrawWireSphere(raycastDownStart, 0.25f);
      Gizmos.DrawLine(raycastDownStart, new Vector3(meshBounds.center.x, hitPointY, meshBounds.center.z));
    }
  }

  public enum SurfaceType
  {
    Default,
    Grass
  }
}
