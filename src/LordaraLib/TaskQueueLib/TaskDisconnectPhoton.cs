namespace LordaraLib.TaskQueueLib
{
    // SKELETON
    public class TaskDisconnectPhoton : Task
    {
        public TaskDisconnectPhoton() { }

        public override void Run() => throw new System.NotImplementedException();
    }
}
