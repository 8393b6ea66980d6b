using System.Collections.Generic;
using UnityEngine;
using Framework.Utils.Patterns;

namespace Framework.Utils.Tasks {
	/// <summary>
	/// Manages all tasks (ITask)
	/// </summary>
	class TaskManager:Singleton<TaskManager> {

		List<ITask> _pendingTasks = new List<ITask>();
		List<ITask> _runningTasks = new List<ITask>();

        private void Update() {
            this.UpdatePendingTasks();
            this.UpdateRunningTasks(Time.deltaTime);
        }

		/// <summary>
		/// Add a ITask to the execution queue
		/// </summary>
		/// <param name="newTask">Task created</param>
        public void AddTask(ITask newTask) {
            _pendingTasks.Add(newTask);
        }

		/// <summary>
		/// Tasks added during a frame begin at the next Update, before any running task updates. A
		/// copy is iterated because removing from _pendingTasks inside its own foreach would throw.
		/// </summary>
		private void UpdatePendingTasks() {

			List<ITask> startedTasks = new List<ITask>();

			// Initializes pending tasks and fill the remove task list
			foreach(var pendingTask in _pendingTasks) {
				startedTasks.Add(pendingTask);
				// Add task to running task list
				_runningTasks.Add(pendingTask);
			}

			// Remove tasks from pending
			foreach(var startedTask in startedTasks) {
				startedTask.BeginTask();
				_pendingTasks.Remove(startedTask);
			}
		}

		// Updates all running tasks
		private void UpdateRunningTasks(float fElapsed) {
			// Runs backwards so RemoveAt does not shift tasks not yet visited. A task that
			// finishes during UpdateTask is ended on the following frame.
			for(int i = _runningTasks.Count - 1; i >= 0; i--) {
				ITask task = _runningTasks[i];
				if(task.IsFinished()) {
					_runningTasks.RemoveAt(i);
					task.EndTask(true);
				} else {
					task.UpdateTask(fElapsed);
				}
			}
		}
	}


}
