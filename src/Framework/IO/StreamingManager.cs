/*
 * Queues additive scene loads under integer handles, starts them one at a time from Update, and
 * tracks them until they finish and can be unloaded. LoadAsync only records a request, so Update
 * must run each frame. Update moves the oldest request into the pending set, polls its
 * AsyncOperation and, when it is done, moves it to the loaded list and fires its load callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Framework.IO
{
  public class StreamingManager
  {
    /// <summary>
    /// _scenes holds finished scenes that Unload can release, _loadScenes is the first-in-first-out
    /// queue of requests with their callbacks, and _pendingScenes holds the load in flight, keyed
    /// by scene name.
    /// </summary>
    private List<StreamingSceneInfo>                _scenes;
    private List<KeyValuePair<StreamingSceneInfo, StreamingTypes.OnLoad>>   _loadScenes;
    private Dictionary<string, StreamingSceneInfo>  _pendingScenes;
    private List<string>                            _removedScenes;
    
    private int  _sceneHandle;

    public StreamingManager()
    {
      _loadScenes     = new List<KeyValuePair<StreamingSceneInfo, StreamingTypes.OnLoad>>();
      _scenes         = new List<StreamingSceneInfo>();
      _pendingScenes  = new Dictionary<string, StreamingSceneInfo>();
      _removedScenes  = new List<string>();
      
      _sceneHandle    = 0;
    }

    public int LoadAsync(string sceneName, GameObject root, StreamingTypes.OnLoad callback)
    {
      // Pre-increment makes the first handle 1.
      int handle = ++_sceneHandle;
      StreamingSceneInfo sceneInfo = new StreamingSceneInfo(sceneName, root, handle);
      _loadScenes.Add(new KeyValuePair<StreamingSceneInfo, StreamingTypes.OnLoad>(sceneInfo, callback));
      return handle;
    }
    public void Unload(int handle, StreamingTypes.OnUnload callback)
    {
      // A handle that is still queued or pending is not in _scenes yet, so it is ignored here and
      // its callback never runs.
      for (int index = 0; index < _scenes.Count; ++index)
      {
        StreamingSceneInfo scene = _scenes[index];
        if (scene.Handle == handle)
        {
          _scenes.RemoveAt(index);
          scene.Unload(callback);
          break;
        }
      } 
    }
    public void Update()
    {
      // A new load starts only when nothing is pending, so one scene loads at a time, in the
      // order they were asked for.
      if (_loadScenes.Count > 0 && _pendingScenes.Count == 0)
      {
        int index = 0;
        // The break makes this loop run once, taking only the head of the queue at index 0.
        while (index >= 0) 
        {
          KeyValuePair<StreamingSceneInfo, StreamingTypes.OnLoad> scene = _loadScenes[index];
          scene.Key.LoadAsync(scene.Value);
          _pendingScenes.Add(scene.Key.Name, scene.Key);
          // Remove from loading queue
          _loadScenes.RemoveAt(index);
          break;
        }
      }  

      if (_pendingScenes.Count > 0)
      {
        foreach (KeyValuePair<string, StreamingSceneInfo> pair in _pendingScenes)
        {
          StreamingSceneInfo scene = pair.Value;
          AsyncOperation state = scene.State;
          if (state != null && state.isDone)
          {
            _removedScenes.Add(scene.Name);
          }
        }

        // Finished names are collected above and removed here because changing the dictionary
        // inside that foreach would throw.
        for (int index = 0; index < _removedScenes.Count; ++index)
        {
          string sceneName = _removedScenes[index];
          StreamingSceneInfo pendingScene;
          if (_pendingScenes.TryGetValue(sceneName, out pendingScene))
          {
            _scenes.Add(pendingScene);
            pendingScene.CallOnLoad();
          }
          _pendingScenes.Remove(sceneName);
        }
        _removedScenes.Clear();
      }
    } 
    /// <summary>
    /// Reports progress only for the load in flight; a queued or finished handle returns false and
    /// leaves progress unchanged.
    /// </summary>
    public bool GetProgress(int handle, ref float progress)
    {
      foreach (KeyValuePair<string, StreamingSceneInfo> pair in _pendingScenes)
      {
        StreamingSceneInfo scene = pair.Value;
        if (scene.Handle == handle)
        {
          progress = scene.State.progress;
          return true;
        }
      }
      return false;
    }
  }
}
