using System.Collections.Generic;
using Framework.Containers;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Screens;
using UnityEngine;

/// <summary>
/// Currency pickup that flies from a collector to the HUD. Once the server has confirmed the reward
/// (SetValid), its value is held back from the HUD counters each frame until it lands.
/// </summary>
public class CollectibleBehaviour : MonoBehaviour
{
    /// <summary>
    /// Every active collectible, so DestroyAllCollectible can release them when the map closes.
    /// </summary>
    private static List<CollectibleBehaviour> s_collectibles = new List<CollectibleBehaviour>();

    private eCurrencyType _type;
    private int _value;
    private bool _valid;

    public eCurrencyType Type
    {
        get { return _type; }
        set { _type = value; }
    }

    public int Value
    {
        get { return _value; }
        set { _value = value; }
    }

    public void SetValid()
    {
        _valid = true;
    }

    public static void DestroyAllCollectible()
    {
        // Copied first because releasing disables the object, which removes it from the list.
        foreach (CollectibleBehaviour collectible in new List<CollectibleBehaviour>(s_collectibles))
        {
            Singleton<GameObjectManager>.Instance.Release(collectible.gameObject);
        }
    }

    private void OnEnable()
    {
        // Pooled objects come back unconfirmed.
        _valid = false;
        s_collectibles.Add(this);
    }

    private void OnDisable()
    {
        s_collectibles.Remove(this);
        ScreenControllerHUD.UnregisterCollectible(this);
    }

    private void Update()
    {
        if (_valid)
        {
            ScreenControllerHUD.RegisterCollectible(this);
        }
    }
}
