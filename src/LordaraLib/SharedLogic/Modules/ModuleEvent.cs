using System;
using System.Collections.Generic;

namespace LordaraLib.SharedLogic.Modules
{
    // An event of a shared-logic module. Handlers are called in the order they subscribed; Unsubscribe removes a
    // handler equal to the one given (the same method on the same object).
    public abstract class ModuleEventBase<THandler> where THandler : Delegate
    {
        private readonly List<THandler> _handlers = new List<THandler>();

        public void Subscribe(THandler handler)
        {
            _handlers.Add(handler);
        }

        public void Unsubscribe(THandler handler)
        {
            _handlers.Remove(handler);
        }

        // A copy, so a handler may subscribe or unsubscribe while the event runs.
        protected IEnumerable<THandler> Handlers => _handlers.ToArray();
    }

    public class ModuleEvent : ModuleEventBase<Action>
    {
        internal void Invoke()
        {
            foreach (var handler in Handlers) handler();
        }
    }

    public class ModuleEvent<T> : ModuleEventBase<Action<T>>
    {
        internal void Invoke(T arg)
        {
            foreach (var handler in Handlers) handler(arg);
        }
    }

    public class ModuleEvent<T1, T2> : ModuleEventBase<Action<T1, T2>>
    {
        internal void Invoke(T1 arg1, T2 arg2)
        {
            foreach (var handler in Handlers) handler(arg1, arg2);
        }
    }

    public class ModuleEvent<T1, T2, T3> : ModuleEventBase<Action<T1, T2, T3>>
    {
        internal void Invoke(T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var handler in Handlers) handler(arg1, arg2, arg3);
        }
    }
}
