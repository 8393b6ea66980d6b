/*
 * Base for the game's network tasks. BeginTask and UpdateTask pass straight through to
 * NetworkTask, and EndTask adds a map save.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using UnityEngine;

namespace Game.Tasks
{
    public abstract class ZooTask : NetworkTask
    {
        public ZooTask() { }

        /// <summary>
        /// Comienza ZooTask
        /// </summary>
        public override void BeginTask()
        {
            base.BeginTask();
        }

        /// <summary>
        /// Actualizamos el ZooTask
        /// </summary>
        /// <param name="fElapsed"></param>
        public override void UpdateTask(float fElapsed)
        {
            base.UpdateTask(fElapsed);
        }

        /// <summary>
        /// Finalizamos la tarea ZooTask
        /// </summary>
        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);

            // The save runs after the base end step, and only when saving was requested and a
            // BoardBehaviour exists, so a task can end with no board present.
            if(bSave && Singleton<BoardBehaviour>.Instance != null)
                Singleton<BoardBehaviour>.Instance.SaveMap();
        }
    }
}
