/*
 * Accepts a Command, or an action optionally paired with an unexecution action.
 */
using System;

namespace Welnevan.AppFwExt
{
  public interface ICommandProcessor
  {
    void ProcessCommand(Command command);
    void ProcessAction(Action executionAction);
    void ProcessAction(Action executionAction, Action unexecutionAction);
  }
}
