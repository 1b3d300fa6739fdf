/*
 * Pauses and hides a particle system while its culling sphere is not visible to the main camera,
 * using a one-sphere CullingGroup at this object's position. OnEnable builds the group once a main
 * camera exists, and Update retries setup each frame until one does. Afterwards, Update keeps the
 * group's distance reference on the camera. Group events call Cull, which acts only on the
 * visibility flag, playing or pausing the system and toggling the child renderers. Disabling the
 * component resumes and shows everything, and destroying it disposes the group.
 */
using UnityEngine;

public class ParticleCulling : MonoBehaviour
{
    public ParticleSystem target;
    public float cullRadius = 10f;
    public float cullDistance = 50f;

    Camera m_MainCamera;
    CullingGroup m_CullingGroup;

    Renderer[] m_ParticleRenderers;

    void OnEnable()
    {
        // Renderers are gathered once, on the first enable; renderers added later are not toggled.
        if (m_ParticleRenderers == null)
            m_ParticleRenderers = target.GetComponentsInChildren<Renderer>();

        if (m_MainCamera == null)
        {
            // Without a main camera, setup is deferred; Update calls OnEnable again until a camera
            // appears.
            if (Camera.main == null)
                return;

            m_MainCamera = Camera.main;
        }

        if (m_CullingGroup == null)
        {
            m_CullingGroup = new CullingGroup();
            m_CullingGroup.targetCamera = m_MainCamera;
            // The sphere's centre is taken once here, so moving this object later does not move
            // the culling sphere.
            m_CullingGroup.SetBoundingSpheres(new BoundingSphere[]
            {
                new BoundingSphere(transform.position, cullRadius)
            });
            m_CullingGroup.SetBoundingSphereCount(1);
            m_CullingGroup.SetBoundingDistances(new float[] { cullDistance, float.PositiveInfinity });
            m_CullingGroup.onStateChanged = OnStateChanged;
            // Applies the starting visibility now, since the callback reports only later changes.
            Cull(m_CullingGroup.IsVisible(0));
        }

        m_CullingGroup.enabled = true;
    }

    void OnDisable()
    {
        if (m_CullingGroup != null)
            m_CullingGroup.enabled = false;

        // Resuming on disable means a disabled culler never leaves the system paused or hidden.
        target.Play(true);
        SetRenderers(true);
    }

    void OnDestroy()
    {
        if (m_CullingGroup != null)
            m_CullingGroup.Dispose();
    }

    void Update()
    {
        if (m_MainCamera == null)
        {
            OnEnable();
            return;
        }

        // Distance bands are measured from this point, so it has to follow the camera.
        m_CullingGroup.SetDistanceReferencePoint(m_MainCamera.transform.position);
    }

    void OnStateChanged(CullingGroupEvent sphere)
    {
        Cull(sphere.isVisible);
    }

    void Cull(bool visible)
    {
        if (visible)
        {
            target.Play(true);
            SetRenderers(true);
        }
        else
        {
            // Pause(true) also pauses child systems and keeps their current particles instead of
            // clearing them.
            target.Pause(true);
            SetRenderers(false);
        }
    }

    void SetRenderers(bool enable)
    {
        foreach (var renderer in m_ParticleRenderers)
            renderer.enabled = enable;
    }

    void OnDrawGizmosSelected()
    {
        if (enabled)
        {
            if (m_CullingGroup != null && !m_CullingGroup.IsVisible(0))
                Gizmos.color = Color.gray;
            else
                Gizmos.color = Color.yellow;

            Gizmos.DrawWireSphere(transform.position, cullRadius);
        }
    }
}
