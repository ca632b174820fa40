namespace MineDor.Models;

/// <summary>One changed value of the device's state report.</summary>
public class ValueChangedArgs(string propertyName, object newValue) : EventArgs
{
    public string PropertyName { get; } = propertyName;
    public object NewValue { get; } = newValue;
}
