namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// Makes the part's resources (<see cref="Properties.Resources"/>) known as Resources in every
    /// namespace of the Foundation, as the files that do not import the Properties namespace name them.
    /// </summary>
    internal class Resources : Properties.Resources
    {
    }
}
