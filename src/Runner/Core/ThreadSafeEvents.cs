/*
 * Calls each handler of an event separately: a handler whose target implements ISynchronizeInvoke
 * is queued asynchronously with BeginInvoke on that object's thread, and any other handler runs
 * synchronously on the caller's thread.
 */
using System;
using System.ComponentModel;

namespace Runner.Core
{
    internal static class ThreadSafeEvents
    {
        public static void RaiseEventOnUIThread(Delegate theEvent, Object[] args)
        {
            foreach (Delegate d in theEvent.GetInvocationList())
            {
                ISynchronizeInvoke syncer = d.Target as ISynchronizeInvoke;
                if (syncer == null)
                {
                    d.DynamicInvoke(args);
                }
                else
                {
                    syncer.BeginInvoke(d, args);
                }
            }
        }
    }
}
