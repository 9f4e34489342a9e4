using System;

namespace TalraRen.Annotations
{
    /// <summary>
    /// Marks a method that raises PropertyChanged for the calling member, for code analysis only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
