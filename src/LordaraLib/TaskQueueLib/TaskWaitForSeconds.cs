namespace LordaraLib.TaskQueueLib
{
    // SKELETON
    public class TaskWaitForSeconds : Task
    {
        public TaskWaitForSeconds(float seconds) { }

        public override void Run() => throw new System.NotImplementedException();
    }
}
