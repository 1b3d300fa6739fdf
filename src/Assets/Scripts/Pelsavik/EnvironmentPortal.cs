/*
 * Opens a portal that carries the player either to another environment of the same level or into a
 * different level. Setup starts SpawnRoutine, which shows the portal effects and enables the
 * collider after about 0.1 seconds. From then on, each OnUpdate checks whether the player is
 * within playerTeleportRadius. The collider's enabled flag doubles as the ready gate, and
 * OnPlayerConnect clears it first, so one approach triggers one connection.
 */
using System.Collections;
using UnityEngine;

public class EnvironmentPortal : BaseDamageable
{
    [Header("Environment Portal")]
    public EnvironmentPortalData data;
    public Collider _c;

    public Transform portalFX;
    public InsightPortalFX insightPortalFX;
    public float playerTeleportRadius = 2f;
    public bool closeOnPlayerConnect = true;

    public override void Setup()
    {
        base.Setup();
        StartCoroutine(SpawnRoutine());
    }

    public void SetData(EnvironmentPortalData newData)
    {
        data = newData;
    }

    public void OnPlayerConnect()
    {
        _c.enabled = false;
        
        RM.drifter.StopZipline(false, 1f, float.MaxValue, false);
        RM.drifter.CancelTelefrag();

        // A same-level portal teleports at once behind a white fade, switches the active scene to
        // environmentIndex and refills ammo. A different-level portal hands over to a coroutine
        // that loads the new level.
        if (data.pType == EnvironmentPortalData.PortalType.SameLevelEnvironment)
        {
            RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeIn, Color.white, .2f, TorvaBexEasing.EaseType.Linear, null);

            PlayerTeleport.TeleportToID(data.teleportID, false);

            Singleton<Game>.Instance.SetActiveScene(data.environmentIndex);

            RM.mechController.OnCurseDeck(false);
            RM.mechController.OnCollectAmmo();
            AudioController.Play("ENVIRONMENTPORTAL_ACTIVATE", RM.mechController.playerCamera.transform, 1, .1f, 0f);

            if (RM.bossEncounter != null)
            {
                RM.bossEncounter.OnPlayerConnectPortal();
            }

            RM.drifter.MoveStun();

            // With closeOnPlayerConnect off, the portal stays visible but its collider remains
            // disabled, so OnUpdate no longer connects.
            if (closeOnPlayerConnect)
            {
                gameObject.SetActive(false);
            }
        }
        else if (data.pType == EnvironmentPortalData.PortalType.DifferentLevelEnvironment)
        {
            StartCoroutine(DifferentLevelRoutine());
        }
    }

    private IEnumerator DifferentLevelRoutine()
    {
        RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeOut, Color.black, .125f, TorvaBexEasing.EaseType.Linear, null);

        RM.acceptInput = false;
        RM.drifter.Capsule.enabled = false;
        float timer = 0;

        // Holds the player still each frame until accumulated time exceeds _delayBeforeNextLevel,
        // which equals the fade-out length. Example: at 60 frames per second the loop runs 8
        // frames and ends at about 0.133 seconds.
        while (timer <= _delayBeforeNextLevel)
        {
            RM.drifter.ForceZeroVelocity();
            timer += Time.deltaTime * 1;

            yield return null;
        }

        Singleton<Game>.Instance.PlayLevel(data.differentLevelData, false, false);
    }

    private float _delayBeforeNextLevel = .125f;

    public override void OnUpdate(float deltaTime)
    {
        if (RM.drifter != null && Vector3.Distance(RM.playerPosition, transform.position) <= playerTeleportRadius && _c.enabled)
        {
            OnPlayerConnect();
        }
    }

    private IEnumerator SpawnRoutine()
    {
        _c.enabled = false;

        float timer = 0;

        portalFX.gameObject.SetActive(true);

        insightPortalFX.SetPortalActor(data.portalActor);
        insightPortalFX.SetOpen(true);

        // The collider stays off during this short delay, so the player cannot connect before the
        // portal has opened.
        while (timer < .1f)
        {
            timer += Time.deltaTime * 1;
            yield return null;
        }

        AudioController.Play("ENVIRONMENTPORTAL_AMBIENCE", transform);

        _c.enabled = true;
    }

    [System.Serializable]
    public class EnvironmentPortalData
    {
        public ActorData portalActor;
        public PortalType pType;

        [Header("Different Level")]
        public LevelData differentLevelData;

        [Header("Same Level")]
        public int environmentIndex = 1;
        public string teleportID = "";
        public bool curseOnTeleport = true;
        public float bossDelayBeforeOpenOverride = -1;

        public enum PortalType
        {
            SameLevelEnvironment,
            DifferentLevelEnvironment
        }
    }
}
