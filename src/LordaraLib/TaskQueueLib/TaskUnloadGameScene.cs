namespace LordaraLib.TaskQueueLib
{
    // SKELETON
    public class TaskUnloadGameScene : Task
    {
        public TaskUnloadGameScene() { }

        public override void Run() => throw new System.NotImplementedException();
    }
}
