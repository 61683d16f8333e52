namespace LordaraLib.TaskQueueLib
{
    // SKELETON
    public class TaskShowBattleResults : Task
    {
        public TaskShowBattleResults() { }

        public override void Run() => throw new System.NotImplementedException();
    }
}
