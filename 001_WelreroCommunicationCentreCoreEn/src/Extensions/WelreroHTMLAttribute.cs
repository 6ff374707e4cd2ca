using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// Marks a property whose text is HTML.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WelreroHTMLAttribute : Attribute
    {
    }
}
