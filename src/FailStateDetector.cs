/*
 * Watches a set of conditions and, once all of them have held continuously for long enough, raises
 * a UI alert one time. While the conditions are not met, Update polls CheckConditions every
 * CHECK_INTERVAL seconds. Once a poll passes, it checks every frame and adds up the time. If any
 * condition fails during that phase, the timer and flag reset and polling resumes. After
 * CHECK_MIN_DURATION of continuous success, OnPlayerEnterFailState sets a latch, and Update does
 * no further work. Each FailStateCondition reads shared state through RM, LevelGate.Instance, or
 * the spawner and damageable references assigned to it.
 */
using UnityEngine;

public class FailStateDetector : MonoBehaviour
{
    /// <summary>
    /// Seconds the combined conditions must keep holding, checked every frame, before the fail
    /// state is entered; the comparison is strict, so exactly 2.0 is not enough.
    /// </summary>
    public const float CHECK_MIN_DURATION = 2.0f;
    /// <summary>
    /// Seconds between polls while the conditions have not yet been met.
    /// </summary>
    public const float CHECK_INTERVAL = 0.5f;
    /// <summary>
    /// Alert passed to the alert manager when the fail state is entered.
    /// </summary>
    public PlayerUIAlertManager.AlertType alertType = PlayerUIAlertManager.AlertType.Restart;

    /// <summary>
    /// One inspector-configured test. CheckCondition reads only the reference that matches
    /// conditionType; the other fields are ignored for that entry.
    /// </summary>
    [System.Serializable]
    public class FailStateCondition
    {
        public enum ConditionType
        {
            PlayerBelowHeight,
            PlayerHasNoCards,
            EnemyIsDead,
            ObjectIsDead,
            DamageableIsDead,
            CardCollected,
            LevelGateNotUnlocked,
        }

        public ConditionType conditionType;

        /// <summary>
        /// World-space Y threshold, used by the PlayerBelowHeight test and by its gizmo plane.
        /// </summary>
        public float belowHeightCheckY;
        public EnemySpawner enemySpawner;
        public ObjectSpawner objectSpawner;
        public BaseDamageable damageable;
        public CardPickupSpawner cardPickup;

        public bool TypeIsPlayerBelowHeight()
        {
            return conditionType == ConditionType.PlayerBelowHeight;
        }

        public bool TypeIsPlayerHasNoCards()
        {
            return conditionType == ConditionType.PlayerHasNoCards;
        }

        public bool TypeIsEnemyIsDead()
        {
            return conditionType == ConditionType.EnemyIsDead;
        }

        public bool TypeIsObjectIsDead()
        {
            return conditionType == ConditionType.ObjectIsDead;
        }

        public bool TypeIsDamageableIsDead()
        {
            return conditionType == ConditionType.DamageableIsDead;
        }

        public bool TypeIsCardCollected()
        {
            return conditionType == ConditionType.CardCollected;
        }

        /// <summary>
        /// Returns whether this condition holds right now. For spawner-based types, a missing
        /// spawner or one that has not spawned yet gives false. DamageableIsDead is the exception:
        /// a null or destroyed damageable counts as dead.
        /// </summary>
        public bool CheckCondition()
        {
            bool passed = false;
            switch (conditionType)
            {
                case ConditionType.PlayerBelowHeight:
                    // The drifter must exist, so a missing player is never treated as being below
                    // the height.
                    if (RM.drifter != null && RM.playerPosition.y < belowHeightCheckY)
                    {
                        passed = true;
                    }
                    break;

                case ConditionType.PlayerHasNoCards:
                    if (RM.mechController != null && !RM.mechController.PlayerHasAbilityCard())
                    {
                        passed = true;
                    }
                    break;

                case ConditionType.EnemyIsDead:
                    // The HasSpawnedEnemy gate stops an enemy that was never spawned from counting
                    // as dead. After spawning, either a destroyed reference or a non-alive enemy
                    // passes.
                    if (enemySpawner != null && enemySpawner.HasSpawnedEnemy)
                    {
                        if (enemySpawner.GetSpawnedEnemy() == null || !enemySpawner.GetSpawnedEnemy().GetIsAlive())
                        {
                            passed = true;
                        }
                    }
                    break;

                case ConditionType.ObjectIsDead:
                    if (objectSpawner != null && objectSpawner.HasSpawnedObject)
                    {
                        if (objectSpawner.GetSpawnedDamageable() == null || !objectSpawner.GetSpawnedDamageable().GetIsAlive())
                        {
                            passed = true;
                        }
                    }
                    break;

                case ConditionType.DamageableIsDead:
                    // Unlike the spawner cases, a null reference here counts as passed.
                    if (damageable == null || !damageable.GetIsAlive())
                    {
                        passed = true;
                    }
                    break;

                case ConditionType.CardCollected:
                    // All three must hold: no spawner, no spawned card, or an uncollected card
                    // each gives false.
                    if (cardPickup != null && cardPickup.HasSpawnedCard && cardPickup.CardHasBeenCollected)
                    {
                        passed = true;
                    }
                    break;

                case ConditionType.LevelGateNotUnlocked:
                    // With no gate registered, this condition is false.
                    LevelGate levelGate = LevelGate.Instance;
                    if (levelGate != null && !levelGate.Unlocked)
                    {
                        passed = true;
                    }
                    break;

                default:
                    break;
            }
            return passed;
        }
    }

    /// <summary>
    /// Conditions are combined with AND. An empty array counts as met, so the alert would fire
    /// after about 0.5 s of polling plus 2 s of confirmation.
    /// </summary>
    public FailStateCondition[] conditions;
    /// <summary>
    /// Latch set once the alert has fired; after that, Update skips all checks.
    /// </summary>
    private bool _playerHasEnteredFailState;
    /// <summary>
    /// Phase flag: false means slow polling, true means confirming every frame.
    /// </summary>
    private bool _playerHasMetConditions;
    /// <summary>
    /// Shared timer. In the polling phase it counts up to CHECK_INTERVAL and resets at each poll;
    /// in the confirming phase it accumulates continuous met time.
    /// </summary>
    private float _intervalTimer;

    void Update()
    {
        if (!_playerHasEnteredFailState)
        {
            if (_playerHasMetConditions)
            {
                bool metConditions = CheckConditions();
                if (metConditions)
                {
                    _intervalTimer += Time.deltaTime;
                    // Example: the first poll passes once the timer exceeds 0.5 s and then resets
                    // to 0. At 60 fps each frame adds about 0.0167, so the alert fires on about
                    // the 121st frame of continuous success.
                    if (_intervalTimer > CHECK_MIN_DURATION)
                    {
                        OnPlayerEnterFailState();
                    }
                }
                else
                {
                    // A single failed frame drops back to polling with a zero timer, so the 2
                    // seconds must be uninterrupted.
                    _playerHasMetConditions = false;
                    _intervalTimer = 0.0f;
                }
            }
            else
            {
                _intervalTimer += Time.deltaTime;
                if (_intervalTimer > CHECK_INTERVAL)
                {
                    if (CheckConditions())
                    {
                        _playerHasMetConditions = true;
                    }
                    // Reset after every poll, whether or not it passed, so the confirming phase
                    // starts counting from zero.
                    _intervalTimer = 0.0f;
                }
            }

        }
    }

    /// <summary>
    /// Stops at the first failing condition, so later conditions are not evaluated on that call.
    /// </summary>
    bool CheckConditions()
    {
        bool passed = true;
        for (int i = 0; i < conditions.Length; ++i)
        {
            if (!conditions[i].CheckCondition())
            {
                passed = false;
                break;
            }
        }
        return passed;
    }

    void OnPlayerEnterFailState()
    {
        Debug.Log("Player has entered fail state!");
        _playerHasEnteredFailState = true;
        RM.alertManager.SetAlert(alertType, true);
    }

    void OnValidate()
    {
        // Renames the GameObject whenever its inspector values change in the editor.
        name = "FailState Detector";
    }

    void OnDrawGizmosSelected()
    {
        if (conditions == null)
        {
            return;
        }

        for (int i = 0; i < conditions.Length; ++i)
        {
            switch (conditions[i].conditionType)
            {
                case FailStateCondition.ConditionType.PlayerBelowHeight:
                    Vector3 pos = transform.position;
                    pos.y = conditions[i].belowHeightCheckY;
                    // Draws a flat 10 by 10 wire square at the threshold height, centred on the
                    // detector's X and Z.
                    Gizmos.DrawWireCube(pos, new Vector3(10.0f, 0.05f, 10.0f));
                    break;

                case FailStateCondition.ConditionType.EnemyIsDead:
                    // Draws a line from the detector to each assigned spawner or damageable, so
                    // the links can be seen in the scene view.
                    if (conditions[i].enemySpawner != null)
                    {
                        Gizmos.DrawLine(transform.position, conditions[i].enemySpawner.transform.position);
                    }
                    break;

                case FailStateCondition.ConditionType.ObjectIsDead:
                    if (conditions[i].objectSpawner != null)
                    {
                        Gizmos.DrawLine(transform.position, conditions[i].objectSpawner.transform.position);
                    }
                    break;

                case FailStateCondition.ConditionType.DamageableIsDead:
                    if (conditions[i].damageable != null)
                    {
                        Gizmos.DrawLine(transform.position, conditions[i].damageable.transform.position);
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
