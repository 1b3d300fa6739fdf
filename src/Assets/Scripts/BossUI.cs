/*
 * Shows a boss health bar driven by three springs: fill, flash and a positional shake. Start
 * builds eight crystal icons from a template, records the bar's rest position and hides the bar.
 * While active with a boss set, each frame writes the springs to the bar material and holder. Any
 * health change retargets the fill, flashes the bar and knocks it down, and the bar hides itself
 * once the boss dies.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class BossUI : MonoBehaviour
{
    public Transform barHolder;
    Vector3 _barHolderStartPosition;
    
    public Renderer avatarRenderer;
    Material _avatarMat;
    
    private Enemy _currentBossEnemy = null;
    private int _lastEnemyHealth = 0;
    
    public Renderer barRenderer;
    Material _barMat;
    
    public TMPro.TextMeshPro nameText;
    
    public Transform crystalDisplayHolder;
    public GameObject crystalUITemplate;
    private GameObject[] _crystalUIList;
    private const int CRYSTALS_MAX = 8;

    SpringFloat _barSpring = new SpringFloat( 28, 1, 1, 1 );
    SpringFloat _flashSpring = new SpringFloat( 25, 1, 0, 0 );
    SpringVector3 _shakeSpring = new SpringVector3(30,0.6f, Vector3.zero,Vector3.zero ); 
    Vector3 _shakeDir = new Vector3( 0, -0.2f, 0 );
    
    private void Start()
    {
        _crystalUIList = new GameObject[CRYSTALS_MAX];

        for( int i = 0; i < _crystalUIList.Length; i++ )
        {
            // Slot 0 is the template itself; the other seven are clones placed under the
            // template's parent at its scale.
            if( i > 0 )
            {
                _crystalUIList[i] = Instantiate( crystalUITemplate, Vector3.zero, Quaternion.identity );
                _crystalUIList[i].transform.SetParent( crystalUITemplate.transform.parent );
                _crystalUIList[i].transform.localScale = crystalUITemplate.transform.localScale;
            }
            else
            {
                _crystalUIList[i] = crystalUITemplate;
            }
        }
        
        SetCrystalUICount(0);
        
        _barMat = barRenderer.material;
        
        _barHolderStartPosition = barHolder.localPosition;
        
        _shakeSpring.TargetValue = _barHolderStartPosition;
        // The current position starts three units above the target so the bar has somewhere to
        // fall from on first show.
        _shakeSpring.CurrentPos = _barHolderStartPosition + Vector3.up * 3;
        
        SetActive( false, false );
    }
    
    public void SetCrystalUICount( int count )
    {
        for( int i = 0; i < _crystalUIList.Length; i++ )
        {
            _crystalUIList[i].SetActive( i < count );
        }
    }
    
    private bool isActive = false;

    void Update()
    {
        if( isActive && _currentBossEnemy != null )
        {
            _barSpring.Update();
            _flashSpring.Update();
            _shakeSpring.Update();
            
            SetFlashAmount( _flashSpring.CurrentValue );
            SetBarAmount( _barSpring.CurrentValue );

            barHolder.localPosition = _shakeSpring.CurrentPos;
            
            // Any change, heal or hit, triggers the shake and flash; the fill target is the health
            // fraction, e.g. 30 of 120 gives 0.25.
            if( _currentBossEnemy.CurrentHealth != _lastEnemyHealth )
            {
                _barSpring.TargetValue = (float)_currentBossEnemy.CurrentHealth / (float)_currentBossEnemy.maxHealth;
                
                Shake();
                FlashBar();
            }

            // Since this starts at 0, a boss with nonzero health counts as changed on its first
            // active frame.
            _lastEnemyHealth = _currentBossEnemy.CurrentHealth;

            if( _currentBossEnemy.GetIsAlive() == false )
            {
                // animate is ignored when hiding; it only affects showing.
                SetActive( false, true );
            }
            
            SetCrystalUICount( RM.bossEncounter.GetActiveCrystalCount() );
        }
    }

    public void Test()
    {
        _currentBossEnemy = FindObjectOfType<Enemy>();
        SetEnemy( _currentBossEnemy );
        SetActive( true, true );
    }
    
    public void SetEnemy( Enemy newEnemy )
    {
        _currentBossEnemy = newEnemy;
    }

    public void SetActive( bool active, bool animate )
    {
        isActive = active;
        
        if( active )
        {
            if( animate )
            {
                _shakeSpring.CurrentPos = _barHolderStartPosition + Vector3.up * 3;
            }
                
            
            barHolder.gameObject.SetActive(true);
        }
        else
        {
            barHolder.gameObject.SetActive( false );
        }
    }
    
    
    
    private void Shake()
    {
        // Pushes the current position 0.2 down without touching the target, so hits in quick
        // succession stack.
        _shakeSpring.CurrentPos += _shakeDir;
    }

    private void SetFlashAmount( float t )
    {
        _barMat.SetFloat( "_FlashAmount", t );
    }
    
    private void SetBarAmount( float t ) 
    {
        // The fill level goes to the material's _Cutoff, leaving the shader to turn 0 to 1 into
        // the visible bar.
        _barMat.SetFloat( "_Cutoff", t );
    }

    private void FlashBar()
    {
        _flashSpring.CurrentValue = 1;
    }

    

    
}
