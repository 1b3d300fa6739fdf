/*
 * Draws a marker over the chase enemy on the UI layer. LateUpdate looks for an EnemyChaser until
 * one exists. After that, each frame it projects the target through the player camera onto the UI
 * camera's orthographic plane, scales the marker with distance and hides it when the target is
 * behind the camera. The chaser's state picks between the chase marker and the wait indicator.
 */
using UnityEngine;

public class ChaseUI : MonoBehaviour
{
    public EnemyChaser chaseTarget;

    public Vector2 chaseUIScaleBounds = new Vector2(0.1f, 1);
    public Vector2 chaseUIScaleBoundsDistance = new Vector2(100, 10);
    
    public Transform chaseUI;
    
    public Renderer chaseUIRenderer;
    public Renderer waitUIRenderer;

    private Material _waitUIMat;

    private Vector3 _chaseUIStartScale;
    
    private void Start()
    {
        _waitUIMat = waitUIRenderer.material;
        
        _chaseUIStartScale = chaseUI.localScale;

        chaseUI.gameObject.SetActive( false );
    }
    
    private void LateUpdate()
    {
        if( chaseTarget != null )
        {
            UpdateChaseUI();
            return;
        }
        
        chaseUI.gameObject.SetActive( false );
        
        // Searches every frame while no chaser exists, keeping the marker hidden meanwhile.
        if( FindObjectOfType<EnemyChaser>() != null )
        {
            chaseTarget = FindObjectOfType<EnemyChaser>();
        }
    }

    private void UpdateChaseUI()
    {
        Vector3 uiTarget;

        // While running, the marker follows the flying avatar rather than the chaser's root.
        if( chaseTarget.GetCurrentChaseState() == EnemyChaser.ChaseState.Running )
        {
            uiTarget = chaseTarget.flyingAvatar.transform.position;
        }
        else
        {
            uiTarget = chaseTarget.transform.position;
        }
        
        chaseUIRenderer.enabled = chaseTarget.GetCurrentChaseState() != EnemyChaser.ChaseState.Waiting &&
                                    chaseTarget.GetCurrentChaseState() != EnemyChaser.ChaseState.OutranPlayer &&
                                    chaseTarget.GetCurrentChaseState() != EnemyChaser.ChaseState.Deactivated;
        
        waitUIRenderer.enabled = chaseTarget.GetCurrentChaseState() == EnemyChaser.ChaseState.Waiting;
                                  
        _waitUIMat.SetFloat( "_Amount", chaseTarget.GetWaitTimerValue() );
        
        // Negative when the target is behind the camera, where the viewport projection mirrors, so
        // the marker is hidden in that case at the end.
        float directionAngle = Vector3.Dot( RM.mechController.playerCamera.transform.forward, (uiTarget - RM.mechController.playerCamera.transform.position ).normalized ); 
        
        Vector3 viewportPos = RM.mechController.playerCamera.PlayerCam.WorldToViewportPoint( uiTarget );

        //	Centre it.
        viewportPos.x -= 0.5f;
        viewportPos.y -= 0.5f;

        //	Scale to projection plane size.
        var projectionPlaneHeight = RM.ui.Cam.orthographicSize * 2;
        // With orthographicSize 5 the plane is 10 high, so viewport y 0.75 becomes 0.25 × 10 = 2.5
        // units up, times the player camera's rect height.
        viewportPos.y *= projectionPlaneHeight * RM.mechController.playerCamera.PlayerCam.rect.height;
        viewportPos.x *= projectionPlaneHeight * RM.ui.Cam.aspect;

        // Keeps the marker's own depth; only x and y follow the target.
        viewportPos.z = chaseUI.localPosition.z;
        
        chaseUI.localPosition = viewportPos;
        
        var dist = Vector3.Distance( RM.mechController.playerCamera.transform.position, uiTarget );
        var perc = Extensions.Lerp( chaseUIScaleBounds, Extensions.InverseLerp(chaseUIScaleBoundsDistance, dist) );
        chaseUI.localScale = _chaseUIStartScale * perc;
        
        chaseUI.gameObject.SetActive( directionAngle >= 0 );
    }
}
