/*
 * Holds a view's close control, a progress view, root objects for the available and collecting
 * states, and ten lists of per-package widgets. The lists cover names, times, costs, buttons,
 * front panels, locked and free buttons, info panels, info buttons and info times. Each list is
 * serialized, starts empty, and is returned by its property without a copy, so readers share and
 * can change it.
 */
using System.Collections.Generic;
using Framework;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unlike the other screen views, this class is declared outside any namespace.
/// </summary>
public class ScreenViewAutocollect : Framework.GUI.ScreenView 
{
    [SerializeField] 	
    private ControlInput _closeButton;

    [SerializeField]	
    private ProgressBehaviourView _progress;

    [SerializeField]	
    private GameObject _rootAvailable;

    [SerializeField]	
    private GameObject _rootCollecting;

    /// <summary>
    /// The property returns this same array, so changes to its elements are visible to every
    /// reader.
    /// </summary>
    [SerializeField]	
    private GameObject[] _rootObjects;

    /// <summary>
    /// The per-package lists are separate. Nothing here ties entry i of one list to entry i of
    /// another or checks that their counts match, so any such pairing depends on inspector order.
    /// </summary>
    [SerializeField]	
    private List<Text> _packageNames = new List<Text>();

    [SerializeField]	
    private List<Text> _packageTimes = new List<Text>();

    [SerializeField]	
    private List<Text> _packageCosts = new List<Text>();

    /// <summary>
    /// Package buttons are ControlInputs, while the locked and free buttons below are plain
    /// GameObjects, whose properties give back objects rather than input controls.
    /// </summary>
    [SerializeField]	
    private List<ControlInput> _packageButtons = new List<ControlInput>();

    [SerializeField]	
    private List<GameObject> _frontPanels = new List<GameObject>();

    [SerializeField]	
    private List<GameObject> _lockedButtons = new List<GameObject>();

    [SerializeField]	
    private List<GameObject> _freeButtons = new List<GameObject>();

    [SerializeField]	
    private List<GameObject> _infoPanels = new List<GameObject>();

    /// <summary>
    /// Info buttons and info times are kept in their own lists, apart from the main package lists
    /// above.
    /// </summary>
    [SerializeField]
    private List<ControlInput> _infoButtons = new List<ControlInput>();

    [SerializeField]
    private List<Text> _infoPackageTimes = new List<Text>();
    
    public GameObject[] RootObjects 
    { 
        get 
        { 
            return _rootObjects; 
        }
    }
    
    public ControlInput CloseButton 
    { 
        get 
        { 
            return _closeButton; 
        } 
    } 

    public List<Text> PackageNames 
    {
        get 
        { 
            return _packageNames; 
        }
    }
    
    public List<Text> PackageTimes 
    {
        get 
        { 
            return _packageTimes; 
        }
    }

    public List<Text> InfoPackageTimes 
    {
        get 
        { 
            return _infoPackageTimes; 
        }
    }
    
    public List<Text> PackageCosts 
    {
        get 
        { 
            return _packageCosts; 
        }
    }
    
    public List<ControlInput> PackageButtons 
    {
        get 
        { 
            return _packageButtons; 
        }
    }
    
    public List<GameObject> LockedButtons 
    {
        get 
        { 
            return _lockedButtons; 
        }
    }

    public List <GameObject> FreeButtons 
    {
        get 
        { 
            return _freeButtons; 
        }
    }
    
    public List<ControlInput> InfoButtons 
    {
        get 
        { 
            return _infoButtons; 
        }
    }

    public List <GameObject> FrontPanels 
    {
        get 
        {
            return _frontPanels; 
        }
    }
    
    public List<GameObject> InfoPanels 
    {
        get 
        {
            return _infoPanels; 
        }
    }
    
    public ProgressBehaviourView Progress 
    {
        get 
        { 
            return _progress; 
        }
    }

    public GameObject RootAvailable 
    {
        get 
        { 
            return _rootAvailable; 
        }
    }
    
    public GameObject RootCollecting 
    {
        get 
        { 
            return _rootCollecting; 
        }
    }
}
