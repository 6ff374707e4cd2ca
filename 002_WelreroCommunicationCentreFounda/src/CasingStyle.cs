namespace Welrero.CommunicationCentre.Foundation
{
	/// <summary>
	/// Enumeration of the possible casing styles.
	/// </summary>
	public enum CasingStyle
	{
		/// <summary>
		/// Sentence casing, in which the first character in each sentence is upper-case and all other characters in are lower-case.
		/// </summary>
		Sentence, 
		
		/// <summary>
		/// Lower-case casing.
		/// </summary>
		Lower,

		/// <summary>
		/// Upper-case casing.
		/// </summary>
		Upper,

		/// <summary>
		/// Title casing, in which the first character of each word is upper-case and all other characters are lower-case.
		/// </summary>
		Title,

		/// <summary>
		/// Toggle casing, in which all characters are toggled from their current state. For example, upper-case characters would
		/// be converted to lower-case and vice versa.
		/// </summary>
		Toggle,
	}
}
