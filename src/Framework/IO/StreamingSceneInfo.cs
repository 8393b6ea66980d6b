/*
 * Tracks one additively loaded scene and how many requests share its contents. LoadAsync starts
 * the Unity load for the first waiting request and subscribes callbacks. When its AsyncOperation
 * is done, the caller must call CallOnLoad, which moves the scene content under Root, sets the
 * count, fires the load callbacks and unloads the Unity scene. Each Unload then releases one
 * reference, and the last one fires the unload callbacks and destroys the moved objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Framework.IO
{
  public class StreamingSceneInfo
  {
    private string  _name;
    private GameObject _root;

    private List<GameObject> _sceneRoots;

    private int             _refCount;
    private AsyncOperation  _state;
    private int             _handle;
    /// <summary>
    /// Counts LoadAsync calls made while the count is zero; CallOnLoad turns them into references.
    /// </summary>
    private int             _pendingLoads;

    public event            StreamingTypes.OnLoad OnLoadEvent;
    public event            StreamingTypes.OnUnload OnUnloadEvent;

    public StreamingSceneInfo(string name, GameObject root, int handle)
    {
      _handle  = handle;
      _name    = name;
      _refCount = 0;

      // The owner root that contains scene
      _root     = root;
      _state    = null;
    }

    public string Name
    {
      get{ return _name; }
      set{ _name = value; }
    }
    public int Handle
    {
      get { return _handle; }
      set { _handle = value; }
    }
    public GameObject Root
    {
      get { return _root; }
      set { _root = value; }
    }
    public int RefCount
    {
      get { return _refCount; }
      protected set { _refCount = value; }
    }
    public AsyncOperation State
    {
      get { return _state;}
      set { _state = value; }
    }

    /// <summary>
    /// Starts a load only while the count is zero and no load is pending, and returns true. While a
    /// load is pending the callback waits for it and false is returned. Otherwise it calls back at
    /// once with the existing objects and returns false.
    /// </summary>
    public bool LoadAsync(StreamingTypes.OnLoad callback)
    {
      if (_refCount == 0)
      {
        if (_pendingLoads++ == 0)
        {
          State = SceneManager.LoadSceneAsync(Name, LoadSceneMode.Additive);
        }

        if (callback != null)
        {
          OnLoadEvent += callback;
        }
        return _pendingLoads == 1;
      }
      else if (callback != null)
      {
        // Trigger it immediately
        callback(_handle, _sceneRoots);
      }
      return false; 
    }
    public void Unload(StreamingTypes.OnUnload callback)
    {
      if (_refCount > 0)
      {
        if (callback != null)
        {
          OnUnloadEvent += callback;
        }
        // Callbacks added while other references remain stay subscribed until the last release
        // fires them.
        _refCount--;

        if (_refCount == 0)
        {
          if (OnUnloadEvent != null)
          {
            OnUnloadEvent(Name, _handle);
            // Remove all events
            foreach (StreamingTypes.OnUnload onUnloadCallback in OnUnloadEvent.GetInvocationList())
            {
              OnUnloadEvent -= onUnloadCallback;
            } 
          }

          if (_sceneRoots != null)
          {
            for (int index = 0; index < _sceneRoots.Count; ++index)
            {
              UnityEngine.Object.Destroy(_sceneRoots[index]);
            }
            _sceneRoots.Clear();
          }
        }
      }
    }
    public void CallOnLoad()
    {
      if (_refCount == 0)
      {
        _sceneRoots = RegisterObjects();
      }
      // Each waiting request becomes a reference, so two LoadAsync calls before completion give
      // _pendingLoads 2 and refCount 2, while a call with none waiting still adds 1.
      _refCount += Math.Max(1, _pendingLoads);
      _pendingLoads = 0;

      if (OnLoadEvent != null)
      {
        // Handlers run once and are then detached, so a later load starts with an empty event.
        OnLoadEvent(_handle, _sceneRoots);
        // Remove all events
        foreach (StreamingTypes.OnLoad onLoadCallback in OnLoadEvent.GetInvocationList())
        {
          OnLoadEvent -= onLoadCallback;
        } 
      }
      // On a first load the content has already been reparented under Root, so unloading the scene
      // does not take those objects with it.
      SceneManager.UnloadScene(Name);
    }
    protected List<GameObject> RegisterObjects()
    {
      List<GameObject> sceneRoots = new List<GameObject>();

      GameObject sceneObject = GameObject.Find("Objects");
      // GetChild(0) is taken each time because SetParent removes that child from the container, so
      // childCount shrinks until the loop ends.
      while (sceneObject.transform.childCount > 0)
      {
        GameObject child = sceneObject.transform.GetChild(0).gameObject;
        child.transform.SetParent(Root.transform);
        sceneRoots.Add(child);
      }
      UnityEngine.Object.Destroy(sceneObject);
      return sceneRoots;
    }
  }
}
