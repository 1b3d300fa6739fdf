/*
 * Drives an EnemyChaser through each ChasePath in list order. For each leg it starts a run, yields
 * while the chaser is Running, then while it is Waiting, and calls Die on the player if it ended
 * in OutranPlayer. After the last path, the chaser takes int.MaxValue damage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BezierSolution;

public class ChaseController : MonoBehaviour
{
    public EnemyChaser chaser;
    public List<ChasePath> chasePaths;

    public bool debugDontRunChase;

    Coroutine _chaseRoutine;
    public void DoChaseRoutine()
    {
        if (debugDontRunChase)
        {
            // Debug path: skips the chase and hits the chaser straight away.
            chaser.OnHit(Vector3.down, int.MaxValue);
            return;
        }

        // Stops any running chase so that only one coroutine drives the chaser.
        if (_chaseRoutine != null)
        {
            StopCoroutine(_chaseRoutine);
        }

        _chaseRoutine = StartCoroutine(ChaseRoutine());
    }

    IEnumerator ChaseRoutine()
    {
        for(int i =0; i < chasePaths.Count; i++)
        {
            Debug.Log("Starting run");
            chaser.Run(chasePaths[i]);
            while (chaser.GetCurrentChaseState() == EnemyChaser.ChaseState.Running)
            {
                yield return null;
            }
            Debug.Log("Starting Wait");
            while (chaser.GetCurrentChaseState() == EnemyChaser.ChaseState.Waiting)
                yield return null;
            if(chaser.GetCurrentChaseState() == EnemyChaser.ChaseState.OutranPlayer)
            {
                RM.mechController.Die();
            }
        }

        Debug.Log("You won the chase");
        // Damage equals the chaser's maxHealth as set in EnemyStart.
        chaser.OnHit(Vector3.down, int.MaxValue);
    }
}
