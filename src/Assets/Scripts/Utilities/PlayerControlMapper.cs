/*
 * Defines input-rebinding data assets and a small localisation helper.
 * ControlMapperRebindLocalisationData maps device classes and action names to localisation keys
 * for rebind prompts, column headers and action labels, returning null for anything unmapped.
 * InputActionPreferredBindingData stores a preferred binding entry for each Gameplay action under
 * each device class, and seeds that table in OnValidate when it is empty. LocalizedTextMeshProUI
 * fills a TextMeshPro label from a key in the Interface category when it wakes.
 */
using System;
using System.Collections.Generic;
using RewiredConsts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Action = RewiredConsts.Action;

[CreateAssetMenu( fileName = "ControlMapperRebindLocalisationData.asset", menuName = "Input/Control Mapper Rebind Localisation Data" )]
public class ControlMapperRebindLocalisationData : ScriptableObject
{
    /// <summary>
    /// These are serialized public fields, so values saved in the asset replace these defaults; the
    /// getters below only choose among the fields.
    /// </summary>
    public string KeyboardRebindMessageKey = "Interface/REBIND_KEYBOARDELEMENTASSIGNMENTPOLLINGWINDOWMESSAGE";
    public string MouseRebindMessageKey = "Interface/REBIND_MOUSEELEMENTASSIGNMENTPOLLINGWINDOWMESSAGE";
    public string GamepadRebindMessageKey = "Interface/REBIND_JOYSTICKELEMENTASSIGNMENTPOLLINGWINDOWMESSAGE";

    /// <summary>
    /// Device classes without a case, such as Unknown, get null, so callers must handle a missing
    /// key.
    /// </summary>
    public string GetRebindMessageKey( GameInput.InputDeviceClass inputDevice )
    {
        switch( inputDevice )
        {
            case GameInput.InputDeviceClass.Keyboard:
                return KeyboardRebindMessageKey;
            case GameInput.InputDeviceClass.Mouse:
                return MouseRebindMessageKey;
            case GameInput.InputDeviceClass.Gamepad:
                return GamepadRebindMessageKey;
            default:
                return null;
        }
    }
    
    public string KeyboardAxisOnlyRebindMessageKey = "Interface/REBIND_KEYBOARDELEMENTASSIGNMENTPOLLINGWINDOWMESSAGE_FULLAXISFIELDONLY";
    public string MouseAxisOnlyRebindMessageKey = "Interface/REBIND_MOUSEELEMENTASSIGNMENTPOLLINGWINDOWMESSAGE_FULLAXISFIELDONLY";
    public string GamepadAxisOnlyRebindMessageKey = "Interface/REBIND_JOYSTICKELEMENTASSIGNMENTPOLLINGWINDOWMESSAGE_FULLAXISFIELDONLY";
    
    /// <summary>
    /// Parallel to GetRebindMessageKey but picks the axis-only keys; unmapped devices also get
    /// null.
    /// </summary>
    public string GetAxisOnlyRebindMessageKey( GameInput.InputDeviceClass inputDevice )
    {
        switch( inputDevice )
        {
            case GameInput.InputDeviceClass.Keyboard:
                return KeyboardAxisOnlyRebindMessageKey;
            case GameInput.InputDeviceClass.Mouse:
                return MouseAxisOnlyRebindMessageKey;
            case GameInput.InputDeviceClass.Gamepad:
                return GamepadAxisOnlyRebindMessageKey;
            default:
                return null;
        }
    } 
    
    
    public string ActionsColumnKey = "Interface/REBIND_ACTIONCOLUMNLABEL";
    public string KeyboardColumnKey = "Interface/REBIND_KEYBOARDCOLUMNLABEL";
    public string MouseColumnKey = "Interface/REBIND_MOUSECOLUMNLABEL";
    public string GamepadColumnKey = "Interface/REBIND_CONTROLLERCOLUMNLABEL";
    
    /// <summary>
    /// ActionsColumnKey belongs to no device class and is read directly rather than through this
    /// method.
    /// </summary>
    public string GetColumnKey( GameInput.InputDeviceClass inputDevice )
    {
        switch( inputDevice )
        {
            case GameInput.InputDeviceClass.Keyboard:
                return KeyboardColumnKey;
            case GameInput.InputDeviceClass.Mouse:
                return MouseColumnKey;
            case GameInput.InputDeviceClass.Gamepad:
                return GamepadColumnKey;
            default:
                return null;
        }
    } 
    
    public string ActionJumpKey = "Interface/REBIND_CONTROLS_JUMP";
    public string ActionFireCardKey = "Interface/REBIND_CONTROLS_FIRECARD";
    public string ActionFireCardAltKey = "Interface/REBIND_CONTROLS_USEWEAPON";
    public string ActionAutoAimKey = "Interface/REBIND_CONTROLS_AUTOAIM";
    public string ActionSwapCardKey = "REBIND_CONTROLS_SWAPHELDCARD";
    public string ActionRestartKey = "Interface/REBIND_CONTROLS_RESTART";
    public string ActionMoveKey = "Interface/REBIND_CONTROLS_MOVE";
    public string ActionMoveForwardKey = "Interface/REBIND_CONTROLS_MOVEFORWARD";
    public string ActionMoveBackKey = "Interface/REBIND_CONTROLS_MOVEBACK";
    public string ActionMoveLeftKey = "Interface/REBIND_CONTROLS_MOVELEFT";
    public string ActionMoveRightKey = "Interface/REBIND_CONTROLS_MOVERIGHT";
    public string ActionLookKey = "Interface/REBIND_CONTROLS_MOVELOOK";
    public string ActionLookUpKey = "Interface/REBIND_CONTROLS_LOOKUP";
    public string ActionLookDownKey = "Interface/REBIND_CONTROLS_LOOKDOWN";
    public string ActionLookLeftKey = "Interface/REBIND_CONTROLS_LOOKLEFT";
    public string ActionLookRightKey = "Interface/REBIND_CONTROLS_LOOKRIGHT";
    public string ActionGyroDisable = "Interface/REBIND_CONTROLS_GYRO_PAUSE";


    /// <summary>
    /// Matches exact, case-sensitive action names. Any other name gets null, and the directional
    /// keys are reachable only through GetActionSubBindingKey.
    /// </summary>
    public string GetActionKey( string actionName )
    {
        switch( actionName )
        {
            case "Jump":
                return ActionJumpKey;
            case "Fire Card":
                return ActionFireCardKey;
            case "Fire Card Alt":
                return ActionFireCardAltKey;
            case "Auto Aim":
                return ActionAutoAimKey;
            case "Swap Card":
                return ActionSwapCardKey;
            case "Move":
                return ActionMoveKey;
            case "Look":
                return ActionLookKey;
            case "Restart":
                return ActionRestartKey;
            case "GyroDisable":
                return ActionGyroDisable;
        }

        return null;
    }
    
    /// <summary>
    /// Only indices 1 to 4 of Move and Look resolve, in the order forward/up, back/down, left,
    /// right. Index 0 and every other action give null; e.g. ("Look", 3) gives ActionLookLeftKey,
    /// while ("Jump", 1) gives null.
    /// </summary>
    public string GetActionSubBindingKey( string actionName, int bindingIndex )
    {
        switch( actionName )
        {
            case "Move":
                switch( bindingIndex )
                {
                    case 1: return ActionMoveForwardKey;
                    case 2: return ActionMoveBackKey;
                    case 3: return ActionMoveLeftKey;
                    case 4: return ActionMoveRightKey;
                }
                break;
            case "Look":
                switch( bindingIndex )
                {
                    case 1: return ActionLookUpKey;
                    case 2: return ActionLookDownKey;
                    case 3: return ActionLookLeftKey;
                    case 4: return ActionLookRightKey;
                }
                break;
        }

        return null;
    }
}

/// <summary>
/// Has no setters, so its type and composite flag come only from serialized asset data.
/// </summary>
[System.Serializable]
public class PreferredBindingEntry
{
    [SerializeField]
    private PreferredBindingType _bindingType;
    [SerializeField]
    private bool _isComposite;

    public PreferredBindingType BindingType
    {
        get { return _bindingType; }
    }

    public bool IsComposite
    {
        get { return _isComposite; }
    }

    /// <summary>
    /// Only Axis1D and Axis2D count as compositable; IsComposite is stored independently and is not
    /// checked against this.
    /// </summary>
    public bool IsBindingTypeCompositable()
    {
        return _bindingType == PreferredBindingType.Axis1D || _bindingType == PreferredBindingType.Axis2D;
    }
}

[CreateAssetMenu( fileName = "InputActionPreferredBindingData.asset", menuName = "Input/Input Action Preferred Binding Data" )]
public class InputActionPreferredBindingData : ScriptableObject
{
    /// <summary>
    /// One entry per device class, each listing action names with their preferred binding.
    /// </summary>
    [Serializable]
    public class DeviceClassActionBindingPairs
    {
        public GameInput.InputDeviceClass deviceClass;
        public List<ActionPreferredBindingPair> actionPreferredBindingPairs = new List<ActionPreferredBindingPair>();
    }

    [Serializable]
    public class ActionPreferredBindingPair
    {
        public string                 actionName;
        public PreferredBindingEntry  bindingEntry = new PreferredBindingEntry();

        /// <summary>
        /// The binding entry starts as a new default entry, whose type is the enum's zero value and
        /// whose composite flag is false.
        /// </summary>
        public ActionPreferredBindingPair( string actionName )
        {
            this.actionName = actionName;
        }
    }

    [SerializeField]
    private List<DeviceClassActionBindingPairs>    _bindingData = new List<DeviceClassActionBindingPairs>();

    /// <summary>
    /// Linear search that returns the first match on device class and then action name. With
    /// duplicates, later entries are never reached, and null means no entry exists.
    /// </summary>
    public PreferredBindingEntry GetPreferredBindingEntry( GameInput.InputDeviceClass deviceClass, string actionName )
    {
        foreach( var deviceClassPair in _bindingData )
        {
            if( deviceClassPair.deviceClass == deviceClass )
            {
                foreach( var actionPair in deviceClassPair.actionPreferredBindingPairs )
                {
                    if( actionPair.actionName == actionName )
                    {
                        return actionPair.bindingEntry;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Seeds the table only when it is completely empty, so a partly filled list is never topped up
    /// and later validations keep any edits.
    /// </summary>
    private void OnValidate()
    {
        if( _bindingData.Count == 0 )
        {
            // Every device class except Unknown gets a pair, and each iteration builds a fresh
            // NWControls just to enumerate its actions.
            foreach( GameInput.InputDeviceClass deviceClass in Enum.GetValues( typeof(GameInput.InputDeviceClass) ) )
            {
                if(deviceClass == GameInput.InputDeviceClass.Unknown)
                    continue;
                
                DeviceClassActionBindingPairs pair = new DeviceClassActionBindingPairs();
                pair.deviceClass = deviceClass;

                NWControls actions = new NWControls();

                foreach( UnityEngine.InputSystem.InputAction action in actions )
                {
                    // Only actions in the map named Gameplay are listed; their names become the
                    // strings GetPreferredBindingEntry matches against.
                    if( action.actionMap.name == "Gameplay" )
                    {
                        pair.actionPreferredBindingPairs.Add( new ActionPreferredBindingPair( action.name ) );
                    }
                }
                
                _bindingData.Add( pair );
            }
        }
    }
}


public class LocalizedTextMeshProUI : MonoBehaviour
{
    TMPro.TextMeshProUGUI text;
    
    public string labelLocalizationKey;
    
    void Awake()
    {
        // Needs a TextMeshProUGUI on the same GameObject, since SetText writes to it directly.
        text = gameObject.GetComponent<TMPro.TextMeshProUGUI>();
        SetText();
        
        Debug.LogError( "REPLACE ME  " + gameObject.name );
    }

    void OnDestroy()
    {
    }
    
    void SetText()
    {
        // Prepends the Interface category, so labelLocalizationKey is set without that prefix.
        text.text = I2.Loc.LocalizationManager.GetTranslation( "Interface/" + labelLocalizationKey, true, 0, true, false, null, null, true );
    }
}
