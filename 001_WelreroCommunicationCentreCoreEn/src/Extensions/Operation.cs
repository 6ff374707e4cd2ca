namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// The kind of change the mutation log records; its name is stored as the operation.
    /// </summary>
    public enum Operation
    {
        None,
        Create,
        Update,
        Delete,
        NoChange,
        Unknown,
        Add,
        Insert,
        FlexObjectAdd,
        FlexObjectDelete,
        FlexObjectUpdateSelf
    }
}
