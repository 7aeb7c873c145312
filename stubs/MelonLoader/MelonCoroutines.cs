// Stands in for MelonLoader's coroutine runner: a small working replacement of MelonLoader,
// written from the mod's calls. The host ticks it once a frame, after OnUpdate.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MelonLoader
{
    public static class MelonCoroutines
    {
        // Each running coroutine is a stack: a yielded IEnumerator runs nested on top of its parent.
        private static readonly List<Stack<IEnumerator>> Running = new List<Stack<IEnumerator>>();

        public static object Start(IEnumerator routine)
        {
            if (routine == null) return null;
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            Running.Add(stack);
            return routine;
        }

        // host: one step of every coroutine running when the tick began.
        public static void Tick()
        {
            foreach (var stack in Running.ToArray())
            {
                bool alive;
                try { alive = Step(stack); }
                catch (Exception e)
                {
                    new MelonLogger.Instance("MelonLoader").Error("coroutine failed: " + e);
                    alive = false;
                }
                if (!alive) Running.Remove(stack);
            }
        }

        // Runs until the innermost routine yields something other than an IEnumerator. False when done.
        private static bool Step(Stack<IEnumerator> stack)
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                return true;
            }
            return false;
        }
    }
}
