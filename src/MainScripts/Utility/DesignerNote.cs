#if UNITY_EDITOR
using System;
using UnityEditor;
#endif
using UnityEngine;

public class DesignerNote : MonoBehaviour {
	public enum Status {
		Unaddressed = 0,
		InProgress = 10,
		NeedsReview = 20,
		Complete = 30,
	}
	const int NOTE_WORLD_CHARACTER_MAX = 80;
	const int NOTE_WORLD_TEXT_SIZE = 10;
	public Status noteStatus;
	[TextArea]
	public string noteText;
	public float rayDistance;
	public float circleRadius;

	bool _useFolderStructure = false;
	public static void SetAllStatus(Status newStatus, bool active) {
		DesignerNote[] notes = DesignerNote.GetAllDesignerNotes();
		for (int i = 0; i < notes.Length; i++) {
			if (notes[i].noteStatus == newStatus) {
				notes[i].gameObject.SetActive(active);
			}
		}
	}

	public static DesignerNote[] GetAllDesignerNotes() {
        UnityEngine.Object[] objArr = Resources.FindObjectsOfTypeAll(typeof(DesignerNote));
        DesignerNote[] notesArray = new DesignerNote[objArr.Length];
        for (int i = 0; i < notesArray.Length; i++) {
            notesArray[i] = (DesignerNote)objArr[i];
        }
        return notesArray;
    }

    public static bool GetAllStatus(Status newStatus) {
        bool status = true;
        DesignerNote[] notes = GetAllDesignerNotes();
        for (int i = 0; i < notes.Length; i++) {
            if (notes[i].noteStatus == newStatus && notes[i].gameObject.activeInHierarchy == false ){
                status = false;
            }
        }
        return status;
    }

    void OnValidate() {
        GameObject designerNotesGO = GameObject.Find("DesignerNotes");
        Transform parent = null;

        if (designerNotesGO) {
            parent = designerNotesGO.transform;
        }

        if (parent != null) {
            parent = designerNotesGO.transform;
            if( _useFolderStructure ){
                GameObject unaddressedGO = GameObject.Find("Unaddressed");

                unaddressedGO.transform.parent = designerNotesGO.transform;

                GameObject inProgressGO = GameObject.Find("InProgress");

                inProgressGO.transform.parent = designerNotesGO.transform;

                GameObject needsReviewGO = GameObject.Find("NeedsReview");

                needsReviewGO.transform.parent = designerNotesGO.transform;

                GameObject completeGO = GameObject.Find("Complete");

                completeGO.transform.parent = designerNotesGO.transform;

                switch (noteStatus) {
                    case Status.Unaddressed:
                    parent = unaddressedGO.transform;
                    break;

                    case Status.InProgress:
                    parent = inProgressGO.transform;
                    break;

                    case Status.NeedsReview:
                    parent = needsReviewGO.transform;
                    break;

                    case Status.Complete:
                    parent = completeGO.transform;
                    break;

                    default:
                    break;
                }
            }
            transform.parent = parent;
			
		} else {
			GameObject designerNotesParentGO;

			designerNotesParentGO = new GameObject("DesignerNotes");
			designerNotesGO = GameObject.Find("Enemy Encounter");
			parent = designerNotesParentGO.transform;

			if (designerNotesGO)
			{
				designerNotesParentGO.transform.parent = designerNotesGO.transform;
				designerNotesParentGO.transform.parent = designerNotesGO.transform.parent;
			}

			if( _useFolderStructure ){
				GameObject unaddressedGO = new GameObject("Unaddressed");

				unaddressedGO.transform.parent = designerNotesParentGO.transform;

				GameObject inProgressGO = new GameObject("InProgress");

				inProgressGO.transform.parent = designerNotesParentGO.transform;

				GameObject needsReviewGO = new GameObject("NeedsReview");

				needsReviewGO.transform.parent = designerNotesParentGO.transform;

				GameObject completeGO = new GameObject("Complete");

				completeGO.transform.parent = designerNotesParentGO.transform;

				switch (noteStatus) {
					case Status.Unaddressed:
					parent = unaddressedGO.transform;
					break;

					case Status.InProgress:
					parent = inProgressGO.transform;
					break;

					case Status.NeedsReview:
					parent = needsReviewGO.transform;
					break;

					case Status.Complete:
					parent = completeGO.transform;
					break;

					default:
					break;
				}
			}

			transform.parent = parent;
		}

		name = "DesignerNote_" + noteStatus.ToString();
        Utils.SortHeirarchy(parent);
    }

	void OnDrawGizmos() {
		Gizmos.color = GetGizmoColor();
		Gizmos.DrawRay(transform.position, Vector3.up * 0.5f);
	}

	Color GetGizmoColor() {
		Color color = Color.red;

		if (noteStatus == Status.InProgress) {
			color = Color.yellow;
		} else if (noteStatus == Status.NeedsReview) {
			color = Color.blue;
		} else if (noteStatus == Status.Complete) {
			color = Color.green;
		}

		return color;
	}

	void OnDrawGizmosSelected() {
		Gizmos.color = GetGizmoColor();

		if (rayDistance > 0) {
			Gizmos.DrawRay(transform.position, transform.forward * rayDistance);
		}

		if (circleRadius > 0) {
			Utils.DrawCircle(transform.position, circleRadius);
		}
		string noteTextFormatted = "";
		if (noteText != null) {
			noteTextFormatted = noteText;
		}
        if (noteTextFormatted.Length > NOTE_WORLD_CHARACTER_MAX) {
			noteTextFormatted = noteTextFormatted.Substring(0, NOTE_WORLD_CHARACTER_MAX) + "...";
		}
		Utils.DrawText(GUI.skin, noteTextFormatted, transform.position, GetGizmoColor(), NOTE_WORLD_TEXT_SIZE, 50);
	}
}
