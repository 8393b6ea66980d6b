using System;

namespace Framework.Utils.Tasks {

    /// <summary>
    /// Passed to OnTaskEnded; the concrete type comes from GetResultType.
    /// </summary>
    public class TaskResult {

        public enum ResultType {
            OK = 0
        }

        public bool IsOK;
        public int ResultCode;

        public TaskResult() {
        }
    }

    public abstract class ITask {

        /// <summary>
        /// Set by subclasses; TaskManager ends and drops the task once IsFinished returns true.
        /// </summary>
        protected bool _bIsFinished;

        /// <summary>
        /// Event to be executed when a task ends
        /// </summary>
        /// <param name="result">Task end result</param>
        public delegate void OnTaskEndedDelegate(TaskResult result);

        /// <summary>
        /// Called when task ends
        /// </summary>
        public event OnTaskEndedDelegate OnTaskEnded;

        float _taskTime;

        /// <summary>
        /// Time in the task
        /// </summary>
        public float TaskTime
        {
            get { return _taskTime; }
            protected set { _taskTime = value; }
        }

        /// <summary>
        /// Task result
        /// </summary>
        protected TaskResult _result = new TaskResult();

        /// <summary>
        /// Task constructor
        /// </summary>
        public ITask() {
            // Runs in the base constructor, so the GetResultType override is called before the
            // subclass constructor body. The type needs a public parameterless constructor and
            // must derive from TaskResult, or `as` gives null.
            _result = Activator.CreateInstance(GetResultType()) as TaskResult;
        }

        /// <summary>
        /// Begin task (called when the task is added)
        /// </summary>
        public abstract void BeginTask();

        /// <summary>
        /// Update the task
        /// </summary>
        /// <param name="fElapsed">Elapsed time to update</param>
        public virtual void UpdateTask(float fElapsed) {
            // TaskTime grows only until the task finishes, and only when an override calls
            // base.UpdateTask; DownloadAssetBundleTask does not.
            if (!_bIsFinished) {
                // Update run time
                _taskTime += fElapsed;
            }
        }

        /// <summary>
        /// End the task
        /// </summary>
        /// <param name="bSave">Save the end result</param>
        public virtual void EndTask(bool bSave = true) {
            if (OnTaskEnded != null) {
                OnTaskEnded(_result);
            }
        }

        /// <summary>
        /// Gets the finish value
        /// </summary>
        /// <returns>Returns if the task is finished</returns>
        public virtual bool IsFinished() {
            return _bIsFinished;
        }

        /// <summary>
        /// Return result type
        /// </summary>
        protected abstract Type GetResultType();
    }

}
