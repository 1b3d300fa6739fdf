/*
 * Places its transform at one of nine viewport anchor points of a chosen camera, in edit mode as
 * well as play mode. SetAnchorPosition turns the Position into a viewport point. In play mode it
 * can pull that point's x toward screen centre and shrink the object on narrow cameras, then it
 * converts the point to world space.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AxKUIAnchor : MonoBehaviour
{
    public Space         depthSpace;
    public Position      anchorPosition     = Position.MiddleCenter;
    public float         depth              = 1;
    /// <summary>
    /// Any value of zero or above turns on the horizontal clamp below; the number itself is not
    /// otherwise read.
    /// </summary>
    public float         maxScreenSpaceDistanceFromCenterX = -1;
    private Vector3      anchorPos;
    public bool          debug;
    /// <summary>
    /// Base for the narrow-camera shrink, so repeated calls never compound the scale.
    /// </summary>
    private Vector3      m_defaultScale;
    public Camera        cam;
    
    private void Awake()
    {
        m_defaultScale = transform.localScale;
    }

    public void SetAnchorPosition( Position newPos )
    {
        // With no camera the call returns before touching the transform.
        if( cam == null )
            return;
        
        Vector3 pos = Vector3.zero;
        
        switch( newPos )
        {
            case Position.UpperLeft:
                pos = new Vector3( 0, 1, depth );
                break;
            case Position.UpperCenter:
                pos = new Vector3( 0.5f, 1, depth );
                break;
            case Position.UpperRight:
                pos = new Vector3( 1, 1, depth );
                break;
            case Position.MiddleLeft:
                pos = new Vector3( 0, 0.5f, depth );
                break;
            case Position.MiddleCenter:
                pos = new Vector3( 0.5f, 0.5f, depth );
                break;
            case Position.MiddleRight:
                pos = new Vector3( 1, 0.5f, depth );
                break;
            case Position.BottomLeft:
                pos = new Vector3( 0, 0, depth );
                break;
            case Position.BottomCenter:
                pos = new Vector3( 0.5f, 0, depth );
                break;
            case Position.BottomRight:
                pos = new Vector3( 1, 0, depth );
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        anchorPos = pos;
        
        if( maxScreenSpaceDistanceFromCenterX >= 0 && Application.isPlaying )
        {
            // Pixel offset from screen centre: UpperLeft on a 1920-wide screen gives -960.
            float screenSpaceX = anchorPos.x * Screen.width;
            screenSpaceX -= Screen.width * 0.5f;

            float maxScreenAspect = 1.77777777f;
            float currentScreenAspect = (float)Screen.width / Screen.height;
            float targetAspect = maxScreenAspect / currentScreenAspect;

            // Cameras narrower than 1.5 scale from 15% at aspect 0.25 up to full size; e.g. aspect
            // 0.875 gives InverseLerp 0.5 and a 0.575 scale.
            if( cam.scaledPixelWidth / (float)cam.scaledPixelHeight < 1.5f )
            {
                float camAspect = (float)cam.scaledPixelWidth / cam.scaledPixelHeight;
                float perc = Mathf.Lerp( 0.15f, 1, Mathf.InverseLerp( 0.25f, 1.5f, camAspect ) );
                transform.localScale = m_defaultScale * perc;
            }
            else
            {
                transform.localScale = m_defaultScale;
            }

            if( targetAspect > 1 )
            {
                targetAspect = 1;
            }
            
            // Only screens wider than about 2.54:1 get a limit. For example, targetAspect 0.5
            // becomes 0.65, so on 1920 pixels the anchor stays within 624 of centre and UpperLeft
            // lands at viewport x 0.175.
            if( targetAspect < 0.7f )
            {
                targetAspect = Mathf.Clamp( targetAspect * 1.3f, 0.5f, 1 );
            }
            else
            {
                targetAspect = 1;
            }

            float horMax = Mathf.Clamp( Screen.width * 0.5f * targetAspect, 0, Screen.width * 0.5f );

            if( screenSpaceX < 0 )
            {
                screenSpaceX = Mathf.Clamp( screenSpaceX, -horMax, 0 );
            }
            else if( screenSpaceX > 0 )
            {
                screenSpaceX = Mathf.Clamp( screenSpaceX, 0, horMax );
            }

            anchorPos.x = ( screenSpaceX + Screen.width * 0.5f ) / Screen.width;
        }
        
        
        if( depthSpace == Space.Absolute )
            transform.position = cam.ViewportToWorldPoint( anchorPos );
        else
        if( depthSpace == Space.Relative )
        {
            // Relative mode uses the current world z as the camera distance, then overwrites only
            // the local z with depth, so depth is measured in the parent's space.
            anchorPos = new Vector3( anchorPos.x, anchorPos.y, transform.position.z );
            transform.position = cam.ViewportToWorldPoint( anchorPos );
            pos = transform.localPosition;
            pos.z = depth;
            transform.localPosition = pos;
        }
            
    }

    public enum Position
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    };

    public enum Space
    {
        Relative,
        Absolute
    };

    /// <summary>
    /// Both Update and OnRenderObject reapply the anchor, so with ExecuteInEditMode it also
    /// refreshes in the editor.
    /// </summary>
    void Update()
    {
        SetAnchorPosition( anchorPosition );
    }

    void OnRenderObject()
    {
        SetAnchorPosition( anchorPosition );
    }
}
