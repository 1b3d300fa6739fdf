// Stand-in for UnityEngine's Camera and CullingGroup, with real perspective and orthographic math
// from the camera's transform over Screen.width/height, plus the render-pipeline camera types.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Unity sizes this from the camera's actual render target, but this stub always multiplies
        /// the viewport rect by Screen.width and Screen.height.
        /// </summary>
        public int scaledPixelWidth => (int)(rect.width * Screen.width);
        public int scaledPixelHeight => (int)(rect.height * Screen.height);
        public float aspect => scaledPixelHeight > 0 ? (float)scaledPixelWidth / scaledPixelHeight : 1f;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        private float HalfHeightAt(float depth)
        {
            return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 offset = position - t.position;
            float depth = Vector3.Dot(offset, t.forward);
            float halfHeight = HalfHeightAt(depth);
            if (Mathf.Abs(halfHeight) < 1e-6f)
            {
                return new Vector3(0.5f, 0.5f, depth);
            }
            float x = Vector3.Dot(offset, t.right) / (halfHeight * aspect);
            float y = Vector3.Dot(offset, t.up) / halfHeight;
            return new Vector3(x * 0.5f + 0.5f, y * 0.5f + 0.5f, depth);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            float halfHeight = HalfHeightAt(position.z);
            float x = (position.x - 0.5f) * 2f * halfHeight * aspect;
            float y = (position.y - 0.5f) * 2f * halfHeight;
            return t.position + t.forward * position.z + t.right * x + t.up * y;
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        private Vector3 ScreenToViewport(Vector3 position)
        {
            Rect r = rect;
            return new Vector3((position.x - r.x * Screen.width) / Mathf.Max(1, scaledPixelWidth),
                (position.y - r.y * Screen.height) / Mathf.Max(1, scaledPixelHeight), position.z);
        }

        internal bool IsInView(Vector3 center, float radius)
        {
            Vector3 v = WorldToViewportPoint(center);
            if (v.z + radius < nearClipPlane || v.z - radius > farClipPlane)
            {
                return false;
            }
            float halfHeight = Mathf.Max(HalfHeightAt(Mathf.Max(v.z, nearClipPlane)), 1e-6f);
            float marginY = radius / (2f * halfHeight);
            float marginX = marginY / aspect;
            return v.x >= -marginX && v.x <= 1f + marginX && v.y >= -marginY && v.y <= 1f + marginY;
        }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad)
        {
            position = pos;
            radius = rad;
        }
    }

    public struct CullingGroupEvent
    {
        public int index { get; }
        public bool isVisible { get; }
        public bool wasVisible { get; }

        public CullingGroupEvent(int index, bool isVisible, bool wasVisible)
        {
            this.index = index;
            this.isVisible = isVisible;
            this.wasVisible = wasVisible;
        }
    }

    public class CullingGroup
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        private BoundingSphere[] _spheres = new BoundingSphere[0];
        private bool[] _visible = new bool[0];
        /// <summary>
        /// Events reach onStateChanged only when SetDistanceReferencePoint runs, and
        /// SetBoundingSpheres updates visibility without raising any. Unity, by contrast, updates
        /// the group every frame as its camera culls and raises events then.
        /// </summary>
        private int _count;
        private float[] _distances = new float[0];
        private Vector3 _referencePoint;

        public bool enabled { get; set; } = true;
        public Camera targetCamera { get; set; }
        public StateChanged onStateChanged;

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            _spheres = array;
            _visible = new bool[array.Length];
            _count = array.Length;
            Refresh(false);
        }

        public void SetBoundingSphereCount(int count) => _count = Mathf.Min(count, _spheres.Length);
        /// <summary>
        /// These distances are stored but never read here, so this stub has no distance bands.
        /// Unity uses them to sort each sphere into a band measured from the reference point.
        /// </summary>
        public void SetBoundingDistances(float[] distances) => _distances = distances;

        public void SetDistanceReferencePoint(Vector3 point)
        {
            _referencePoint = point;
            Refresh(true);
        }

        public bool IsVisible(int index) => _visible[index];

        /// <summary>
        /// Visibility tests only the target camera's view volume through IsInView. Unlike Unity,
        /// this stub never treats a sphere as hidden by other geometry.
        /// </summary>
        private void Refresh(bool notify)
        {
            if (notify && !enabled)
            {
                return;
            }
            bool cameraAlive = targetCamera != null;
            for (int i = 0; i < _count; i++)
            {
                bool now = cameraAlive && targetCamera.IsInView(_spheres[i].position, _spheres[i].radius);
                bool was = _visible[i];
                _visible[i] = now;
                if (notify && now != was && onStateChanged != null)
                {
                    onStateChanged(new CullingGroupEvent(i, now, was));
                }
            }
        }

        public void Dispose()
        {
            onStateChanged = null;
            targetCamera = null;
            _count = 0;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    public class RenderPipelineAsset : ScriptableObject
    {
    }

    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing
        }

        public Antialiasing antialiasingMode = Antialiasing.None;
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public float weight = 1f;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode
    {
        None,
        FastApproximateAntialiasing,
        SubpixelMorphologicalAntiAliasing
    }

    public enum AntialiasingQuality
    {
        Low,
        Medium,
        High
    }

    public enum CameraRenderType
    {
        Base,
        Overlay
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public CameraRenderType renderType { get; set; } = CameraRenderType.Base;
        public AntialiasingMode antialiasing { get; set; } = AntialiasingMode.None;
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
        public bool renderPostProcessing { get; set; }
        public List<Camera> cameraStack { get; } = new List<Camera>();
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            UniversalAdditionalCameraData data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
