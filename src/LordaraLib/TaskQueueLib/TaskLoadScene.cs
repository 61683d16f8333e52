namespace LordaraLib.TaskQueueLib
{
    // SKELETON
    public class TaskLoadScene : Task
    {
        public TaskLoadScene(string sceneName, bool additive, bool reload = false) { }

        public override void Run() => throw new System.NotImplementedException();
    }
}
