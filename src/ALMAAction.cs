/*
 * Holds an action together with an object and hands the action back through GetAction.
 */
using System;

public struct ALMAAction
{
    private object _obj { get; set; }
    private Action _action { get; set; }

    public ALMAAction(object obj, Action action)
    {
        _obj = obj;
        _action = action;
    }

    public Action GetAction()
    {
        return _action;
    }
}
