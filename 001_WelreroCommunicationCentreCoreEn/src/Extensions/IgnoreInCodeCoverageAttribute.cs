using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// Marks code that code coverage leaves out.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class IgnoreInCodeCoverageAttribute : Attribute
    {
    }
}
