/*
 * Wraps a named, described value of type T so UI Toolkit can use it as an INotifyValueChanged<T>;
 * the lowercase value property reads and writes the public Value field, and the constructor
 * records whether the starting value is a bool.
 */
using System;
using UnityEngine.UIElements;

public class AlmaUiProperty<T> : INotifyValueChanged<T>
{
    public string Name;
    public string Description;
    public T Value;
    
    //Property Type
    public bool IsBool { get; set; }
    public T value { get => Value; set => Value = value; }

    public AlmaUiProperty(string name, string description, T value)
    {
        this.Name = name;
        this.Description = description;
        this.Value = value;
        // IsBool is true only when the boxed value is a bool, so for T = float it is false and for
        // a null reference value it is false.
        this.IsBool = value is bool;
    }

    /// <summary>
    /// Tuple order is (value, name, description), unlike the constructor's (name, description,
    /// value), so Item1 becomes Value.
    /// </summary>
    public static implicit operator AlmaUiProperty<T>((T, string, string) data) => new AlmaUiProperty<T>(data.Item2, data.Item3, data.Item1);

    public void SetValueWithoutNotify(T newValue) {}
}
