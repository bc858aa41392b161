/*
 * Records reversible edits as steps of paired do and undo actions, held on an undo stack and a
 * redo stack. RunAndRegisterUndoAction runs an action, then either adds the pair to the open
 * transaction's step or pushes it as a step of its own. Nested begin and end calls share one step,
 * which is pushed when the outermost ends if it holds any pair. Undo runs a step's undo actions in
 * reverse and moves the step to the redo stack, and Redo does the reverse. Registrations made
 * while replaying run but are not recorded.
 */
using System;
using System.Collections.Generic;

namespace ELLEDEX.Business.Undo
{
    /// <summary>
    /// 撤销管理：每一步由若干（执行, 撤销）动作组成；事务内登记的动作合为一步。
    /// </summary>
    public class MMUndoManager
    {
        private class UndoStep
        {
            public readonly List<Action> Redos = new List<Action>();
            public readonly List<Action> Undos = new List<Action>();
        }

        private readonly Stack<UndoStep> undoSteps = new Stack<UndoStep>();
        private readonly Stack<UndoStep> redoSteps = new Stack<UndoStep>();
        private UndoStep transactionStep;
        private int transactionDepth;
        /// <summary>
        /// Set only inside Replay; while it is true, registered actions run but add no step.
        /// </summary>
        private bool isReplaying;

        /// <summary>
        /// 撤销/重做状态变化
        /// </summary>
        public event Action<MMUndoManager> ReflushUndoState;

        public bool isInTransection => transactionDepth > 0;

        /// <summary>
        /// 执行 action 并登记对应的 undoAction；撤销/重做过程中只执行不登记。
        /// </summary>
        public void RunAndRegisterUndoAction(Action action, Action undoAction)
        {
            action?.Invoke();
            if (isReplaying)
            {
                return;
            }

            // Inside a transaction the pair joins the shared step; otherwise a fresh one-pair step
            // is pushed at once.
            var step = transactionStep ?? new UndoStep();
            step.Redos.Add(action);
            step.Undos.Add(undoAction);
            if (transactionStep == null)
            {
                PushStep(step);
            }
        }

        /// <summary>
        /// action 中登记的所有动作合为一步撤销
        /// </summary>
        public void RunActionInUndoTransaction(Action action)
        {
            beginTransaction();
            try
            {
                action?.Invoke();
            }
            finally
            {
                endTransaction();
            }
        }

        public void beginTransaction()
        {
            // Post-increment: only the call that raises the depth from 0 to 1 opens a step.
            if (transactionDepth++ == 0)
            {
                transactionStep = new UndoStep();
            }
        }

        public void endTransaction()
        {
            // An unmatched end at depth 0 does nothing; from depth 2 it drops to 1 and returns,
            // leaving the step open.
            if (transactionDepth == 0 || --transactionDepth > 0)
            {
                return;
            }

            var step = transactionStep;
            transactionStep = null;
            if (step.Redos.Count > 0 && !isReplaying)
            {
                PushStep(step);
            }
        }

        public bool CanUndo()
        {
            return undoSteps.Count > 0;
        }

        public bool CanRedo()
        {
            return redoSteps.Count > 0;
        }

        public void Undo()
        {
            if (!CanUndo())
            {
                return;
            }

            var step = undoSteps.Pop();
            Replay(() =>
            {
                // Runs in reverse order: if A was registered before B, B is undone first, then A.
                for (int i = step.Undos.Count - 1; i >= 0; i--)
                {
                    step.Undos[i]?.Invoke();
                }
            });
            redoSteps.Push(step);
            ReflushUndoState?.Invoke(this);
        }

        public void Redo()
        {
            if (!CanRedo())
            {
                return;
            }

            var step = redoSteps.Pop();
            Replay(() =>
            {
                foreach (var redo in step.Redos)
                {
                    redo?.Invoke();
                }
            });
            undoSteps.Push(step);
            ReflushUndoState?.Invoke(this);
        }

        private void PushStep(UndoStep step)
        {
            undoSteps.Push(step);
            // Any new step clears the redo history, so Redo cannot replay steps that were undone
            // before this edit.
            redoSteps.Clear();
            ReflushUndoState?.Invoke(this);
        }

        private void Replay(Action action)
        {
            isReplaying = true;
            try
            {
                action();
            }
            finally
            {
                isReplaying = false;
            }
        }
    }
}
