/*
 * Load callbacks get the handle and moved root objects; unload callbacks get the name and handle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework.IO
{
  public class StreamingTypes
  {
    public delegate void OnLoad(int handle, List<GameObject> root);
    public delegate void OnUnload(string instanceName, int handle);
  }
}
