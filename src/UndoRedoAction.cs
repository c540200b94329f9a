using ALMADataSerialiserLib;
using System.Collections.Generic;
using UnityEngine;

public interface IUndoableAction
{
    void Do();
    void Undo();
}

/// <summary>
/// An action moves from one stack to the other on each Undo and Redo, so Do must be able to run
/// again after Undo.
/// </summary>
public class UndoRedoManager
{
    private Stack<IUndoableAction> undoStack = new Stack<IUndoableAction>();
    private Stack<IUndoableAction> redoStack = new Stack<IUndoableAction>();

    public bool IsDirty => undoStack.Count > 0;
    public bool CanUndo => undoStack.Count > 0;
    public bool CanRedo => redoStack.Count > 0;

    /// <summary>
    /// Executes an undoable action.
    /// </summary>
    /// <param name="action">Undoable action.</param>
    public void ExecuteAction(IUndoableAction action)
    {
        action.Do();
        undoStack.Push(action);
        // A new edit starts a new branch of history, so anything undone before it can no longer be
        // redone.
        redoStack.Clear();
        ALMAInstance.GetInstance()?.UpdateUndoRedoStatus();
    }


    /// <summary>
    /// Undo last executed action.
    /// </summary>
    /// <returns>False if nothing to Undo, True on Undo.</returns>
    public bool Undo()
    {
        // Returns false on an empty stack instead of letting Pop throw.
        if (undoStack.Count == 0) return false;
        IUndoableAction action = undoStack.Pop();
        action.Undo();
        redoStack.Push(action);
        return true;
    }

    /// <summary>
    /// Redo last undone action.
    /// </summary>
    /// <returns>False if nothing to Redo, True on Redo.</returns>
    public bool Redo()
    {
        if (redoStack.Count == 0) return false;
        IUndoableAction action = redoStack.Pop();
        action.Do();
        undoStack.Push(action);
        return true;
    }

    /// <summary>
    /// Clears change history.
    /// </summary>
    public void Clear()
    {
        undoStack.Clear();
        redoStack.Clear();
    }
}
