/*
 * Guardian enemy that replaces startup and the idle, alerted, stunned, attacking and reloading
 * hooks with empty bodies, so the base Enemy logic for them never runs.
 */
using UnityEngine;

public class EnemyGuardian : Enemy
{
    public override void EnemyStart()
    {
        // Don't Start Standard Behavior
    }

    public override void OnSetIdle()
    {
    }

    public override void OnSetAlerted()
    {

    }

    public override void OnSetStunned()
    {

    }

    public override void OnSetAttacking()
    {

    }

    public override void OnSetReloading()
    {

    }
}
