/*
 * Visual bullet object: a static mapping picks one of five bullet kinds from a card's discard
 * ability, InitBullet enables the matching child object and places it, and Update advances it
 * until its life runs out and destroys it. Rocket and Mine kinds move in a straight line from the
 * spawn point to a collision point over the given travel time and set off the explosion child when
 * they expire. The other kinds stay where they spawned for 0.3 seconds. InitBullet has to run
 * before the first Update, since Update reads the kind and timings it sets.
 */
using UnityEngine;

public class GhostBullet : MonoBehaviour
{
    public enum GhostBulletType
    {
        Swipe = 0,
        SingleShot = 1,
        Scatter = 2,
        Rocket = 3,
        Mine = 4
    }

    Vector3 m_hitPosition;
    float m_travelLength;
    float m_travelTime;

    float m_lifeTime;
    Vector3 m_startPosition;

    public GameObject singleShot;
    public GameObject scatterShot;
    public GameObject rocket;
    public GameObject swipe;
    public GameObject explosion;

    GhostBulletType m_bulletType;

    /// <summary>
    /// None maps to Swipe, Zipline to Rocket, and Kickback and Fireball to Scatter; every other
    /// ability falls through to SingleShot, and Mine is never returned here.
    /// </summary>
    public static GhostBulletType GetBulletTypeFromDiscardAbility(PlayerCardData.DiscardAbility discardAbility)
    {
        switch (discardAbility)
        {
            case PlayerCardData.DiscardAbility.None: return GhostBulletType.Swipe;
            case PlayerCardData.DiscardAbility.Zipline: return GhostBulletType.Rocket;
            case PlayerCardData.DiscardAbility.Kickback:
            case PlayerCardData.DiscardAbility.Fireball:
                return GhostBulletType.Scatter;
            default: return GhostBulletType.SingleShot;
        }
    }

    /// <summary>
    /// Overload for kinds that travel to a hit point; it forwards the target position and the
    /// duration of the flight.
    /// </summary>
    public void InitBullet(Vector3 shootPos, Quaternion shootRot, GhostBulletType ghostBulletType, Vector3 collidePosition, float travelTime)
    {
        InitBullet(shootPos, shootRot, ghostBulletType, true, collidePosition, travelTime);
    }


    /// <summary>
    /// Overload for kinds that need no target: the hit position is zero and the travel time is 0.
    /// </summary>
    public void InitBullet(Vector3 shootPos, Quaternion shootRot, GhostBulletType ghostBulletType)
    {
        InitBullet(shootPos, shootRot, ghostBulletType, false, Vector3.zero, 0);
    }

    private void InitBullet(Vector3 shootPos, Quaternion shootRot, GhostBulletType ghostBulletType, bool useCollision, Vector3 collidePosition, float travelTime)
    {
        m_bulletType = ghostBulletType;

        switch (m_bulletType)
        {
            case GhostBulletType.Rocket:
            case GhostBulletType.Mine:
                rocket.SetActive(true);

                // For moving kinds the travel time is both the lerp duration and the lifetime, so
                // the bullet expires on the frame it reaches collidePosition, and the explosion
                // starts there.
                m_hitPosition = collidePosition;
                m_travelLength = travelTime;

                transform.position = shootPos;
                transform.rotation = shootRot;

                m_lifeTime = travelTime;
                break;

            case GhostBulletType.Scatter:
                scatterShot.SetActive(true);

                transform.position = shootPos;
                transform.rotation = shootRot;

                // Kinds that don't move only show their effect for 0.3 s.
                m_lifeTime = .3f;
                break;
            case GhostBulletType.Swipe:
                swipe.SetActive(true);
                transform.position = shootPos;
                transform.rotation = shootRot;

                m_lifeTime = .3f;
                break;
            default:
                singleShot.SetActive(true);
                transform.position = shootPos;
                transform.rotation = shootRot;

                m_lifeTime = .3f;
                break;
        }

        // Captured after positioning so that Update's lerp starts from shootPos.
        m_startPosition = transform.position;
    }

    public void Update()
    {
        if (m_bulletType == GhostBulletType.Rocket || m_bulletType == GhostBulletType.Mine)
        {
            // Progress is elapsed time over duration, clamped to 0..1; with a travelTime of 0.5,
            // the bullet is halfway after 0.25 s and stays at the hit point once the ratio passes
            // 1.
            m_travelTime += Time.deltaTime;
            transform.position = Vector3.Lerp(m_startPosition, m_hitPosition, Mathf.Clamp01(m_travelTime / m_travelLength));
        }

        m_lifeTime -= Time.deltaTime;

        if (m_lifeTime <= 0.0f)
        {
            // Explode detaches the explosion child and activates it, so it outlives this object's
            // Destroy on the next line.
            if (m_bulletType == GhostBulletType.Rocket || m_bulletType == GhostBulletType.Mine)
                explosion.GetComponent<GhostExplosion>().Explode(m_bulletType == GhostBulletType.Mine ? 0.01f : 0.01f);

            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Linear remap from [from1,to1] to [from2,to2] with no clamping; for example, 100 in 0..200
    /// mapped to 1..3 gives 2.
    /// </summary>
    public float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
