namespace LordaraLib.TaskQueueLib
{
    // SKELETON
    public class TaskWaitForPlayerSpawn : Task
    {
        public TaskWaitForPlayerSpawn() { }

        public override void Run() => throw new System.NotImplementedException();
    }
}
