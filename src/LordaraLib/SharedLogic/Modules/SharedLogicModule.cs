namespace LordaraLib.SharedLogic.Modules
{
    // A module of the shared logic: the rules of one part of the player's profile, applied to its state.
    public abstract class SharedLogicModule<TState>
    {
        protected readonly Definitions Defs;

        protected SharedLogicModule(Definitions defs, TState state)
        {
            Defs = defs;
            State = state;
        }

        // The module's part of the profile.
        protected TState State { get; }
    }
}
