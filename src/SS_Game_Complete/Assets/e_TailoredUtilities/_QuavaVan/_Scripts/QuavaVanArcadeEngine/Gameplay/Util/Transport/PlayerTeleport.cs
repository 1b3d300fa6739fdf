/*
 * Marks named spawn points in a scene. TeleportToID looks for an active PlayerTeleport with a
 * matching id and moves the drifter there, facing the point's yaw with pitch set to zero. In the
 * editor, a gizmo and OnValidate label each point with its id.
 */
using UnityEngine;

public class PlayerTeleport : MonoBehaviour
{
	[Tooltip("Use ID 'START' to spawn here on start")]
	public string id = "START";

	private const float PRESERVE_VELOCITY_SPEED = 3f;

	public PlayerCardData[] grantCardsOnTeleport;

	public void Teleport(bool preservePlayerVelocity = false)
	{
		RM.drifter.Teleport(base.transform.position, preservePlayerVelocity);
		RM.drifter.mouseLookX.SetRotationX(base.transform.eulerAngles.y);
		RM.drifter.mouseLookY.SetRotationY(0f);
	}

	public static void TeleportToID(string newId, bool preservePlayerVelocity = false)
	{
		PlayerTeleport[] array = Object.FindObjectsOfType<PlayerTeleport>();
		for (int i = 0; i < array.Length; i++)
		{
			// The first match wins. FindObjectsOfType gives no guaranteed order, so when ids
			// repeat, the point chosen is not fixed.
			if (array[i].id == newId)
			{
				array[i].Teleport(preservePlayerVelocity);
				return;
			}
		}
		Debug.LogError("Couldn't find teleport ID: " + newId);
	}

	public static string GetCurrentTeleportIDs()
	{
		PlayerTeleport[] array = Object.FindObjectsOfType<PlayerTeleport>();
		string text = "";
		for (int i = 0; i < array.Length; i++)
		{
			// Each id is followed by ", ", including the last one; with no points found, the
			// result is empty.
			text += array[i].id + ", ";
		}
		return text;
	}

	private void OnDrawGizmos()
	{
		Utils.DrawText(GUI.skin, "Teleport: " + id, base.transform.position + Vector3.up * 2f, Color.white);
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(base.transform.position, 1f);
		Gizmos.DrawRay(base.transform.position + Vector3.up * 0.5f, base.transform.forward * 2f);
	}

	private void OnValidate()
	{
		base.gameObject.name = "Teleport_" + id;
	}
}
