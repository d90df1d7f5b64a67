namespace Welnevan.AppFwExt
{
    using System;

    /// <summary>
    /// A Dynamic Batch Command Collects other Commands that are processed by Command Processor
    /// interface defintion as they occur. This allows us to encapsulate functions that could be a variable
    /// number of individual commands as one.
    /// </summary>
    public class DynamicBatchCommand : BatchCommand, ICommandProcessor
    {
        /// <summary>
        /// Invoked when the first execute completes allows the collected commands to add others to the List at 
        /// runtime using the ProcessCommand function of the ICommandProcessor interface
        /// </summary>
        private Action<ICommandProcessor> FirstExecutionAction;

        public DynamicBatchCommand() :
            base(silent:false)
        { 
        }

        public DynamicBatchCommand(bool silent) :
            base(silent:silent)
        { 
        }

        public DynamicBatchCommand(Action<ICommandProcessor> firstExectuionAction, bool silent = false) :
            base(silent:silent)
        {
            // The action receives this batch, so every step it adds through ProcessCommand or
            // ProcessAction ends up in Commands.
            FirstExecutionAction = firstExectuionAction;
        }

        /// <summary>
        /// Calls the FirstExecutionAction if not null
        /// </summary>
        /// <returns>true if success</returns>
        protected override bool  FirstExecuteCore()
        {
            // With no action nothing is collected here, and the call still reports success.
            if(FirstExecutionAction != null)
            {
                FirstExecutionAction(this);
            }

            return true;
        }

        /// <summary>
        /// Deligate the preocessing to a command processor. 
        /// </summary>
        /// <remarks>Only processes commands if the batch status is FistExecuting.</remarks>
        /// <param name="command"></param>
        public void ProcessCommand(Command command)
        {
            // some command does it the FirstExecuteCore
            if (Status != State.FistExecuting)
            {
                // Steps may only be added while the batch has FistExecuting status; at any other
                // time this throws before the command runs, so nothing executes without being
                // recorded.
                throw new Exception(":(");
            }

            // Init the command
            command.Execute();
            // Add it to the list
            Commands.Add(command);
        }

        /// <summary>
        /// Same as above but converts Actions to commands so you don't have to
        /// </summary>
        /// <param name="pExecutionAction"></param>
        public void ProcessAction(Action pExecutionAction)
        {
            // A null undo action gives a step with no undo part of its own.
            ProcessAction(pExecutionAction, null);
        }

        public void ProcessAction(Action executionAction, Action unexecutionAction)
        {
            if (Status != State.FistExecuting)
            {
                throw new Exception(":(");
            }

            //Wnat to use the static process command, but it actually saves a command to the command list
            //so we can't do that.
            Command comm = new Command(executionAction, unexecutionAction);
            // Execute runs before Add, so a step that throws is never added to Commands.
            comm.Execute();
            Commands.Add(comm);
        }
    }
}
