namespace Welrero.CommunicationCentre
{
    /// <summary>
    /// List of administration types.
    /// </summary>
    public enum MultiAdministrationType
    {
        None,
        /// <summary>
        /// Type: not used (same as None)
        /// </summary>
        NotUsed = None,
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
        Multiple,
        /// <summary>
        /// Type: passthrough of the administration from the cookie, without a check
        /// </summary>
        PasstrowWithNoCheck
    }
}
