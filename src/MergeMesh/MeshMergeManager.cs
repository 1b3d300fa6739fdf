/*
 * Gathers the renderers under an art root that can be merged, sorts them into groups by the
 * MeshMergeBounds volumes found under this object, and applies or undoes the change each source
 * object receives after merging. GetMergeGroups drives the work: it rescans the bounds through
 * GetMeshMergeBounds, then filters renderers through GetFilteredMergeObjects, which also picks
 * each object's PostMergeAction, and then buckets objects by bounds. HandleMergedObject and
 * RevertMergedObject are static and act only on the data they are given. To undo what was applied,
 * callers must pass the same MeshMergeObjectData with its postMergeAction unchanged. Both a config
 * asset and an art root must be assigned, or filtering throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MeshMerge
{
    public class MeshMergeManager : MonoBehaviour
    {
        #region Constants
        private static string editorOnlyTag = "EditorOnly";            // We need to set the tag manually, the UnityEnging.Tag class only holds built-in tags! Check Tags & Layers Project Settings.
        private static string untagged = "Untagged";
        #endregion

        #region Inspector Assignments
        /// <summary>
        /// Root whose active descendants' MeshRenderers are scanned for merging; the bounds volumes
        /// are searched under this component's own hierarchy instead.
        /// </summary>
        [SerializeField]
        private GameObject artRootObject;
        /// <summary>
        /// Container for merged output; if left empty, the MergedMeshesGroupParent getter creates
        /// one on first access.
        /// </summary>
        [SerializeField]
        private GameObject mergedMeshesGroupParent;
        /// <summary>
        /// Supplies the material list a renderer must fully match to be merged;
        /// GetFilteredMergeObjects throws through GetMeshMergeConfig when it is missing.
        /// </summary>
        [SerializeField]
        private MeshMergeConfig meshMergeConfig;
        #endregion

        #region Cached data
        /// <summary>
        /// Overwritten on every GetMeshMergeBounds call, so it always reflects the hierarchy as of
        /// the latest scan.
        /// </summary>
        private MeshMergeBounds[] meshMergeBounds;
        [HideInInspector]
        public MeshMergeGroupData[] MergedGroupDataCache;
        #endregion

        #region Getters
        public GameObject MergedMeshesGroupParent
        {
            get
            {
                // Created lazily when nothing is assigned; the new object becomes a sibling of
                // this one, or a scene root when this object has no parent, which also keeps it
                // outside this object's own hierarchy.
                if (this.mergedMeshesGroupParent == null)
                {
                    mergedMeshesGroupParent = new GameObject("Merged Meshes Group (" + this.name + ")");

                    if (transform.parent != null)
                    {
                        mergedMeshesGroupParent.transform.SetParent(transform.parent);
                    }
                }

                return mergedMeshesGroupParent;
            }
        }

        /// <summary>
        /// Throws rather than returning null, so callers can rely on a non-null config.
        /// </summary>
        public MeshMergeConfig GetMeshMergeConfig()
        {
            if (this.meshMergeConfig == null)
            {
                throw new MissingFieldException("A Mesh Merge Config asset is required to use the Mesh Merger.");
            }

            return this.meshMergeConfig;
        }

        public MeshMergeBounds[] GetMeshMergeBounds()
        {
            // Rescans on every call, so bounds added or removed in the hierarchy are picked up
            // without a separate refresh; an empty result throws instead of producing no groups.
            UpdateMergeBounds();

            if (meshMergeBounds.Length < 1)
            {
                throw new Exception("No Mesh Merge Bounds component was found under the hierarchy of '" + this.name + "'.");
            }

            return meshMergeBounds;
        }
        #endregion

        private void UpdateMergeBounds()
        {
            // Passing false skips MeshMergeBounds on inactive GameObjects, so deactivating a
            // bounds object removes its volume from grouping.
            this.meshMergeBounds = GetComponentsInChildren<MeshMergeBounds>(false);

            Debug.Log(string.Format("{0} Mesh Merge Bounds found under the hierarchy of '{1}'.", this.meshMergeBounds.Length, this.name));
        }

        public IEnumerable<MeshMergeGroupData> GetMergeGroups()
        {
            MeshMergeBounds[] meshMergeBounds = GetMeshMergeBounds();
            IEnumerable<MeshMergeObjectData> mergeableMeshes = GetFilteredMergeObjects();

            List<MeshMergeGroupData> mergeGroups = new List<MeshMergeGroupData>();
            // Every bounds starts with an empty list, so the assignment loop can add without
            // checking for missing keys.
            Dictionary<MeshMergeBounds, List<MeshMergeObjectData>> boundsMergeObjectsMap = meshMergeBounds.ToDictionary(bounds => bounds, bounds => new List<MeshMergeObjectData>());

            // Match merge bounds with mergeable mesh objects. A merge group is formed by all eligible objects withing a merge bounds.
            foreach (MeshMergeObjectData mergeableMesh in mergeableMeshes)
            {
                // A mesh joins only the first bounds, in dictionary enumeration order, whose box
                // contains the center of its renderer's world bounds. The break stops overlapping
                // volumes from claiming the same mesh twice. Meshes whose center lies outside
                // every bounds are dropped. Example: a box centered at the origin with size 10
                // spans x from -5 to 5, so a mesh centered at x = 4 joins it and one at x = 6 does
                // not.
                foreach (KeyValuePair<MeshMergeBounds, List<MeshMergeObjectData>> keyValuePair in boundsMergeObjectsMap)
                {
                    Bounds bounds = keyValuePair.Key.bounds;
                    Bounds meshBounds = mergeableMesh.bounds;

                    if (bounds.Contains(meshBounds.center))
                    {
                        keyValuePair.Value.Add(mergeableMesh);
                        break;
                    }
                }
            }

            // Populate merge groups with merge group data.
            foreach (KeyValuePair<MeshMergeBounds, List<MeshMergeObjectData>> keyValuePair in boundsMergeObjectsMap)
            {
                // Bounds that received no meshes produce no group, so the result can be empty even
                // though GetMeshMergeBounds found bounds.
                if (keyValuePair.Value.Count >= 1)
                {
                    MeshMergeGroupData meshMergeGroup = new MeshMergeGroupData() { groupMergeBounds = keyValuePair.Key, meshMergeObjects = keyValuePair.Value.ToArray() };
                    mergeGroups.Add(meshMergeGroup);
                }
            }

            return mergeGroups;
        }

        public IEnumerable<MeshMergeObjectData> GetFilteredMergeObjects()
        {
            if (this.artRootObject is null)
            {
                throw new MissingFieldException("An Art Root Object asset is required to use the Mesh Merger.");
            }

            List<MeshMergeObjectData> meshMergeObjects = new List<MeshMergeObjectData>();

            // A set gives constant-time membership tests for the per-material check below;
            // duplicate entries in the config list collapse into one.
            HashSet<Material> mergeConfigMaterials = new HashSet<Material>(GetMeshMergeConfig().Materials);
            // Passing false leaves out renderers on inactive objects; the check further down also
            // rejects renderers that are disabled themselves.
            MeshRenderer[] meshRenderers = artRootObject.GetComponentsInChildren<MeshRenderer>(false);

            Debug.Log(string.Format("Mesh Merger: A total of {0} Renderers found under {1}", meshRenderers.Length, gameObject.name));

            // Filter Meshes
            for (int i = 0, count = meshRenderers.Length; i < count; i++)
            {
                MeshRenderer meshRenderer = meshRenderers[i];
                GameObject gameObject = meshRenderer.gameObject;
                Transform transform = gameObject.transform;

                // Objects that belong to a LOD group are not merged.
                if (gameObject.GetComponentInParent<LODGroup>() != null)
                {
                    // GetComponentInParent also checks the object itself, so a renderer on the
                    // LODGroup's own object is skipped as well.
                    continue;
                }

                // Default when no collider or child renderer needs the object kept. The whole
                // object gets tagged EditorOnly, and Unity strips such objects from player builds
                // together with their children.
                PostMergeAction postMergeAction = PostMergeAction.TagAsEditorOnly;

                // If renderer is disabled, no need to wait for merging later on, we can discard it now.
                if (!meshRenderer.enabled || !gameObject.activeInHierarchy)
                {
                    continue;
                }

                Material[] sharedMaterials = meshRenderer.sharedMaterials;
                // All returns true for an empty array, so a renderer with no material slots
                // passes. A single material missing from the config rejects the whole renderer.
                // Example: materials {A, B} with config {A, B, C} pass, while {A, D} fail.
                bool shouldMergeRenderer = sharedMaterials.All(mat => mergeConfigMaterials.Contains(mat));

                // If all materials are present within the list of materials to merge we can advance and check against the other criterias.
                if (shouldMergeRenderer)
                {
                    // Children count can be confused with components count if an object has colliders.
                    // Colliders are meant to be added to stand alone objects.
                    Collider[] objectColliders = gameObject.GetComponentsInChildren<Collider>();

                    // If we have colliders present and any of them is enabled, then we are dealing with a stand alone object, so only the renderer is disabled.
                    if (objectColliders.Length > 0)
                    {
                        // Colliders come from the object and its active descendants. Only an
                        // enabled one on an active object switches to DisableRenderer, which keeps
                        // the object, and so its colliders, in builds. If colliders exist but all
                        // are disabled, the else branch is not reached and the child-renderer
                        // check is skipped.
                        if (objectColliders.Any(collider => collider.enabled && collider.gameObject.activeInHierarchy))
                        {
                            postMergeAction = PostMergeAction.DisableRenderer;
                        }
                    }
                    // Otherwise, we need to check if any children is a mesh renderer and is enabled. Take into consideration that we should ignore the renderer itself.
                    else if (transform.childCount > 0)
                    {
                        // The result includes this renderer itself, hence the identity skip below.
                        // Any other enabled renderer on an active descendant means stripping the
                        // object would also strip that child's visuals, so only this renderer is
                        // disabled.
                        MeshRenderer[] childMeshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>(false);

                        foreach (MeshRenderer mr in childMeshRenderers)
                        {
                            if (mr == meshRenderer)
                            {
                                continue;
                            }

                            if (!mr.enabled || !mr.gameObject.activeInHierarchy)
                            {
                                continue;
                            }

                            postMergeAction = PostMergeAction.DisableRenderer;
                            break;
                        }
                    }

                    // meshFilter is null when the object has no MeshFilter; bounds is the
                    // renderer's world-space box used for grouping.
                    MeshMergeObjectData meshMergeObjectData = new MeshMergeObjectData()
                    {
                        meshRenderer = meshRenderer,
                        meshFilter = gameObject.GetComponent<MeshFilter>(),
                        gameObject = gameObject,
                        transform = gameObject.transform,
                        bounds = meshRenderer.bounds,
                        materials = sharedMaterials,
                        postMergeAction = postMergeAction,
                    };

                    meshMergeObjects.Add(meshMergeObjectData);
                }
            }

            Debug.Log(string.Format("Mesh Merger: A total of {0} meshes are good for merging.", meshMergeObjects.Count));

            return meshMergeObjects;
        }

        /// <summary>
        /// Applies the post-merge action chosen during filtering to the source object; an action
        /// with no case here leaves the object unchanged.
        /// </summary>
        public static void HandleMergedObject(MeshMergeObjectData mergedObjectData)
        {
            switch (mergedObjectData.postMergeAction)
            {
                // Tag as Editor Only
                case PostMergeAction.TagAsEditorOnly:
                    {
                        mergedObjectData.gameObject.tag = MeshMergeManager.editorOnlyTag;
                        break;
                    }

                // Disable Renderer
                case PostMergeAction.DisableRenderer:
                    {
                        mergedObjectData.meshRenderer.enabled = false;
                        break;
                    }

                // Disable GameObject
                case PostMergeAction.DisableGameObject:
                    {
                        mergedObjectData.gameObject.SetActive(false);
                        break;
                    }

                // Disable GameObject and Tag as Editor Only
                case PostMergeAction.DisableGameObjectAndTagAsEditorOnly:
                    {
                        mergedObjectData.gameObject.SetActive(false);
                        mergedObjectData.gameObject.tag = MeshMergeManager.editorOnlyTag;
                        break;
                    }
            }
        }

        /// <summary>
        /// Mirrors HandleMergedObject for the same action; the tag cases set the tag to Untagged
        /// whatever it was before merging.
        /// </summary>
        public static void RevertMergedObject(MeshMergeObjectData mergedObjectData)
        {
            switch (mergedObjectData.postMergeAction)
            {
                // Tag as Editor Only
                case PostMergeAction.TagAsEditorOnly:
                    {
                        mergedObjectData.gameObject.tag = MeshMergeManager.untagged;
                        break;
                    }

                // Disable Renderer
                case PostMergeAction.DisableRenderer:
                    {
                        mergedObjectData.meshRenderer.enabled = true;
                        break;
                    }

                // Disable GameObject
                case PostMergeAction.DisableGameObject:
                    {
                        mergedObjectData.gameObject.SetActive(true);
                        break;
                    }

                // Disable GameObject and Tag as Editor Only
                case PostMergeAction.DisableGameObjectAndTagAsEditorOnly:
                    {
                        mergedObjectData.gameObject.SetActive(true);
                        mergedObjectData.gameObject.tag = MeshMergeManager.untagged;
                        break;
                    }
            }
        }
    }
}
