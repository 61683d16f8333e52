using System;

namespace LordaraLib.TaskQueueLib
{
    // One step of a TaskQueue: Run does the work and calls OnComplete (or OnFailed) when it is done.
    public abstract class Task
    {
        public Action<Task> OnComplete = t => { };
        public Action<Task> OnFailed = t => { };

        public abstract void Run();
    }
}
