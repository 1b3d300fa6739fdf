/*
 * Places one of five kinds of level object at the spawner's position, either on Start or later on
 * request with an optional delay. Spawn chooses a card for level goals from game data and level
 * progress, then hands off to the static SpawnObject, which loads a resource prefab for the type
 * and positions it. Spawn can also attach a FollowSpring to the new object. The instance is
 * cached, so a repeat call only logs while that object is still active. GetSpawnedDamageable looks
 * up its BaseDamageable lazily, and the editor hooks draw a preview and name the GameObject for
 * each type.
 */
using System.Collections;
using UnityEngine;

public class ObjectSpawner : MonoBehaviour
{
	public enum Type
	{
		Goal,
		ExplosiveBarrel,
		BreakablePlatform,
		EnvironmentPortal,
		DarkInsight // Hidden dark insight in levels
	}

	/// <summary>
	/// When set, Spawn adds a FollowSpring to the spawned object that tracks this transform, with
	/// damping scaled by springDampeningMult.
	/// </summary>
	public Transform followTransformOnSpawn = null;

	public Type _objectType = Type.Goal;

	public bool spawnOnStart = true;

	/// <summary>
	/// Read only for ExplosiveBarrel spawns and by the gizmo, which draws any non-Standard barrel
	/// 1.68 times larger.
	/// </summary>
	public BreakableBarrel.BarrelType barrelType = BreakableBarrel.BarrelType.Standard;

	public float springDampeningMult = 1.0f;

	private GameObject _spawnedObject = null;

	private BaseDamageable _spawnedDamageable = null;

	public EnvironmentPortal.EnvironmentPortalData _environmentPortalData = null;

	/// <summary>
	/// Set once a spawn returns an object and never cleared here, even if that object is later
	/// disabled or destroyed.
	/// </summary>
	private bool _hasSpawnedObject = false;

	// Height by which a spawned collectible is raised above the spawner
	const float GROUND_OFFSET_CRYSTAL = 3.0f;

	public GameObject GetSpawnedObject()
	{
		return _spawnedObject;
	}

	public bool HasSpawnedObject { get { return _hasSpawnedObject; } }

	public bool GetIsEnvironmentPortal()
	{
		return _objectType == Type.EnvironmentPortal;
	}

	public bool GetIsLevelGoal()
	{
		return _objectType == Type.Goal;
	}

	public bool GetIsBarrel()
	{
		return _objectType == Type.ExplosiveBarrel;
	}

	public bool GetIGetIsDarkInsight()
	{
		return _objectType == Type.DarkInsight;
	}

	/// <summary>
	/// Passed to the BookOfLife ending as its open distance; the gizmo draws this radius only when
	/// it is above zero, so the default -1 shows the gate preview instead.
	/// </summary>
	public float bookOfLifeEndingRadiusOverride = -1;

	public void Start () 
	{
		if (spawnOnStart)
		{
			Spawn();
		}
	}

    const string sidequestCardFullID = "LORE_COLLECTIBLE_BIG";
    const string sidequestCardMemory = "MEMORY";
	const string sidequestCardEmptyID = "LORE_COLLECTIBLE_EMPTY";
	public void Spawn()
	{
		// A spawn happens when nothing was spawned yet or the previous object is inactive in the
		// hierarchy, so a disabled object can be replaced.
		if (_spawnedObject == null || !_spawnedObject.activeInHierarchy)
		{
			// The card is chosen in order: the full lore card by default, the empty card in level
			// rush or when the level is already completed, and the memory card for a GREEN
			// sidequest giver, which overrides both.
			PlayerCardData associatedCard = null;
			if (GetIsLevelGoal())
			{
                GameData gameData = Singleton<Game>.Instance.GetGameData();
                LevelData levelData = Singleton<Game>.Instance.GetCurrentLevel();

				associatedCard = gameData.GetCard(sidequestCardFullID);

				if (LevelRush.IsLevelRush() || (levelData != null && GameDataManager.levelStats.ContainsKey(levelData.levelID) && GameDataManager.levelStats[levelData.levelID].GetCompleted()))
				{
					associatedCard = gameData.GetCard(sidequestCardEmptyID);
				}

				if (levelData != null && levelData.sidequestGiver != null && levelData.sidequestGiver.ID == "GREEN")
					associatedCard = gameData.GetCard(sidequestCardMemory);
			}
			// SpawnObject returns null for a DarkInsight that should not appear; in that case
			// _hasSpawnedObject keeps its previous value.
			_spawnedObject = SpawnObject(_objectType, transform.position, transform.rotation, _environmentPortalData, associatedCard, barrelType, this);
			if (_spawnedObject != null)
				_hasSpawnedObject = true;
		}
		else
		{
			Debug.Log("Attempted to spawn " + _objectType.ToString() + " but there already exists one");
		}

		if (followTransformOnSpawn && _spawnedObject != null)
        {
			m_spring = _spawnedObject.AddComponent<FollowSpring>();
			m_spring.transformToFollow = followTransformOnSpawn;
			// Multiplies the spring's existing ratio, so 0.5 halves whatever damping FollowSpring
			// starts with.
			m_spring.spring.DampingRatio *= springDampeningMult;
		}
	}

	/// <summary>
	/// Holds the FollowSpring that Spawn added; stays null unless a spawn ran with
	/// followTransformOnSpawn set.
	/// </summary>
	FollowSpring m_spring = null;
	public FollowSpring GetFollowSpring()
    {
		return m_spring;
    }

	/// <summary>
	/// Goal depends on the current level: with no level or a non-sidequest level it spawns the
	/// BookOfLife ending or the level gate. A sidequest with a GREEN giver gets the memory item,
	/// and any other sidequest gets the lore collectible for associatedCard. Sidequest pickups are
	/// raised by GROUND_OFFSET_CRYSTAL, so a spawner at y=2 puts the pickup at y=5.
	/// </summary>
	public static GameObject SpawnObject(Type objType, Vector3 position, Quaternion rotation, EnvironmentPortal.EnvironmentPortalData portalData = null, PlayerCardData associatedCard = null,
		BreakableBarrel.BarrelType barrelType = BreakableBarrel.BarrelType.Standard, ObjectSpawner objectSpawner = null)
	{
		GameObject _spawnedObject = null;
		if (objType == Type.Goal)
		{
			LevelData levelData = Singleton<Game>.Instance.GetCurrentLevel();
			if (levelData == null || !levelData.isSidequest)
			{
				if (levelData != null && levelData.useBookOfLifeLevelGoal)
				{
					_spawnedObject = Utils.CreateObjectFromResources("BookOfLife_Ending", "BookOfLife_Ending", null);
					// Reads the override from objectSpawner, so this branch expects a spawner
					// argument; the BookOfLife component is taken from the prefab's first child.
					_spawnedObject.transform.GetChild(0).GetComponent<BookOfLife>().SetBookOpenDistance(objectSpawner.bookOfLifeEndingRadiusOverride);
				}
				else
				{ 
					_spawnedObject = Utils.CreateObjectFromResources("LevelGate", "Level Goal", null);
				}
			}
			else if (levelData.sidequestGiver != null && levelData.sidequestGiver.ID == "GREEN")
			{
				position += Vector3.up * GROUND_OFFSET_CRYSTAL;
				_spawnedObject = CardPickup.SpawnGreenMemoryItem(position, rotation).gameObject;
			}
			else
			{
				// Spawn sidequest card
				position += Vector3.up * GROUND_OFFSET_CRYSTAL;
				_spawnedObject = CardPickup.SpawnPickupLoreCollectible(associatedCard, position, rotation).gameObject;
			}
		}
		else if (objType == Type.ExplosiveBarrel)
		{
			_spawnedObject = Utils.CreateObjectFromResources("ExplosiveBarrel", "Explosive Barrel", null);
            BreakableBarrel barrel = _spawnedObject.GetComponent<BreakableBarrel>();
            barrel.SetBarrelType(barrelType);
			// A barrel whose spawner sits under another barrel spawner uses that parent's
			// transform as its position override.
			if (objectSpawner != null)
            {
				Transform parent = objectSpawner.transform.parent;
				if (parent != null)
                {
					ObjectSpawner parentObjSpawner = parent.GetComponent<ObjectSpawner>();
					if (parentObjSpawner != null && parentObjSpawner.GetIsBarrel() )
					{
						barrel.SetPositionOverride(parent);
                    }
                }
            }
            else
            {
				Debug.LogError("Barrel couldn't find its spawner.");
            }
		}
		else if (objType == Type.BreakablePlatform)
		{
			_spawnedObject = Utils.CreateObjectFromResources("BreakablePlatform", "Breakable Platform", null);
		}
		else if (objType == Type.EnvironmentPortal)
		{
			_spawnedObject = Utils.CreateObjectFromResources("EnvironmentPortal", "Environment Portal", null);
			_spawnedObject.GetComponent<EnvironmentPortal>().SetData(portalData);
		}
		else if (objType == Type.DarkInsight)
		{
			// With no current level the insight always spawns; otherwise it returns null once the
			// level's collectible is found or its insight level is below 1.
			LevelData level = Singleton<Game>.Instance.GetCurrentLevel();
			if (level != null)
            {
				LevelStats levelStats = GameDataManager.levelStats[level.levelID];
				if (levelStats.HasCollectibleBeenFound() || Singleton<Game>.Instance.GetGameData().GetLevelStats(level.levelID).GetInsightLevel() < 1)
				{
					return null;
				}
            }

			_spawnedObject = Utils.CreateObjectFromResources("DarkInsight", "Dark Insight", null);
		}

		// Applied after creation for every type, which is how the sidequest height offset takes
		// effect.
		_spawnedObject.transform.position = position;
		_spawnedObject.transform.rotation = rotation;
		return _spawnedObject;
	}

	public void Spawn(float delay)
	{
		StopCoroutine("SpawnDelay");
		StartCoroutine(SpawnDelay(delay));
	}
	/// <summary>
	/// WaitForSeconds uses scaled time; the normal Spawn runs afterwards, so the existing-object
	/// check happens at that later moment.
	/// </summary>
	IEnumerator SpawnDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		Spawn();
	}
	/// <summary>
	/// Makes GetComponent run at most once for this spawner; a null result is not looked up again.
	/// </summary>
	bool _attemptedToGetSpawnedDamageable = false;
	public BaseDamageable GetSpawnedDamageable()
	{
		if (_spawnedObject != null)
		{
			if (_spawnedDamageable != null)
			{
				return _spawnedDamageable;
			}
			else if (!_attemptedToGetSpawnedDamageable)
			{
				_attemptedToGetSpawnedDamageable = true;
				_spawnedDamageable = _spawnedObject.GetComponent<BaseDamageable>();
				return _spawnedDamageable;
			}
		}
		return null;
	}

	void OnDrawGizmos()
	{
		// Label sits one unit up by default; barrels move it to 3.6.
		Vector3 annotationPos = transform.position + Vector3.up;
		if (GetIsLevelGoal())
		{
			Gizmos.color = Color.magenta;
			if (bookOfLifeEndingRadiusOverride > 0)
			{
				Gizmos.DrawSphere(transform.position + Vector3.up * 4, 0.5f);
				Gizmos.DrawWireSphere(transform.position + Vector3.up * 4, bookOfLifeEndingRadiusOverride);
			} else
            {
				// Eight circles of radius 3.75 at heights i/8 of 12.5, i.e. 0, 1.5625, up to
				// 10.9375.
				float hatHeight = 12.5f;
				float hatRadius = 3.75f;
				int lines = 8;
				for (int i = 0; i < lines; i++)
				{
					Utils.DrawCircle(transform.position + Vector3.up * hatHeight * ((float)i / lines), hatRadius);
				}

				Gizmos.DrawSphere(transform.position, 0.5f);
			}
		}
		else if (_objectType == Type.ExplosiveBarrel)
		{
			Color col = Color.red;
			col.a = 0.5f;
			Gizmos.color = col;
			Vector3 boxCenter;
			if (barrelType == BreakableBarrel.BarrelType.Standard)
			{
				boxCenter = transform.position + Vector3.up * 1.25f;
				Gizmos.DrawCube(boxCenter, new Vector3(2, 2.5f, 2));
			}
			else
            {
				// Scales both centre and size, giving a 3.36 x 4.2 x 3.36 box centred 2.1 up.
				boxCenter = transform.position + Vector3.up * 1.25f * 1.68f;
				Gizmos.DrawCube(boxCenter, new Vector3(2, 2.5f, 2) * 1.68f);
            }

			annotationPos = transform.position + Vector3.up * 3.6f;

			bool barrelHadParentBarrel = false;
			if (transform.parent != null)
            {
				ObjectSpawner parentObjSpawner = transform.parent.GetComponent<ObjectSpawner>();
				if (parentObjSpawner != null && parentObjSpawner.GetIsBarrel())
                {
					Utils.DrawArrowLine(boxCenter, transform.parent.position + Vector3.up * 1.25f, 1.5f, 20f);
					Gizmos.color = Color.grey;
					Gizmos.color *= new Color(1, 1, 1, 0.25f);
					barrelHadParentBarrel = true;
				}
            }

			// 15-unit wire sphere, tinted translucent grey when the barrel is chained under a
			// parent barrel.
			Gizmos.DrawWireSphere(transform.position + Vector3.up * 1.35f, 15);

			// Child barrels return before the text label, so only the root barrel of a chain is
			// labelled.
			if (barrelHadParentBarrel)
            {
				return;
			}
		}
		else if (_objectType == Type.BreakablePlatform)
		{
			// Drawing through this matrix lets the 11 x 1.3 x 11 slab follow the spawner's
			// rotation and scale.
			Matrix4x4 cubeTransform = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);
			Matrix4x4 oldGizmosMatrix = Gizmos.matrix;

			// Apply transformations to the cube
			Gizmos.matrix *= cubeTransform;
			Color col = Color.white;
			col.a = 0.75f;
			Gizmos.color = col;
			// Draw transformed cube
			Gizmos.DrawCube(Vector3.zero, new Vector3(11, 1.3f, 11));

			// Reset the matrix to keep other Gizmos unaffected
			Gizmos.matrix = oldGizmosMatrix;
		}
		else if (_objectType == Type.EnvironmentPortal)
		{
			Gizmos.DrawWireSphere(transform.position, 3);
		}
		else if (GetIGetIsDarkInsight())
        {
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position + Vector3.up * 3, 4);
		}

		Utils.DrawText(GUI.skin, _objectType.ToString(), annotationPos, Color.white);
	}

	void OnValidate()
	{
		// Runs on each inspector change, giving names such as "Spawn_ExplosiveBarrel".
		gameObject.name = "Spawn_" + _objectType.ToString();
	}
}
