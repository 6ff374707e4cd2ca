/*
 * Turns an address stored as XML into one display line, and formats phone numbers on the way.
 * FormatAddress finds the AddressElements node in the namespace for the given address type and
 * picks a layout by type name: postal-style types join street, number, postcode and city, online
 * types return one attribute, and phone types pass their parts to FormatTelephoneNumber. That
 * method adds country and area prefixes and then calls FormatNumber, which groups the subscriber
 * digits. Every path falls back to "-" when there is nothing usable to show.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
	[IgnoreInCodeCoverage]
	public class AddressExtensions
	{
		/// <summary>
		/// Formats the specified address
		/// </summary>
		/// <param name="addressTypeName">Type of the address.</param>
		/// <param name="addressElements">The address elements.</param>
		/// <returns>The formatted address</returns>
		public static string FormatAddress(string addressTypeName, XmlDocument addressElements)
		{
			// "-" is the result for a null argument, a missing AddressElements node, a node with
			// no children, or an address type not listed in the switch.
			string formattedAddress = "-";
			if (addressTypeName != null && addressElements != null)
			{
				XmlNamespaceManager ns = new XmlNamespaceManager(addressElements.NameTable);
				// The namespace URI ends in the address type name, so the XPath below only matches
				// AddressElements written under that type's namespace; an XML document of another
				// type yields "-".
				ns.AddNamespace("ae", "http://www.welrero.nl/schemas/2007/BusinessPropertySchema/AddressElements/" + addressTypeName);

				XmlNode adNode = addressElements.SelectSingleNode("//ae:AddressElements", ns);
				if (adNode != null && adNode.FirstChild != null)
				{
					// The values are read from the first child of AddressElements, not from the
					// AddressElements node itself.
					adNode = adNode.FirstChild;

					switch (addressTypeName)
					{
						case "Postadres":
						case "Bezoekadres":
						case "Factuuradres":
							// The text of that node's first child, if any, becomes the leading
							// part of the result.
							if (adNode.FirstChild != null && !string.IsNullOrEmpty(adNode.FirstChild.InnerText))
							{
								formattedAddress = adNode.FirstChild.InnerText;
							}

							// The street part is built only when the node has more than one
							// attribute; a leading text gets a space after it, otherwise the "-"
							// placeholder is cleared first.
							if (adNode.Attributes.Count > 1)
							{
								if (formattedAddress != "-")
								{
									formattedAddress += " ";
								}
								else
								{
									formattedAddress = "";
								}

								string street = "";
								string number = "";
								string addition = "";
								string zip = "";
								string city = "";
								string country = "";

								if (adNode.Attributes["Straatnaam"] != null)
								{
									street = adNode.Attributes["Straatnaam"].Value;
								}
								if (adNode.Attributes["Huisnummer"] != null)
								{
									number = adNode.Attributes["Huisnummer"].Value;
								}
								if (adNode.Attributes["Toevoeging"] != null)
								{
									addition = adNode.Attributes["Toevoeging"].Value;
								}
								if (adNode.Attributes["Postcode"] != null)
								{
									zip = adNode.Attributes["Postcode"].Value;
								}
								if (adNode.Attributes["Plaats"] != null)
								{
									city = adNode.Attributes["Plaats"].Value;
								}
								if (adNode.Attributes["Land"] != null)
								{
									country = adNode.Attributes["Land"].Value;
								}

								// Example: Straatnaam "Main", Huisnummer "5", Toevoeging "A",
								// Postcode "1000", Plaats "Town" gives "Main 5 A, 1000 Town", and
								// the country is appended only when it is set and differs from the
								// configured default country.
								if (!string.IsNullOrEmpty(country) && country != Properties.Settings.Default.AddressEditor_DefaultCountry)
								{
									formattedAddress += street + " " + number + (string.IsNullOrEmpty(addition) ? string.Empty : " " + addition) + ", " + zip + " " + city + ", " + country;
								}
								else
								{
									formattedAddress += street + " " + number + (string.IsNullOrEmpty(addition) ? string.Empty : " " + addition) + ", " + zip + " " + city;
								}
							}

							// Puts the placeholder back if nothing was written.
							if (string.IsNullOrEmpty(formattedAddress))
							{
								formattedAddress = "-";
							}

							break;

						case "E-mail":
						case "Website":
						case "Twitter":
						case "LinkedIn":
						case "Facebook":
							// Online addresses keep their text in the single "value" attribute;
							// without it the result stays "-".
							if (adNode.Attributes["value"] != null)
							{
								formattedAddress = adNode.Attributes["value"].Value;
							}

							break;

						case "Telefoon":
						case "Fax":
						case "Mobiel":
							string countryNumber = null;
							string areaNumber = null;
							string subscriberNumber = null;

							if (string.IsNullOrEmpty(countryNumber) && adNode.Attributes["Landnummer"] != null)
							{
								countryNumber = adNode.Attributes["Landnummer"].Value;
							}
							if (string.IsNullOrEmpty(areaNumber) && adNode.Attributes["Netnummer"] != null)
							{
								areaNumber = adNode.Attributes["Netnummer"].Value;
							}
							if (string.IsNullOrEmpty(subscriberNumber) && adNode.Attributes["Abonneenummer"] != null)
							{
								subscriberNumber = adNode.Attributes["Abonneenummer"].Value;
							}

							// Attributes that are absent stay null, and FormatTelephoneNumber
							// returns "-" when the subscriber number is missing.
							formattedAddress = FormatTelephoneNumber(countryNumber, areaNumber, subscriberNumber);

							break;
					}
				}
			}

			return formattedAddress;
		}

		/// <summary>
		/// Formats the specified phone number.
		/// </summary>
		/// <param name="countryNumber">The country number</param>
		/// <param name="areaNumber">The area number</param>
		/// <param name="subscriberNumber">The subscriber number</param>
		/// <returns>The formatted phone number</returns>
		public static string FormatTelephoneNumber(string countryNumber, string areaNumber, string subscriberNumber)
		{
			// Local variables
			string formattedTelephoneNumber;

			// Execute
			try
			{
				// Get (server) culture
				System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

				// Check if values are filled in
				if (!string.IsNullOrEmpty(subscriberNumber))
				{
					// Possible scenarios:
					// 1. TelephoneNumber does not contain AreaNumber and does not contain CountryNumber
					// 2. TelephoneNumber does contain AreaNumber and does not contain CountryNumber
					// 3. TelephoneNumber does contain AreaNumber and does contain CountryNumber
					formattedTelephoneNumber = "";

					// Example: country "31", area "020", subscriber "1234567" gives "+31 - (0)20 -
					// 123 45 67"; Convert.ToInt32 drops the leading zero of the area code, so
					// "(0)" or "0" puts one back.
					if (!string.IsNullOrEmpty(countryNumber))
					{
						// Possible scenario 3
						formattedTelephoneNumber = "+" + Convert.ToInt32(countryNumber, culture).ToString(culture) + " - ";
						if (!string.IsNullOrEmpty(areaNumber))
						{
							formattedTelephoneNumber += "(0)" + Convert.ToInt32(areaNumber, culture).ToString(culture) + " - ";
						}
					}
					else if (!string.IsNullOrEmpty(areaNumber))
					{
						// Possible scenario 2
						formattedTelephoneNumber = "0" + Convert.ToInt32(areaNumber, culture).ToString(culture) + " - ";
					}

					// FormatNumber also runs inside the try, so an exception from it or from a
					// non-numeric prefix ends at the "-" below.
					formattedTelephoneNumber += FormatNumber(subscriberNumber);

					// Return
					return formattedTelephoneNumber;
				}
			}
			catch
			{
			}

			// Reached when the subscriber number is null or empty, or when any step above threw.
			return "-";
		}

		/// <summary>
		/// Removes all whitespace and splits the digits into pairs, e.g. "12 34 56" for "123456";
		/// the input must not be null, because Regex.Replace is called on it.
		/// </summary>
		public static string FormatNumber(string inputNumber)
		{
			string formattedNumber = "";

			inputNumber = Regex.Replace(inputNumber, @"\s", "");
			// Three characters or fewer, after whitespace is removed, are returned without
			// grouping.
			if (inputNumber.Length > 3)
			{
				// Characters groups in blocks of 2
				// especial case of 3 then next 2
				if (inputNumber.Length % 2 != 0)
				{
					// An odd length puts the extra character in a leading group of three, e.g.
					// "1234567" becomes "123 45 67", so the rest splits evenly into pairs.
					formattedNumber = inputNumber.Substring(0, 3);
					inputNumber = inputNumber.Substring(3);
				}
				// Each pass takes two characters, separated by a space from what is already there;
				// the even remaining length makes Substring(0, 2) always valid.
				while (inputNumber.Length > 0)
				{
					if (!string.IsNullOrEmpty(formattedNumber))
					{
						formattedNumber = formattedNumber + " " + inputNumber.Substring(0, 2);
					}
					else
					{
						formattedNumber = formattedNumber + inputNumber.Substring(0, 2);
					}
					inputNumber = inputNumber.Substring(2);
				}
			}
			else
			{
				formattedNumber = inputNumber;
			}

			return formattedNumber;
		}
	}
}
