/*
 * Sends each analytics call to every provider in the serialized _providers array, in array order,
 * so game code only talks to this singleton. In Start it opens a session on each provider and
 * applies the serialized dispatch interval. Later calls pass their arguments through unchanged,
 * and each provider's own flags decide whether anything is sent.
 */
using UnityEngine;

namespace Framework.Analytics
{
  public class AppStatsManager : Framework.Utils.Patterns.Singleton<AppStatsManager>
  {
    [SerializeField]
    private IAppStatsProvider[] _providers;
    [SerializeField]
    private int _timeToDispatch = 60;

    public AppStatsManager()
    {
    }


    public override void Awake()
    {
      base.Awake();
    }


    protected void Start()
    {
      // Each provider's session is started before its dispatch time is set.
      foreach(IAppStatsProvider provider in _providers)
      {
        provider.OnStartSession();
        provider.SetDispatchTime(_timeToDispatch);
      }
    }


    public void OnPauseSession()
    {
    }


    public void OnResumeSession()
    {

    }


    public void SetDispatchTime(int seconds)
    {
      foreach (IAppStatsProvider provider in _providers)
      {
        provider.SetDispatchTime(seconds);
      }
    }


    public void NewPage(string name)
    {
      foreach(IAppStatsProvider provider in _providers)
      {
        provider.NewPage(name);
      }
    }


    /// <summary>
    /// label and value are optional, so NewEvent("Shop", "Buy") sends an event with neither.
    /// </summary>
    public void NewEvent(string category, string eventName, string label = null, System.Nullable<float> value = null)
    {
      foreach (IAppStatsProvider provider in _providers)
      {
        provider.NewEvent(category, eventName, label, value);
      }
    }


    public void NewEventBusiness(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
    {
      foreach (IAppStatsProvider provider in _providers)
      {
        provider.NewEventBusiness(currency, amount, itemType, itemId, cartType, receipt, signature);
      }
    }


    public void NewEventResource(AppStatsFlowType flowType, string currency, float amount, string itemType, string itemId)
    {
      foreach (IAppStatsProvider provider in _providers)
      {
        provider.NewEventResource(flowType, currency, amount, itemType, itemId);
      }
    }


    public void NewEventProgression(AppStatsProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score)
    {
      foreach (IAppStatsProvider provider in _providers)
      {
        provider.NewEventProgression(progressionStatus, progression01, progression02, progression03, score);
      }
    }


    public void NewEventError(AppStatsErrorSeverity severity, string message)
    {
      foreach (IAppStatsProvider provider in _providers)
      {
        provider.NewEventError(severity, message);
      }
    }


    /// <summary>
    /// Returns the serialized array itself rather than a copy, so changing its elements changes
    /// which providers later calls reach.
    /// </summary>
    public IAppStatsProvider[] Providers
    {
      get
      {
        return _providers;
      }
    }


    /// <summary>
    /// This property is write-only: setting it does the same as SetDispatchTime and updates no
    /// stored value.
    /// </summary>
    public int TimeToDispatch
    {
      set
      {
        foreach (IAppStatsProvider provider in _providers)
        {
          provider.SetDispatchTime(value);
        }
      }
    }
  }
}
