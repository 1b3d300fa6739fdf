/*
 * Holds the story's asset lists, filled in the inspector, and looks entries up by ID. Actors go
 * through a dictionary built on first use and are matched without regard to case. Every other kind
 * is searched in list order on each call with an exact, case-sensitive comparison, returning the
 * first hit or null.
 */
using System.Collections.Generic;
using UnityEngine;

// The story's assets: its actors, its dialogue stories, the locations scenes play in, and the mini CGs,
// items, fullscreen images and effects its conversations show.
public class DialogueData : ScriptableObject
{
    [System.Serializable]
    public class StoryAsset
    {
        public string ID;
        public TextAsset inkJSON;
    }

    public List<ActorData> actorData = new List<ActorData>();
    public List<StoryAsset> storyAssets = new List<StoryAsset>();
    public List<LocationData> locationData = new List<LocationData>();
    public List<MiniCGData> miniCGData = new List<MiniCGData>();
    public List<ItemData> itemData = new List<ItemData>();
    public List<FullscreenImageData> fullscreenImageData = new List<FullscreenImageData>();
    public List<DialogueEffectData> dialogueEffectData = new List<DialogueEffectData>();

    /// <summary>
    /// Null until Initialize runs; GetActor builds it lazily, so actors added to actorData later
    /// are only found after Initialize is called again.
    /// </summary>
    private Dictionary<string, ActorData> _actors;

    public void Initialize()
    {
        _actors = new Dictionary<string, ActorData>();
        for (int i = 0; i < actorData.Count; i++)
        {
            if (actorData[i] != null && !string.IsNullOrEmpty(actorData[i].ID))
            {
                // Keys are upper-cased, so "abc" and "ABC" share one slot; with duplicate IDs the
                // later entry wins, and null entries or empty IDs are skipped.
                _actors[actorData[i].ID.ToUpperInvariant()] = actorData[i];
            }
        }
    }

    public ActorData GetActor(string actorID)
    {
        if (_actors == null)
        {
            Initialize();
        }
        // A null or empty ID returns null before ToUpperInvariant could be called on it.
        if (string.IsNullOrEmpty(actorID))
        {
            return null;
        }
        _actors.TryGetValue(actorID.ToUpperInvariant(), out ActorData actor);
        return actor;
    }

    public LocationData GetLocation(string locationID)
    {
        for (int i = 0; i < locationData.Count; i++)
        {
            if (locationData[i] != null && locationData[i].locationID == locationID)
            {
                return locationData[i];
            }
        }
        return null;
    }

    public MiniCGData GetMiniCG(string imageID)
    {
        return miniCGData.Find(cg => cg != null && cg.imageID == imageID);
    }

    public ItemData GetItem(string itemID)
    {
        return itemData.Find(item => item != null && item.id == itemID);
    }

    public FullscreenImageData GetFullscreenImage(string imageID)
    {
        return fullscreenImageData.Find(image => image != null && image.imageID == imageID);
    }

    public DialogueEffectData GetEffect(string effectID)
    {
        return dialogueEffectData.Find(effect => effect != null && effect.effectID == effectID);
    }
}

// A visual effect a dialogue scene can show behind the text.
public class DialogueEffectData : ScriptableObject
{
    public string effectID;
    public GameObject effectObject;
}
