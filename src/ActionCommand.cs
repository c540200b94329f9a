/*
 * Wraps two actions as an undoable command: Do runs the first and Undo the second, and GetReverse
 * returns a command with them swapped.
 */
using System;

public struct ActionCommand : IUndoableAction
{
    private readonly ALMAAction doAction;
    private readonly ALMAAction undoAction;

    public ActionCommand(Action doAction, Action undoAction)
    {
        // Plain delegates are wrapped with a null object, so both constructors give the same
        // command.
        this.doAction = new ALMAAction(null, doAction);
        this.undoAction = new ALMAAction(null, undoAction);
    }

    public ActionCommand(ALMAAction doAction, ALMAAction undoAction)
    {
        this.doAction = doAction;
        this.undoAction = undoAction;
    }

    public ActionCommand GetReverse()
    {
        return new ActionCommand(undoAction, doAction);
    }

    public void Do()
    {
        // A null action makes this call do nothing instead of throwing.
        doAction.GetAction()?.Invoke();
    }

    public void Undo()
    {
        undoAction.GetAction()?.Invoke();
    }
}
