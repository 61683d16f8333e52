namespace LordaraLib.TaskQueueLib
{
    // SKELETON
    public class TaskSetVisibilityByTag : Task
    {
        public TaskSetVisibilityByTag(bool visible, string tag) { }

        public override void Run() => throw new System.NotImplementedException();
    }
}
