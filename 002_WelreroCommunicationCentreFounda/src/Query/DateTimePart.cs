using System.Xml.XPath;

namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Enumerates the parts of a date or time to which an expression can be truncated.
	/// </summary>
	public enum DateTimePart
	{
		/// <summary>
		/// The date.
		/// </summary>
		Date,
		
		/// <summary>
		/// The day.
		/// </summary>
		Day,
		
		/// <summary>
		/// The month.
		/// </summary>
		Month,
		
		/// <summary>
		/// The time.
		/// </summary>
		Time,
		
		/// <summary>
		/// The quarter.
		/// </summary>
		Quarter,
		
		/// <summary>
		/// The week.
		/// </summary>
		Week,
		
		/// <summary>
		/// The year.
		/// </summary>
		Year,
	}
}
