/*
 * Abstract MonoBehaviour base for every analytics backend, so providers can sit on GameObjects and
 * be listed in the manager's inspector array. It holds two serialized switches that subclasses
 * check before sending. It also declares the session, dispatch and event methods that each backend
 * must implement.
 */
using UnityEngine;

namespace Framework.Analytics
{
  public abstract class IAppStatsProvider : MonoBehaviour
  {
    [SerializeField]
    private bool _enablePageEvents;
    [SerializeField]
    private bool _enableEvents;


    public bool EnablePageEvents
    {
      get { return _enablePageEvents; }
      set { _enablePageEvents = value; }
    }

    public bool EnableEvents
    {
      get { return _enableEvents; }
      set { _enableEvents = value; }
    }


    public abstract void OnStartSession();
    public abstract void OnEndSession();
    public abstract void SetDispatchTime(int seconds);
    public abstract void NewPage(string name);
    public abstract void NewEvent(string category, string eventName, string label, System.Nullable<float> value);
    public abstract void NewEventBusiness(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature);
    public abstract void NewEventResource(AppStatsFlowType flowType, string currency, float amount, string itemType, string itemId);
    public abstract void NewEventProgression(AppStatsProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score);
    public abstract void NewEventError(AppStatsErrorSeverity severity, string message);
  }
}
