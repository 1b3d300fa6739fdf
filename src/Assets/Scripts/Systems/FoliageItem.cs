/*
 * Gives a parent controller one handle on a foliage object: it toggles the object, pushes a
 * property block or shadow mode to every child MeshRenderer, and rewrites its LOD transition
 * heights. The LODGroup and renderers are looked up on first use and cached.
 */
using UnityEngine;

public class FoliageItem : MonoBehaviour
{
  private static Texture m_gizmoTex;

  [Header("Properties")]
  private LODGroup m_LodGroup;
  public LODGroup LODGroup
  {
    get
    {
      if (m_LodGroup == null) { m_LodGroup = GetComponent<LODGroup>(); }
      return m_LodGroup;
    }
    set { m_LodGroup = value; }
  }

  private MeshRenderer[] m_Renderers;
  public MeshRenderer[] Renderers
  {
    get
    {
      // Passing true includes inactive children; the array is cached once, so renderers added
      // later are missed unless the setter replaces it.
      if (m_Renderers == null) { m_Renderers = GetComponentsInChildren<MeshRenderer>(true); }
      return m_Renderers;
    }
    set { m_Renderers = value; }
  }

  [Header("Nintendo Switch")]
  public bool removeOnBuild;
  public bool forceDisableShadowCasting;

  void Awake()
  {
  }

  public void Enabled(bool isEnabled)
  {
    gameObject.SetActive(isEnabled);
    // Unity strips EditorOnly objects from builds, so a disabled item is also left out of player
    // builds.
    gameObject.tag = isEnabled ? "Untagged" : "EditorOnly";
  }

  public void SetMaterialProperties(MaterialPropertyBlock block)
  {
    foreach (var renderer in Renderers)
    {
      renderer.SetPropertyBlock(block);
    }
  }

  public void SetLODTransition(float[] transitionValues)
  {
    LOD[] loDs = LODGroup.GetLODs();

    // Too few values leaves the LODs unchanged, e.g. two values for three levels returns here;
    // surplus values are ignored.
    if (transitionValues.Length < loDs.Length)
    {
      return;
    }

    for (int i = 0; i < loDs.Length; i++)
    {
      loDs[i].screenRelativeTransitionHeight = transitionValues[i];
    }

    // LOD is a struct, so the edited array only takes effect once written back.
    LODGroup.SetLODs(loDs);
  }

  public void SetShadowCasting(bool value)
  {
    foreach (var renderer in Renderers)
    {
      renderer.shadowCastingMode = value ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
    }
  }
}
