/*
 * Floating card marker that shows a card's colour and weapon icon, turns to face the player each
 * frame and grows with distance from them. It fades out and destroys itself once its two-second
 * life ends. InitCard has to run first, because Update writes to the materials it caches.
 */
using UnityEngine;
using Unity.Mathematics;

public class GhostCard : MonoBehaviour
{
    float m_maxLife = 2f;
    float m_currentLife = 2f;

    public MeshRenderer gunIcon;
    public MeshRenderer outline;

    public ParticleSystem particle;

    Material m_outlineMaterial;
    Material m_gunIconMaterial;

    Color m_outLineStartColor;
    Color m_iconStartColor;
    public void InitCard(PlayerCardData data)
    {
        // Reading .material gives this renderer its own material instance, so recolouring one card
        // leaves other cards unchanged.
        m_outlineMaterial = outline.material;
        m_outlineMaterial.SetColor("_Color", data.cardColor);
        m_outLineStartColor = data.cardColor;

        m_gunIconMaterial = gunIcon.material;
        m_gunIconMaterial.SetTexture("_Tex", data.weaponIconTexture);
        m_iconStartColor = new Color(0.3f, 0.3f, 0.3f, 1f);

        particle.GetComponent<ParticleSystemRenderer>().material.SetColor("_Color", data.cardColor);

        m_currentLife = m_maxLife;
    }

    public void Update()
    {
        Vector3 playerPos = RM.drifter.headBob.transform.position;
        // Scale grows linearly with distance: 0 m gives 1 and 200 m gives 3, and it keeps growing
        // beyond that because Remap does not clamp.
        transform.localScale = Vector3.one * Remap(Vector3.Distance(playerPos, transform.position), 0f, 200, 1f, 3f);
        transform.LookAt(playerPos);

        m_currentLife -= Time.deltaTime;

        // Alpha stays at 1 for the first half of the life and falls to 0 over the second half;
        // with a 2 s maximum, 0.5 s left gives 0.5.
        float fadeOut = Mathf.Clamp01(m_currentLife / (m_maxLife * .5f));
        m_outlineMaterial.SetColor("_Color", new Color(m_outLineStartColor.r, m_outLineStartColor.g, m_outLineStartColor.b, fadeOut));
        m_gunIconMaterial.SetColor("_Color", new Color(m_iconStartColor.r, m_iconStartColor.g, m_iconStartColor.b, fadeOut));
        if (m_currentLife <= 0f)
            Destroy(gameObject);
    }


    public float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
