/*
 * Plain serialized records with no behaviour of their own: MeshMergeBounds puts a Bounds on a
 * scene object, MeshMergeConfig lists materials, and MeshMergeGroupData ties one such bounds
 * component to an array of per-object records holding a renderer, filter, transform, bounds,
 * materials and PostMergeAction.
 */
using System;
using UnityEngine;

// The data the mesh merger works on: merge regions, the materials to merge, and the objects found.
namespace MeshMerge
{
    public enum PostMergeAction
    {
        TagAsEditorOnly,
        DisableRenderer,
        DisableGameObject,
        DisableGameObjectAndTagAsEditorOnly
    }

    public class MeshMergeBounds : MonoBehaviour
    {
        public Bounds bounds;
    }

    public class MeshMergeConfig : ScriptableObject
    {
        /// <summary>
        /// Starts as an empty array, not null, so a new config can be looped over at once.
        /// </summary>
        public Material[] Materials = new Material[0];
    }

    [Serializable]
    public class MeshMergeObjectData
    {
        public MeshRenderer meshRenderer;
        public MeshFilter meshFilter;
        public GameObject gameObject;
        public Transform transform;
        public Bounds bounds;
        public Material[] materials;
        public PostMergeAction postMergeAction;
    }

    [Serializable]
    public class MeshMergeGroupData
    {
        public MeshMergeBounds groupMergeBounds;
        public MeshMergeObjectData[] meshMergeObjects;
    }
}
