namespace Welnevan.AppFwExt
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One undoable step: Execute runs the execute action, Unexecute the undo action. Either
    /// action may be null.
    /// </summary>
    public class Command
    {
        private Action _execute;
        private Action _unexecute;

        public Command(Action execute, Action unexecute)
        {
            _execute = execute;
            _unexecute = unexecute;
        }

        protected Command()
        {
        }

        public virtual void Execute()
        {
            if (_execute != null)
                _execute();
        }

        public virtual void Unexecute()
        {
            if (_unexecute != null)
                _unexecute();
        }
    }

    /// <summary>
    /// A list of commands run and undone as one. The first execution goes through
    /// FirstExecuteCore; later ones run Commands again in order, and Unexecute undoes them in
    /// reverse order.
    /// </summary>
    public class BatchCommand : Command
    {
        public enum State
        {
            Created,
            FistExecuting,
            Executed,
            Unexecuted
        }

        public State Status { get; private set; }

        public List<Command> Commands { get; private set; }

        public bool Silent { get; private set; }

        public BatchCommand(bool silent)
        {
            Silent = silent;
            Commands = new List<Command>();
            Status = State.Created;
        }

        public override void Execute()
        {
            if (Status == State.Created)
            {
                Status = State.FistExecuting;
                Status = FirstExecuteCore() ? State.Executed : State.Created;
                return;
            }

            foreach (var command in Commands)
                command.Execute();
            Status = State.Executed;
        }

        public override void Unexecute()
        {
            for (int i = Commands.Count - 1; i >= 0; i--)
                Commands[i].Unexecute();
            Status = State.Unexecuted;
        }

        /// <summary>
        /// Runs the commands already in the list; subclasses may collect them here instead.
        /// </summary>
        protected virtual bool FirstExecuteCore()
        {
            foreach (var command in Commands)
                command.Execute();
            return true;
        }
    }
}
