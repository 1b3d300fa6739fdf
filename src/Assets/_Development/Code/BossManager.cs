/*
 * Exposes public fields for an EnemyBoss and an EnemyManager, settable in the Unity inspector.
 */
using UnityEngine;

public class BossManager : MonoBehaviour
{
    public EnemyBoss _boss;
    public EnemyManager _enemyManager;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
