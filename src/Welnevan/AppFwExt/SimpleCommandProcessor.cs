namespace Welnevan.AppFwExt
{
    using System;

    /// <summary>
    /// A Simple Command Processor assumes all executions are to be processed the first time.
    /// Implemented as an Instance Singleton. Noly Instance it set to construct the object once.
    /// for all intents and purpose the constructor should call no attributes other than it'sl
    /// </summary>
    public class SimpleCommandProcessor : ICommandProcessor
    {
        /// <summary>
        /// Set once by the static constructor before first use. The implicit public constructor
        /// still exists, so other instances can be made.
        /// </summary>
        public static SimpleCommandProcessor Instance { get; private set; }

        // Called only once
        static SimpleCommandProcessor()
        {
            Instance = new SimpleCommandProcessor();
        }

        virtual public void ProcessCommand(Command command)
        {
            // Commands run at once and are not kept anywhere, so nothing processed here can be
            // undone through this processor.
            command.Execute();
        }

        public void ProcessAction(Action executionAction)
        {
            ProcessCommand(new Command(executionAction, null));
        }

        public void ProcessAction(Action executionAction, Action unexecutionAction)
        {
            ProcessCommand(new Command(executionAction, unexecutionAction));
        }
    }
}
