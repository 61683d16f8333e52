using System.Collections.Generic;
using UnityEngine;

namespace LordaraLib.TaskQueueLib
{
    // Runs its tasks one after another, each when the one before completes; a failed task stops the queue.
    public class TaskQueue
    {
        private readonly Queue<Task> _tasks = new Queue<Task>();

        public System.Action OnQueueComplete = () => { };

        public void AddTask(Task task)
        {
            _tasks.Enqueue(task);
        }

        public void RunQueue()
        {
            if (_tasks.Count == 0)
            {
                OnQueueComplete();
                return;
            }

            var task = _tasks.Dequeue();
            task.OnComplete = t => RunQueue();
            task.OnFailed = t => Debug.LogError("Task " + t.GetType().Name + " failed; the queue stops");
            task.Run();
        }
    }
}
