// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage, Text) and
// GraphicRaycaster: they keep their values, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        private CanvasRenderer _canvasRenderer;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        private static Material s_defaultGraphicMaterial;

        public static Material defaultGraphicMaterial => s_defaultGraphicMaterial ??= new Material { name = "Default UI Material" };

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public RectTransform rectTransform => GetComponent<RectTransform>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (_canvasRenderer == null)
                {
                    _canvasRenderer = GetComponent<CanvasRenderer>();
                    if (_canvasRenderer == null)
                    {
                        _canvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                    }
                }
                return _canvasRenderer;
            }
        }

        // The fade is applied at once; the tint lives on the CanvasRenderer as in the engine.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            Color current = canvasRenderer.GetColor();
            if (!useAlpha)
            {
                targetColor.a = current.a;
            }
            canvasRenderer.SetColor(targetColor);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private bool m_PreserveAspect;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    /// <summary>
    /// Finds no graphics in this stub, while Unity's raycaster returns the graphics under a
    /// pointer.
    /// </summary>
    public class GraphicRaycaster : BaseRaycaster { }
}
