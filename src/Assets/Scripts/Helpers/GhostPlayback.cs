/*
 * Plays back a recorded ghost run from a compressed save and poses a spawned ghost model along it.
 * Start picks a prefab from the ghost type and actor. LoadLevelData then fills a loading cache,
 * and OnLevelDataLoaded moves it into m_save, builds the trigger list and sets visibility through
 * Toggle. Each LateUpdate advances a playback time, evaluates the save at that time, moves the
 * ghost and fires each due trigger once. Hints clamp the time to a range, actors run a start-up
 * state machine and personal ghosts follow the level timer. Awake registers every instance with a
 * shared GhostPlaybackLord, and a static counter tracks loads in flight across all instances.
 */
using System;
using System.Collections.Generic;
using PowerTools;
using UnityEngine;

public class GhostPlayback : MonoBehaviour
{
    public ulong saveId;
    public bool FORCESHOW;
    /// <summary>
    /// x is the start time and y the end time in seconds; hints clamp to it, actors start at max(x,
    /// 0) and stop at y, and triggers earlier than x are never fired.
    /// </summary>
    public Vector2 timeRange;
    public GhostUtils.GhostType ghostType;    
    public string startBark = "";
    private bool m_offsetingPosition;
    public GhostActorTriggerType triggerType;
    /// <summary>
    /// Save time whose evaluated position anchors the crossing plane that the Time trigger type
    /// tests against in WaitingToTrigger.
    /// </summary>
    public float ghostActorTriggerTime;
    public Vector2 ghostActorTriggerBounds;
    public Transform ghostActorTriggerRegion;
    /// <summary>
    /// When set, the ghost mesh stays hidden while waiting and is shown on trigger, going straight
    /// to Playing with no turn-around check.
    /// </summary>
    public bool runningStart;
    /// <summary>
    /// When set, this ghost is hidden at Start and waits for the preceding ghost to call Appear on
    /// it.
    /// </summary>
    public GhostPlayback precedingActorPlayback;
    /// <summary>
    /// Its ghost actor gets Appear called once this ghost reaches its vanish window.
    /// </summary>
    public GhostPlayback succeedingActorPlayback;
    public GameObject enableObjectOnComplete;
    public GameObject enableObjectOnStart;
    [HideInInspector]
    public float maxLength = 1;
    /// <summary>
    /// Frame cursor passed by ref into GhostSave.Evaluate and kept between calls; it is reset to 0
    /// whenever the playback time jumps.
    /// </summary>
    int m_playbackIndex = 0;
    float m_lastplaybackTime;
    public float playbackSpeed = 1;
    public float scaleMult = 1;

    float m_playbackTime;
    GhostSave m_save;
    /// <summary>
    /// Target of the compressed load; it becomes m_save only if it arrives with frames.
    /// </summary>
    GhostSave m_save_loadingCache;
    /// <summary>
    /// Shared by all instances: raised before each load starts and lowered in OnLevelDataLoaded, so
    /// IsLoadingData is true while any load is pending.
    /// </summary>
    static int m_loadingCount = 0;
    private bool m_init = false;
    List<GhostTrigger> m_ghostTriggers;
    /// <summary>
    /// 1 or 2 for level hints; at 1 or below, LateUpdate poses the ghost but fires no triggers.
    /// </summary>
    int m_hintLevel = 0;
    bool m_firstUpdate = true;
    bool m_playbackPaused = true;
    GhostActor m_ghostActor;
    GhostBullet m_cloneBullet;
    GameObject m_ghostObject;
    /// <summary>
    /// Built in ProcessTriggers and used by the Time trigger type.
    /// </summary>
    Plane m_actorTriggerPlane;
    /// <summary>
    /// Built in Start from ghostActorTriggerRegion and used by the Region trigger type.
    /// </summary>
    OBB m_actorTriggerRegion;
    public Actor actor;
    public bool DEBUG;
    bool m_insightLevelTwo = false;
    Vector3 editPos;
    Quaternion editRot;
    GhostActorState m_ghostActorState = GhostActorState.WaitingToTrigger;

    GhostHintOriginVFX m_ghostHintOriginVFX;
    /// <summary>
    /// Set by Trigger and read as the trigger result by the Event trigger type.
    /// </summary>
    bool m_forceTrigger;
   /// <summary>
   /// Bakes this object's position into the frame data: every frame position is shifted, and so is
   /// bulletHitPos on frames with event 2000 or more. The transform is then zeroed so the offset is
   /// not applied twice, and the frames are written back as a compressed file named after the save
   /// id. Requires m_save to be loaded.
   /// </summary>
   public void Edit()
    {
        for (int i = 0; i < m_save.frames.Length; i++)
        {
            m_save.frames[i].pos += transform.position;
            if (m_save.frames[i].triggerEvent >= 2000)
            {
                m_save.frames[i].bulletHitPos += transform.position;
            }
        }
        transform.position = Vector3.zero;
        string path = "";
        GhostUtils.GetPath(ghostType, ref path);
        path += System.IO.Path.DirectorySeparatorChar + m_save.saveId.ToString() + ".phant";
        GhostRecorder.SaveCompressed(m_save.frames, m_save.frames.Length, path, m_save.saveId, false);
    }

    /// <summary>
    /// Editor entry point: the save must hold at least one frame, since maxLength reads the last
    /// frame, and ProcessTriggers is then run on it.
    /// </summary>
    public void EDITOR_SetData(GhostSave ghostSave)
    {
        m_save = ghostSave;
        if (m_save != null && m_save.frames != null)
        {
            maxLength = ghostSave.frames[ghostSave.frames.Length - 1].time;

            ProcessTriggers();
        }
    }

    public float GetPlaybackTime()
    {
        return m_playbackTime;
    }

    public GhostSave GetSave()
    {
        return m_save;
    }

    /// <summary>
    /// True while any instance's load has not yet reached its callback.
    /// </summary>
    public static bool IsLoadingData
    {
        get
        {
            return m_loadingCount > 0;
        }
    }

    public GhostActor GetGhostActor()
    {
        return m_ghostActor;
    }


    /// <summary>
    /// Creates the shared lord lazily and moves it into this object's scene, then registers this
    /// playback in its list.
    /// </summary>
    public void Awake()
    {
        if (GhostPlaybackLord.i == null)
        {
            GameObject newObj = new GameObject();
            newObj.name = "GhostLord";
            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(newObj, gameObject.scene);
            GhostPlaybackLord.i = newObj.AddComponent<GhostPlaybackLord>();
        }


        GhostPlaybackLord.i.ghostPlaybacks.Add(this);
    }


    // Use this for initialization
    void Start()
    {
        // No main menu or a dialogue playing: disable without loading anything.
        if (MainMenu.Instance() == null || MainMenu.Instance().GetIsPlayingDialogue())
        {
            gameObject.SetActive(false);
            return;
        }
        LevelStats stats = Singleton<Game>.Instance.GetGameData().GetLevelStats(Singleton<Game>.Instance.GetCurrentLevel().levelID);


        // FORCESHOW skips the rule that hides actor ghosts during a level rush or once any insight
        // level is reached.
        if (!FORCESHOW)
        {
            if (ghostType == GhostUtils.GhostType.Actor)
            {
                if (LevelRush.IsLevelRush())
                {
                    gameObject.SetActive(false);
                    return;
                }

                if (stats.GetInsightLevel() > 0)
                {
                    gameObject.SetActive(false);
                    return;
                }


            }
        }

        string resourceStr = "";

        // The prefab name comes from the actor; White has no entry here, so it leaves the name
        // empty.
        if (ghostType == GhostUtils.GhostType.Actor)
        {
            if (actor == Actor.Red)
            {
                resourceStr = "Actor_Red";
            }
            if (actor == Actor.Yellow)
            {
                resourceStr = "Actor_Yellow";
            }
            if (actor == Actor.Violet)
            {
                resourceStr = "Actor_Violet";
            }
            if (actor == Actor.Green)
            {
                resourceStr = "Actor_Green";
            }
            if (actor == Actor.Mikey)
            {
                resourceStr = "Actor_Mikey";
            }
        }
        else if (ghostType == GhostUtils.GhostType.LevelHint)
        {
            if (stats.GetInsightLevel() >= 3)
            {
                resourceStr = "LevelTwoLevelHintGhost";
                m_hintLevel = 2;
            }
            else if (stats.GetInsightLevel() >= 2)
            {
                resourceStr = "LevelOneLevelHintGhost";
                m_hintLevel = 1;
            }
            resourceStr = "LevelOneLevelHintGhost";
            m_hintLevel = 1;
        }
        else if (ghostType == GhostUtils.GhostType.PersonalGhost)
        {
            resourceStr = "PlayerGhost";
        }


        // The prefab starts inactive and is scaled by scaleMult; LateUpdate or OnLevelDataLoaded
        // activates it once data is in.
        m_ghostObject = Instantiate(Resources.Load(resourceStr)) as GameObject;
        m_ghostObject.SetActive(false);
        m_ghostObject.transform.localScale *= scaleMult;
        m_ghostActor = m_ghostObject.GetComponent<GhostActor>();

        if (runningStart)
        {
            m_ghostActor.meshRenderer.enabled = false;
        }



        if (ghostActorTriggerRegion != null)
        {
            // The region transform's localScale is taken as the full box size, so it is halved to
            // give the half extents.
            m_actorTriggerRegion = new OBB(ghostActorTriggerRegion.position, ghostActorTriggerRegion.rotation, ghostActorTriggerRegion.localScale * 0.5f);
        }

        // A chained ghost stays hidden until its predecessor vanishes and calls Appear.
        if (precedingActorPlayback != null)
        {
            m_ghostActor.Hide();
        }

        if (ghostType == GhostUtils.GhostType.LevelHint)
        {
            if (stats.GetInsightLevel() >= 3 && GameDataManager.saveData._seeHints)
            {
                gameObject.SetActive(true);
            }
        }

        // Inactive template bullet, cloned for each shot trigger in LateUpdate.
        m_cloneBullet = (Instantiate(Resources.Load("GhostBullet")) as GameObject).GetComponent<GhostBullet>();
        m_cloneBullet.gameObject.SetActive(false);

        // Asynchronous; OnLevelDataLoaded finishes the setup.
        LoadLevelData(OnLevelDataLoaded);

    }

    void OnLevelDataLoaded()
    {
        // If the cache has no frames, m_save stays null and LateUpdate returns early every frame.
        if (m_save_loadingCache != null && m_save_loadingCache.frames != null)
        {
            m_save = m_save_loadingCache;
        }

        m_save_loadingCache = null;

        // m_init is set before the triggers are built; the counter is lowered here to balance the
        // increment in LoadLevelData.
        m_init = true;
        m_loadingCount--;

        ProcessTriggers();
        m_ghostActor.SetGhostPlayback(this);

        if (ghostType == GhostUtils.GhostType.LevelHint)
        {
            m_ghostHintOriginVFX = (Instantiate(Resources.Load("LevelHintGhostOrigin")) as GameObject).GetComponent<GhostHintOriginVFX>();
            m_ghostHintOriginVFX.ghostplayBack = this;
            {
                int dummyIndex = 0;
                if (m_save?.frames != null)
                {
                    // The origin effect sits at the ghost's position at the start of the time
                    // range.
                    m_ghostHintOriginVFX.transform.position = m_save.Evaluate(timeRange.x, ref dummyIndex).GetPosition();
                }
            }
        }

        if (ghostType == GhostUtils.GhostType.Actor)
        {
            // Parks the actor ghost on its start frame before the first LateUpdate.
            m_playbackTime = Mathf.Max(timeRange.x, 0);
            GhostFrame fr = m_save?.Evaluate(m_playbackTime, ref m_playbackIndex);
            m_ghostObject.SetActive(true);
            if (fr != null)
            {
                m_ghostObject.transform.position = fr.GetPosition();
            }

        }

        // Toggle makes the final visibility decision now that data is loaded.
        Toggle();
    }


    /// <summary>
    /// Shows or hides this object and its origin effect from the settings, rush state and insight
    /// level. A hint needs hints on, no rush and insight 3 or more. A personal ghost passes the
    /// first check if ghosts are on with insight 2 or more, or in a rush, but the rush check then
    /// hides it unless FORCESHOW is set. An actor needs FORCESHOW or zero insight.
    /// </summary>
    public void Toggle()
    {
        LevelStats stats = Singleton<Game>.Instance.GetGameData().GetLevelStats(Singleton<Game>.Instance.GetCurrentLevel().levelID);

        if (ghostType == GhostUtils.GhostType.LevelHint)
        {
            if ((!GameDataManager.saveData._seeHints || LevelRush.IsLevelRush() || stats.GetInsightLevel() < 3))
            {

                gameObject.SetActive(false);
                if (m_ghostHintOriginVFX != null)
                {
                    m_ghostHintOriginVFX.gameObject.SetActive(false);
                }
                return;
            }
        }
        else if (ghostType == GhostUtils.GhostType.PersonalGhost)
        {
            if ((!GameDataManager.saveData._seeGhosts || stats.GetInsightLevel() < 2) && !LevelRush.IsLevelRush())
            {
                gameObject.SetActive(false);
                if (m_ghostHintOriginVFX != null)
                {
                    m_ghostHintOriginVFX.gameObject.SetActive(false);
                }
                return;
            }
        }


        if (LevelRush.IsLevelRush() && !FORCESHOW)
        {
            gameObject.SetActive(false);
            if (m_ghostHintOriginVFX != null)
            {
                m_ghostHintOriginVFX.gameObject.SetActive(false);
            }
            return;
        }

        if (ghostType == GhostUtils.GhostType.Actor && !FORCESHOW)
        {
            if (LevelRush.IsLevelRush() || stats.GetInsightLevel() > 0)
            {
                gameObject.SetActive(false);
                if (m_ghostHintOriginVFX != null)
                {
                    m_ghostHintOriginVFX.gameObject.SetActive(false);
                }
                return;
            }
        }



        gameObject.SetActive(true);
        if (m_ghostHintOriginVFX != null)
        {
            m_ghostHintOriginVFX.gameObject.SetActive(true);
        }

    }


    /// <summary>
    /// Moves the actor out of its start-up animation into Playing; input is not read.
    /// </summary>
    public void EndTurn(int input)
    {
        m_ghostActorState = GhostActorState.Playing;
    }

    /// <summary>
    /// Arms the Event trigger type; the flag is checked on the next WaitingToTrigger update.
    /// </summary>
    public void Trigger()
    {
        m_forceTrigger = true;
    }

    /// <summary>
    /// Rewinds to the start of the range and re-arms every trigger so they fire again;
    /// ProcessTriggers must have built the list.
    /// </summary>
    public void ResetTimer()
    {
        m_playbackTime = timeRange.x;
        m_playbackIndex = 0;
        for (int i = 0; i < m_ghostTriggers.Count; i++)
        {
            m_ghostTriggers[i].fired = false;
        }
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Nothing runs until the load callback has set m_init.
        if (!m_init)
        {
            return;
        }

        if (m_save == null)
        {
            return;
        }

        // While the level timer is negative, actor ghosts turn to face the player and then fall
        // through to the state machine; every other type does nothing.
        if (Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds() < 0)
        {
            if (ghostType == GhostUtils.GhostType.Actor && RM.drifter != null)
            {
                Vector3 lookPos = RM.playerPosition - m_ghostObject.transform.position;
                lookPos.y = 0;
                m_ghostObject.transform.rotation = Quaternion.LookRotation(lookPos);
                m_ghostActor.LookAt_IMMEDIATE(RM.mechController.playerCamera.transform.position);
            }
            else
            {
                return;
            }
        }

        m_firstUpdate = false;

        if (ghostType == GhostUtils.GhostType.LevelHint)
        {
            // Hints advance by unscaled deltaTime and hold on the frame at timeRange.y once they
            // reach it.
            m_playbackTime = Mathf.Clamp(m_playbackTime + Time.deltaTime, timeRange.x, timeRange.y);
        }
        else if (ghostType == GhostUtils.GhostType.Actor)
        {
            switch (m_ghostActorState)
            {
            // Waiting: holds on the start frame, faces the player on the horizontal plane and
            // tests the configured trigger each frame.
            case GhostActorState.WaitingToTrigger:
                if (runningStart)
                {
                    m_ghostActor.meshRenderer.enabled = false;
                }

                m_playbackTime =  Mathf.Max(timeRange.x, 0);
                GhostFrame frame = m_save.Evaluate(m_playbackTime, ref m_playbackIndex);
                m_ghostObject.SetActive(true);
                m_ghostObject.transform.position = frame.GetPosition();
                    

                {
                    Vector3 lookPos = RM.playerPosition - frame.GetPosition();
                    lookPos.y = 0;

                    m_ghostObject.transform.rotation = Quaternion.LookRotation(lookPos);
                }

                m_ghostActor.LookAt_IMMEDIATE(RM.mechController.playerCamera.transform.position);

                bool trigger = false;
                Vector3 playerPos = RM.playerPosition;
                if (triggerType == GhostActorTriggerType.Time)
                {
                    // The plane normal follows the recorded path direction at
                    // ghostActorTriggerTime, so this fires once the player is past that point in
                    // the ghost's direction of travel.
                    if (m_actorTriggerPlane.GetSide(playerPos))
                    {
                        trigger = true;
                    }
                }
                else if (triggerType == GhostActorTriggerType.Event)
                {
                    trigger = m_forceTrigger;
                }
                else
                {
                    if (OBB.Contains(playerPos, m_actorTriggerRegion))
                    {
                        trigger = true;
                    }
                }
                
                if (trigger)
                {

                    if (!string.IsNullOrEmpty(startBark))
                    {
                        AudioController.Play(startBark);

                    }

                    if (enableObjectOnStart != null)
                    {
                        enableObjectOnStart.SetActive(true);
                    }

                    if (runningStart)
                    {
                        m_ghostActor.meshRenderer.enabled = true;
                        m_ghostActorState = GhostActorState.Playing;
                    }
                    else
                    {
                        m_playbackTime = Mathf.Max(timeRange.x, 0);
                        int dummyIndex = 0;
                        // Samples one second ahead to check whether the ghost already faces its
                        // direction of travel; under 90 degrees, or for Green, it starts running
                        // at once, otherwise it plays the turn-around.
                        GhostFrame nextFrame = m_save.Evaluate(m_playbackTime + 1, ref dummyIndex);

                        if (actor == Actor.Green || Vector3.Angle(m_ghostActor.transform.forward, (nextFrame.pos - m_ghostActor.transform.position).normalized) < 90)
                        {
                            if (actor == Actor.Mikey)
                            {
                                (m_ghostActor as Mikey_GhostActor).SkipTurnAround();
                            }
                            m_ghostActorState = GhostActorState.Playing;
                        }
                        else
                        {
                            m_ghostActorState = GhostActorState.PlayingStartUpAnimation;
                            m_ghostActor.TurnAround();
                        }
                    }

                }
                // Returns so no frame is applied and no trigger fires while waiting.
                return;
            // Holds the start frame while forcing the run animation; the state only changes when
            // EndTurn is called.
            case GhostActorState.PlayingStartUpAnimation:
                m_playbackTime = Mathf.Max(timeRange.x, 0);
                GhostFrame frame2 = m_save.Evaluate(m_playbackTime, ref m_playbackIndex);
                m_ghostActor.SetFrame(frame2);
                m_ghostActor.ForceRun();
                return;
            case GhostActorState.Playing:
                {
                    // For example, playbackSpeed 1.5 and a deltaTime of 0.02 advance the time by
                    // 0.03 s, capped at timeRange.y.
                    m_playbackTime += Time.deltaTime * playbackSpeed;
                    m_playbackTime = Mathf.Min(m_playbackTime, timeRange.y);

                    // Once the remaining time is no more than the vanish length, this block runs
                    // on every later frame, not just once.
                    if (m_playbackTime >= timeRange.y - m_ghostActor.GetVanishLength())
                    {
                        if (enableObjectOnComplete != null)
                        {
                            enableObjectOnComplete.SetActive(true);
                        }
                        m_ghostActor.Vanish();

                        if (succeedingActorPlayback != null)
                        {
                            succeedingActorPlayback.m_ghostActor.Appear();
                        }
                    }
                }
                break;
            default:
                break;

            }



        }


        GhostFrame frame_AFTER;
        if (ghostType != GhostUtils.GhostType.LevelHint && ghostType != GhostUtils.GhostType.Actor)
        {
            // Personal ghosts follow the level timer, converted from microseconds, so they stay in
            // step with the player's run; past the save's total time the animator is paused.
            m_playbackTime = Utils.ConvertMicrosecondsToSeconds_Float(Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds());
            if (m_playbackTime >= m_save.totalTime)
            {
                m_ghostActor.PauseAnimator();
            }

        }

        // Reached by hints, personal ghosts and Playing actors; it applies the evaluated frame
        // each update.
        frame_AFTER = m_save.Evaluate(m_playbackTime, ref m_playbackIndex);
        m_ghostObject.SetActive(true);
        m_ghostObject.transform.position = frame_AFTER.GetPosition();
        // Green's yaw is not taken from the frame; its facing is driven by the look-ahead frame
        // below.
        if (actor != Actor.Green)
        {
            m_ghostObject.transform.rotation = Quaternion.Euler(0, frame_AFTER.angle, 0);
        }

        m_ghostActor.SetFrame(frame_AFTER);

        if (actor == Actor.Mikey)
        {
            int localIndex = m_playbackIndex;
            // Looks 0.5 s ahead in playback time, scaled by speed, using a copy of the cursor so
            // the main index is not moved.
            GhostFrame lookAheadFrame = m_save.Evaluate(m_playbackTime + .5f * playbackSpeed, ref localIndex);
            var mikey = (m_ghostActor as Mikey_GhostActor);
            mikey.SetLookAheadFrame(lookAheadFrame);
        }
        else if (actor == Actor.Green)
        {
            int localIndex = m_playbackIndex;
            GhostFrame lookAheadFrame = m_save.Evaluate(m_playbackTime + .5f * playbackSpeed, ref localIndex);

            var green = (m_ghostActor as Green_GhostActor);
            green.SetLookAheadFrame(lookAheadFrame);

            Vector3 lookPos = green.head.position;



            m_ghostActor.LookAt_IMMEDIATE(RM.mechController.playerCamera.transform.position);
            Debug.DrawLine(frame_AFTER.GetPosition() + Vector3.up * scaleMult, (lookAheadFrame.pos - frame_AFTER.GetPosition()).normalized * 4 + lookPos, Color.red);
        }

        m_lastplaybackTime = m_playbackTime;

        // Level-one hints show movement only, with no shots, cards, jumps or landings.
        if (ghostType == GhostUtils.GhostType.LevelHint && m_hintLevel <= 1)
        {
            return;
        }

        for (int i = 0; i < m_ghostTriggers.Count; i++)
        {
            // Each trigger fires once when the playback time reaches it. Because the test is "at
            // or before now", a trigger skipped by a large time step still fires on the next
            // update.
            if (m_ghostTriggers[i].time <= m_playbackTime && !m_ghostTriggers[i].fired && m_ghostTriggers[i].time >= timeRange.x)
            {
                m_ghostTriggers[i].fired = true;
                GhostFrame triggerFrame = m_ghostTriggers[i].frame;

                if (ghostType == GhostUtils.GhostType.LevelHint && m_hintLevel >= 2)
                {
                    // Events 10–999 are shots: the bullet type is the event minus 10, spawned 1.3
                    // units ahead of the shoulder along the recorded yaw and pitch.
                    if (m_ghostTriggers[i].type >= 10 && m_ghostTriggers[i].type < 1000)
                    {
                        Quaternion lookRot = Quaternion.Euler(triggerFrame.cameraPitch, triggerFrame.angle, 0);
                        Vector3 startPos = (m_ghostActor.shoulderTransform.position) + lookRot * Vector3.forward * 1.3f; 
                        GhostBullet newBullet = (Instantiate(m_cloneBullet.gameObject)).GetComponent<GhostBullet>();
                        newBullet.gameObject.SetActive(true);
                        newBullet.InitBullet(startPos, lookRot, (GhostBullet.GhostBulletType)(triggerFrame.triggerEvent - 10), m_ghostTriggers[i].bulletHitPos, m_ghostTriggers[i].bulletTravelLength);
                        if (m_ghostTriggers[i].frame.playShotAnimation)
                        {
                            m_ghostActor.Shoot(triggerFrame.angle, triggerFrame.cameraPitch, triggerFrame.GetPosition());
                        }
                    }
                    else if (m_ghostTriggers[i].type >= 1000 && m_ghostTriggers[i].type < 2000)
                    {
                        // Events 1000–1999 are cards: the first card whose discard ability equals
                        // the event minus 1000 is used.
                        PlayerCardData cardData = null;
                        var cards = Singleton<Game>.Instance.GetGameData().cards;
                        for (int j = 0; j < cards.Count; j++)
                        {
                            if ((int)cards[j].discardAbility == triggerFrame.triggerEvent - 1000)
                            {
                                cardData = cards[j];
                                break;
                            }
                        }

                        var cardObj = Utils.CreateObjectFromResources("GhostCard", "CardPickup_" + cardData.cardName, null);
                        Quaternion lookRot = Quaternion.Euler(triggerFrame.cameraPitch, triggerFrame.angle, 0);
                        // The card is placed 2 units up and 1 unit to the right of the recorded
                        // view, then turned toward the player's head.
                        cardObj.transform.position = triggerFrame.GetPosition() + Vector3.up * 2 + lookRot * Vector3.right;
                        cardObj.transform.LookAt(RM.drifter.headBob.transform.position);
                        cardObj.GetComponent<GhostCard>().InitCard(cardData);
                    }
                }

                if (m_ghostTriggers[i].type == 1)
                {
                    m_ghostActor.Jump();
                }
                else if (m_ghostTriggers[i].type == 2)//Takeoff
                {
                    // Airtime minus 0.25 s, floored at 0; a fall is played only above 0.5 s. For
                    // example, landing in 1.0 s gives Fall(0.75), while landing in 0.6 s gives
                    // 0.35 and no fall.
                    float fallTime = Mathf.Max(0, m_save.SecondsTillLanded(m_playbackIndex) - .25f);

                    if (fallTime >  .5f)
                    {
                        m_ghostActor.Fall(fallTime);
                    }
                }
                else if (m_ghostTriggers[i].type == 3)
                {
                    m_ghostActor.Land();
                }

            }
        }

    }

    /// <summary>
    /// The index is reset because the new time may be earlier than the cursor; the last time is set
    /// one deltaTime back.
    /// </summary>
    public void SetPlayBackTime(float newTime)
    {
        m_playbackTime = newTime;
        m_lastplaybackTime = newTime - Time.deltaTime;
        m_playbackIndex = 0;
    }

    /// <summary>
    /// Rebuilds the trigger list from scratch. Explicit frame events become triggers directly, and
    /// grounded-to-airborne or airborne-to-grounded changes become takeoff (2) or landing (3)
    /// triggers. The list is then sorted, and takeoffs near jumps are pruned. It also builds the
    /// actor trigger plane.
    /// </summary>
    public void ProcessTriggers()
    {
        if (m_save == null || m_save.frames == null)
        {
            return;
        }

        m_ghostTriggers = new List<GhostTrigger>();
        for (int i = 0; i < m_save.frames.Length; i++)
        {
            // Each frame stores its own position in the array.
            m_save.frames[i].index = i;
            // Event 2000 frames are not triggers; they only supply hit data to earlier shots with
            // the same bulletId.
            if (m_save.frames[i].triggerEvent > 0 && m_save.frames[i].triggerEvent != 2000)
            {
                GhostTrigger trigger = new GhostTrigger();
                trigger.frame = m_save.frames[i];
                trigger.type = m_save.frames[i].triggerEvent;
                trigger.fired = false;
                trigger.time = m_save.frames[i].time;

                // Recorded landings fire 0.4 s early and jumps 0.1 s early relative to their frame
                // time.
                if (trigger.type == 3)
                {
                    trigger.time -= 0.4f;
                }

                if (trigger.type == 1)
                {
                    trigger.time -= 0.1f;
                }

                if (trigger.type >= 10 && trigger.type < 1000)
                {
                    // The travel length is the time to the first later frame with the same
                    // bulletId. For example, a shot at 2.0 s with a hit frame at 2.25 s gives
                    // 0.25; a null hit position gives zero and length 1.
                    for (int j = i + 1; j < m_save.frames.Length; j++)
                    {
                        if (m_save.frames[j].bulletId == m_save.frames[i].bulletId)
                        {
                            if (m_save.frames[j].bulletHitPos == null)
                            {
                                trigger.bulletHitPos = Vector3.zero;
                                trigger.bulletTravelLength = 1;
                                break;
                            }
                            trigger.bulletHitPos = (Vector3)m_save.frames[j].bulletHitPos;
                            trigger.bulletTravelLength = m_save.frames[j].time - m_save.frames[i].time;
                            break;
                        }
                    }
                }

                m_ghostTriggers.Add(trigger);

            }
            else //Determine landing and takeoffs
            {
                // The first and last frames are skipped because both neighbours are read.
                if (i > 0 && i < m_save.frames.Length - 1)
                {
                    float shortestTime = 0.5f;

                    // Takeoff: grounded now and airborne next. It is kept only if the air time
                    // exceeds 0.5 s and no jump trigger lies in the 0.5 s before it. For example,
                    // a frame at 5.0 s with a jump trigger at 4.8 s differs by -0.2, so it is
                    // skipped. With no later grounded frame, nextLandTime stays 0 and nothing is
                    // added.
                    if (m_save.frames[i].grounded && !m_save.frames[i + 1].grounded)
                    {
                        float nextLandTime = 0;
                        for (int j = i + 1; j < m_save.frames.Length; j++)
                        {
                            if (m_save.frames[j].grounded)
                            {
                                nextLandTime = m_save.frames[j].time;
                                break;
                            }
                        }


                        //See if there is a jump event around us
                        bool withinJumpTrigger = false;
                        for (int j = 0; j < m_ghostTriggers.Count; j++)
                        {
                            if (m_ghostTriggers[j].type == 1 && m_ghostTriggers[j].time - m_save.frames[i].time < 0 && m_ghostTriggers[j].time - m_save.frames[i].time > -0.5f)
                            {
                                withinJumpTrigger = true;
                            }
                        }

                        if (nextLandTime - m_save.frames[i].time > shortestTime && !withinJumpTrigger)
                        {
                            //takeoff
                            GhostTrigger trigger = new GhostTrigger();
                            trigger.frame = m_save.frames[i];
                            trigger.time = m_save.frames[i].time;
                            trigger.type = 2;
                            trigger.fired = false;
                            m_ghostTriggers.Add(trigger);
                        }

                    }
                    else if (!m_save.frames[i - 1].grounded && m_save.frames[i].grounded)
                    {

                        float lastLandTime = 0;
                        for (int j = i - 1; j >= 0; j--)
                        {
                            if (m_save.frames[j].grounded)
                            {
                                lastLandTime = m_save.frames[j].time;
                                break;
                            }
                        }

                        if (m_save.frames[i].time - lastLandTime > shortestTime)
                        {
                            GhostTrigger trigger = new GhostTrigger();
                            trigger.frame = m_save.frames[i];
                            trigger.time = m_save.frames[i].time - .4f;
                            trigger.type = 3;
                            trigger.fired = false;
                            m_ghostTriggers.Add(trigger);
                        }

                    }

                }
            }

            // The plane passes through the position at ghostActorTriggerTime. Its normal defaults
            // to world forward and switches to the direction between the two interpolated frames
            // when they are more than 1e-9 apart.
            if (ghostType == GhostUtils.GhostType.Actor)
            {
                int dummyIndex = 0;
                GhostFrame triggerFrame = m_save.Evaluate(ghostActorTriggerTime, ref dummyIndex);
                m_actorTriggerPlane = new Plane();
                m_actorTriggerPlane.SetNormalAndPosition(Vector3.forward, triggerFrame.GetPosition());

                if ((m_save.frames[triggerFrame.interpolatedBIndex].GetPosition() - m_save.frames[triggerFrame.interpolatedAIndex].GetPosition()).magnitude > 1e-09f)
                {
                    m_actorTriggerPlane.SetNormalAndPosition((m_save.frames[triggerFrame.interpolatedBIndex].GetPosition() - m_save.frames[triggerFrame.interpolatedAIndex].GetPosition()).normalized, triggerFrame.GetPosition());
                }
            }

        }

        // Null entries sort first; all others order by GhostTrigger.CompareTo.
        m_ghostTriggers.Sort((a, b) => (a == null && b == null) ? 0 : a != null ? b != null ? a.CompareTo(b) : 1 : -1);
        //Remove takeoffs from edges of jumps
        for (int i = 0; i < m_ghostTriggers.Count; i++)
        {
            if (m_ghostTriggers[i].type == 2)
            {
                bool continueMe = false;
                for (int j = i + 1; j < m_ghostTriggers.Count; j++)
                {
                    if (m_ghostTriggers[j].type == 1 && m_ghostTriggers[j].time - m_ghostTriggers[i].time < 0.3f)
                    {
                        m_ghostTriggers.RemoveAt(i);
                        i--;
                        continueMe = true;
                        break;
                    }

                }
                if (continueMe)
                {
                    continue;
                }
            }

            if (m_ghostTriggers[i].type == 2)
            {
                bool continueMe = false;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (m_ghostTriggers[j].type == 1 && m_ghostTriggers[i].time - m_ghostTriggers[j].time < 0.3f)
                    {
                        m_ghostTriggers.RemoveAt(i);
                        i--;

                        continueMe = true;
                        break;
                    }

                }
                if (continueMe)
                {
                    continue;
                }
            }
        }
    }
    /// <summary>
    /// Clears m_save and m_init so LateUpdate idles until the callback runs.
    /// </summary>
    private void LoadLevelData(Action callback)
    {
        GhostUtils.MakeSureFoldersExist();
        m_init = false;
        m_save = null;
        ulong useSaveId = saveId;

        if (ghostType == GhostUtils.GhostType.PersonalGhost)
        {

            // In a rush, personal ghosts load a fixed save: 1 for a Mikey rush, 2 for a hell rush,
            // 3 for both, since the last matching check wins.
            if (LevelRush.IsLevelRush() && LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.MikeyRush)
            {
                useSaveId = 1;
            }
            if (LevelRush.IsLevelRush() && LevelRush.IsHellRush())
            {
                useSaveId = 2;
            }
            if (LevelRush.IsLevelRush() && LevelRush.GetCurrentLevelRushType() == LevelRush.LevelRushType.MikeyRush && LevelRush.IsHellRush())
            {
                useSaveId = 3;
            }
        }

        // Raised before the load starts; OnLevelDataLoaded lowers it.
        m_loadingCount++;
        GhostUtils.LoadLevelDataCompressed(ref m_save_loadingCache, ghostType, useSaveId, callback);
    }

    /// <summary>
    /// Actor flow: WaitingToTrigger, then optionally PlayingStartUpAnimation, then Playing.
    /// </summary>
    private enum GhostActorState
    {
        WaitingToTrigger,
        PlayingStartUpAnimation,
        Playing,
        Done
    }
    public enum Actor
    {
        Red,
        White,
        Yellow,
        Violet,
        Green,
        Mikey
    }

    public enum GhostActorTriggerType
    {
        Time,
        Region,
        Event
    }
}
