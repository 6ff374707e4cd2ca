namespace Welrero.CommunicationCentre
{
    /// <summary>
    /// List of administration types.
    /// </summary>
    public enum MultiAdministrationType
    {
        None,
        /// <summary>
        /// Type: Single
        /// </summary>
        Single,
        /// <summary>
        /// Type: Single exclusive
        /// </summary>
        SingleExclusive,
        /// <summary>
        /// Type: Multiple
        /// </summary>
        Multiple
    }
}
