/*
 * Keeps an undo/redo history of UndoableAction objects, each of which bundles forward delegates,
 * reverse delegates and shared "after" steps. Recording an action pushes it on the undo stack and
 * clears the redo stack. Undo moves the top action to the redo stack, and Redo moves it back.
 * Callers fill an action through Add and AddBothAfter before recording or running it.
 */
using System;
using System.Collections.Generic;
using TinyLife.World;

namespace TinyLife.Tools;

public static class UndoRedoStack {

    internal static readonly Stack<UndoableAction> Undoables = new Stack<UndoableAction>();
    internal static readonly Stack<UndoableAction> Redoables = new Stack<UndoableAction>();

    public static void Add(UndoableAction action) {
        Undoables.Push(action);
        // After a new change is recorded, Redo does nothing until something is undone again.
        Redoables.Clear();
    }

    public static void AddAndExecute(UndoableAction action) {
        Add(action);
        action.ExecuteAction();
    }

    public static void Undo() {
        // TryPop fails on an empty stack, so Undo with no history does nothing.
        if (Undoables.TryPop(out var action)) {
            try {
                action.ExecuteUndo();
            } catch (Exception ex) {
                ProgramConfig.Logger.Error("Failed to undo", ex);
                SaveHandler.AddErrorNotification("UndoException");
            }
            // The action moves to the redo stack even when its undo threw; the failure is only
            // logged and shown as an error notification.
            Redoables.Push(action);
        }
    }

    public static void Redo() {
        if (Redoables.TryPop(out var action)) {
            try {
                action.ExecuteAction();
            } catch (Exception ex) {
                ProgramConfig.Logger.Error("Failed to redo", ex);
                SaveHandler.AddErrorNotification("RedoException");
            }
            // As in Undo, the action moves back whether or not re-running it threw.
            Undoables.Push(action);
        }
    }

    public static void Clear() {
        Undoables.Clear();
        Redoables.Clear();
    }
}

public class UndoableAction {

    private Action action, undo, after;
    private readonly bool immediate;

    /// <summary>
    /// An immediate action runs its delegates as soon as they are added and stores none of them, so
    /// ExecuteAction and ExecuteUndo then do nothing.
    /// </summary>
    public UndoableAction(bool immediate = false) {
        this.immediate = immediate;
    }

    public void Add(Action action, Action undo) {
        if (this.immediate) {
            action?.Invoke();
        } else {
            this.action += action;
            // Undo delegates are prepended, so they run in reverse order: adding A then B runs A,
            // B forward and undoes B before A.
            this.undo = undo + this.undo;
        }
    }

    public void AddBothAfter(Action after) {
        if (this.immediate) {
            after?.Invoke();
        } else {
            this.after += after;
        }
    }

    public void ExecuteAction() {
        this.action?.Invoke();
        // After-steps run at the end of both directions, so shared work such as room validation is
        // written once.
        this.after?.Invoke();
    }

    public void ExecuteUndo() {
        this.undo?.Invoke();
        this.after?.Invoke();
    }
}
