/*
 * When crits are enabled, raises the parent Enemy's max health by the crit buff and refills its
 * current health to match; the parent must carry an Enemy.
 */
using UnityEngine;

public class EnemyCriticalArea : MonoBehaviour
{
    private void Start()
    {
        if(GS.critsEnabled)
        {
            transform.parent.GetComponent<Enemy>().maxHealth += GS.critHealthBuff;
            transform.parent.GetComponent<Enemy>().CurrentHealth = transform.parent.GetComponent<Enemy>().maxHealth;
        }
    }
}
