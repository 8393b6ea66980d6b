/*
 * Empty component marked to run in edit mode as well as play mode.
 */
using Framework;
using UnityEngine;


namespace Framework.GUI
{
    [ExecuteInEditMode()]
    public class BootMainScene : MonoBehaviour
    {
    }
}
