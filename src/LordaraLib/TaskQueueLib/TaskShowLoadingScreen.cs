namespace LordaraLib.TaskQueueLib
{
    // SKELETON
    public class TaskShowLoadingScreen : Task
    {
        public TaskShowLoadingScreen(string levelName) { }

        public override void Run() => throw new System.NotImplementedException();
    }
}
