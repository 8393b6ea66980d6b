using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Animal feed panel view.
/// </summary>
public class AnimalFeedPanelView : MonoBehaviour 
{
    #region Var/
    [SerializeField]
    private Text _animalName;

    [SerializeField]
    private Text _animalLevel;

    [SerializeField]
    private Text _feedCost;

    [SerializeField]
    private Text _animalLevelState;

    [SerializeField]
    private Image _levelBar;

    [SerializeField]
    private Text _level;

    #endregion

    #region Property

    /// <summary>
    /// Gets the name of the animal.
    /// </summary>
    /// <value>The name of the animal.</value>
    public Text AnimalName
    {
        // Read-only accessors expose the serialized UI fields so a presenter can fill them in.
        get
        {
            return _animalName;
        }        
    }

    /// <summary>
    /// Gets the animal level.
    /// </summary>
    /// <value>The animal level.</value>
    public Text AnimalLevel
    {
        get
        {
            return _animalLevel;
        }
    }

    /// <summary>
    /// Gets the feed cost.
    /// </summary>
    /// <value>The feed cost.</value>
    public Text FeedCost
    {
        get
        {
            return _feedCost;
        }
    }

    /// <summary>
    /// Gets the state of the level.
    /// </summary>
    /// <value>The state of the level.</value>
    public Text LevelState
    {
        get
        {
            return _animalLevelState;
        }
    }

    /// <summary>
    /// Gets the fill bar.
    /// </summary>
    /// <value>The fill bar.</value>
    public Image FillBar
    {
        // Fill bar image for the level progress; the view itself never sets its fill amount.
        get
        {
            return _levelBar;
        }
    }

    /// <summary>
    /// Gets the level.
    /// </summary>
    /// <value>The level.</value>
    public Text Level
    {
        get
        {
            return _level;
        }
    }
    #endregion
}
