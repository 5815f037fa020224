// Stand-in for the Unity engine's coroutine and yield types (UnityEngine), written for this project's build; not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
        internal virtual bool KeepWaiting => false;
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { Frame, Scaled, Realtime, EndOfFrame, Instruction }

        internal readonly MonoBehaviour owner;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Wait wait;
        int yieldFrame;
        double until;
        YieldInstruction instruction;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal override bool KeepWaiting => !done;
        internal bool AtEndOfFrame => wait == Wait.EndOfFrame;

        internal bool Ready => wait switch
        {
            Wait.Frame => Time.frameCount > yieldFrame,
            Wait.Scaled => Time.frameCount > yieldFrame && Time.time >= until,
            Wait.Realtime => Time.frameCount > yieldFrame && Time.realtimeSinceStartup >= until,
            Wait.Instruction => !instruction.KeepWaiting,
            _ => false,
        };

        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0)
                {
                    done = true;
                    return;
                }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                yieldFrame = Time.frameCount;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        wait = Wait.Scaled;
                        until = Time.time + w.seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        wait = Wait.Realtime;
                        until = Time.realtimeSinceStartup + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        wait = Wait.EndOfFrame;
                        return;
                    case YieldInstruction y:
                        wait = Wait.Instruction;
                        instruction = y;
                        return;
                    default:
                        wait = Wait.Frame;
                        return;
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unity's WaitForSecondsRealtime is a CustomYieldInstruction with a settable waitTime, but
    /// here it is a plain YieldInstruction with a read-only field.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
