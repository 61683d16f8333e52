// Stand-in for UnityEngine.AsyncOperation: a scene load or unload that is done at the end of the frame it was asked in.
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed = operation => { };

        internal void Complete()
        {
            isDone = true;
            completed(this);
        }
    }
}
