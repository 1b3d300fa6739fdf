/*
 * Multiplies the alert and lose-target distances of enemies by mult, every frame once more than 10
 * frames have passed. When spawners are assigned, only their spawned enemies are changed;
 * otherwise the scene is searched for guardian-type enemies. Base distances come from the first
 * enemy found and are reused, so with base 10 and mult 3 each frame writes 30 instead of
 * compounding to 90, and every affected enemy gets the same values.
 */
using UnityEngine;

public class IncreaseGuardianRange : MonoBehaviour
{
    public float mult = 3.0f;

    private float m_baseAlertDist = -1.0f;
    private float m_baseLoseTargetDist = -1.0f;
    int frameDelay;
    public EnemySpawner[] spawners;

    void Start()
    {
        
    }
    
    void Update()
    {
        frameDelay++;
        if (frameDelay > 10)
        {
            if (spawners != null && spawners.Length > 0)
            {
                for (int i = 0; i < spawners.Length; i++)
                {
                    if (spawners[i] != null && spawners[i].GetSpawnedEnemy() != null)
                    {
                        if (m_baseAlertDist < 0.0f)
                        {
                            m_baseAlertDist = spawners[i].GetSpawnedEnemy().alertDist;
                            m_baseLoseTargetDist = spawners[i].GetSpawnedEnemy().loseTargetDist;
                        }
                        spawners[i].GetSpawnedEnemy().alertDist = m_baseAlertDist * mult;
                        spawners[i].GetSpawnedEnemy().loseTargetDist = m_baseLoseTargetDist * mult;
                    }
                }
                // With spawners assigned, the scene-wide guardian search below is skipped.
                return;
            }

            // This scene search runs every frame once past the frame delay.
            Enemy[] enemies = FindObjectsOfType<Enemy>();
            for (int i = 0; i < enemies.Length; i++)
            {
                if (enemies[i]._enemyType == Enemy.Type.guardian)
                {
                    if (m_baseAlertDist < 0.0f)
                    {
                        m_baseAlertDist = enemies[i].alertDist;
                        m_baseLoseTargetDist = enemies[i].loseTargetDist;
                    }
                    enemies[i].alertDist = m_baseAlertDist * mult;
                    enemies[i].loseTargetDist = m_baseLoseTargetDist * mult;
                }
            }
        }
    }
}
