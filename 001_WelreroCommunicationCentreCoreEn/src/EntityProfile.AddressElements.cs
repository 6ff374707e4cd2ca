/*
 * Holds the EntityProfile helpers that turn address DTOs into XML strings and read values back out
 * of such strings, plus lookups for a person's default employment, a party's organization and an
 * organization's location text. Each Set method writes an AddressElements root in the namespace
 * ending in "/AddressElements/{type}", whose one child is named after the address type and carries
 * the values as attributes. GetStringAttribute parses such a string and reads a value from that
 * first child. Physical addresses also add a country suffix to the child's name and keep the extra
 * row as a child element. Invoice addresses also keep their organization name and attention line
 * as child elements.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore
{
    using AutoMapper;
    using Newtonsoft.Json;
    using Welrero.CommunicationCentre.Core.EntityCore.Models;
    using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
    using Welrero.CommunicationCentre.Core.EntityCore.Properties;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Defines the <see cref="EntityProfile" />.
    /// </summary>
    public partial class EntityProfile : Profile
    {
        #region Structural Methods

        /// <summary>
        /// Takes the first employment flagged IsDefault and copies its id, role, person,
        /// organization and function into a new Employee, passing true as the last argument. When
        /// there is none, the result is null. An InvalidOperationException thrown while reading the
        /// employments is swallowed and also gives null.
        /// </summary>
        private Employee GetDefaultEmployment(Person person)
        {
            Employee result = null;

            try
            {
                var employment = person.Employments.FirstOrDefault(emp => emp.IsDefault);

                if (employment != null)
                {
                    result = new Employee(employment.Id, employment.Role, employment.Person, employment.Organization, employment.Function, true);
                }
            }
            catch (InvalidOperationException)
            {
            }

            return result;
        }

        /// <summary>
        /// Only a party whose Type text is exactly "Employee" is asked for its organization; any
        /// other type, including a null Type, gives null.
        /// </summary>
        private Organization GetOrganization(Party party)
        {
            return party.Type == "Employee" ? (party as Employee).Organization : null;
        }

        /// <summary>
        /// The GetStringAttribute.
        /// </summary>
        /// <param name="element">The element<see cref="string"/>.</param>
        /// <param name="name">The name<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string GetStringAttribute(string element, string name)
        {
            XElement xelement = XElement.Parse(element);
            string result = "";
            // For a namespaced root this is the expanded form "{namespace}AddressElements". The
            // checks below therefore find the address type through the namespace, which the Set
            // methods end with the type name.
            string xelementName = xelement.Name.ToString();

            if (xelementName.Contains("Bezoekadres") || xelementName.Contains("Postadres") || xelementName.Contains("Factuuradres"))
            {
                // These three values are written as child elements rather than attributes, so they
                // are looked up as elements of the first child.
                if (name == "ExtraAdresregel" || name == "Organisatienaam" || name == "TerAttentieVan")
                {
                    // Keeps the "{namespace}" part, up to and including the last '}', and appends
                    // the wanted name. For a postal address and "ExtraAdresregel" this gives
                    // "{…/AddressElements/Postadres}ExtraAdresregel", which XName reads as that
                    // element in the same namespace.
                    xelementName = xelementName.Substring(0, xelementName.LastIndexOf('}') + 1) + name;
                    XElement extraAdresRegelelement = xelement.Elements().FirstOrDefault().Element(xelementName);
                    // A missing element leaves the result as "", whereas a missing attribute in
                    // the other branches gives null.
                    if (extraAdresRegelelement != null)
                    {
                        result = extraAdresRegelelement.Value;
                    }
                }
                else
                {
                    result = xelement.Elements().FirstOrDefault().Attribute(name)?.Value;
                }
            }
            else
            {
                // Phone and digital address strings come here, so names such as "Landnummer",
                // "Netnummer" or "value" are read as attributes of the type element.
                result = xelement.Elements().FirstOrDefault().Attribute(name)?.Value;
            }

            return result;
        }

        /// <summary>
        /// The SetAddressElements.
        /// </summary>
        /// <param name="element">The element<see cref="PhysicalAddressDTO"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string SetAddressElements(PhysicalAddressDTO element)
        {
            try
            {
                // Every missing part becomes "", so each attribute and element below is always
                // written, possibly empty.
                string extraRow = element.AdditionalAddressRow ?? "";
                string streetName = element.StreetName ?? "";
                string number = element.Number ?? "";
                string extraRowNumber = element.Annex ?? "";
                string postalCode = element.PostalCode ?? "";
                string place = element.Place ?? "";
                string country = element.Country ?? "";
                var defaultCountry = Settings.Default.AddressEditor_DefaultCountry;

                var storeDefault = Settings.Default.StoreDefaultCountry;

                // Example: with the default country set to A and StoreDefaultCountry off, an
                // address in A is written with an empty Land. With StoreDefaultCountry on, it
                // keeps A.
                if (country == defaultCountry && !storeDefault)
                    country = string.Empty;

                // The child name gets "_int" only for a country that is filled in and differs from
                // the default; an empty or default country gives "_default". For example, country
                // B gives "Postadres_int" and an empty country gives "Postadres_default".
                string nameSpaceCountryType = country != string.Empty && country != defaultCountry ? "_int" : "_default";

                //Default nameSpaceCountryType value = _default

                XNamespace addressElementsNamespace = "http://www.welrero.nl/schemas/2007/BusinessPropertySchema/AddressElements/" + element.DerivedAddressType;

                // The xmlns attribute makes the namespace the default one, so the text carries no
                // prefixes. The child name is built as the string "{namespace}Postadres" plus the
                // suffix, then parsed back into a name in that same namespace.
                XDocument addressElements = new XDocument(
                        new XElement(addressElementsNamespace + "AddressElements",
                            new XAttribute("xmlns", addressElementsNamespace),
                            new XElement((addressElementsNamespace + element.DerivedAddressType).ToString() + nameSpaceCountryType,
                                new XAttribute("Straatnaam", streetName),
                                new XAttribute("Toevoeging", extraRowNumber),
                                new XAttribute("Huisnummer", number),
                                new XAttribute("Postcode", postalCode),
                                new XAttribute("Plaats", place),
                                new XAttribute("Land", country),
                                new XElement(addressElementsNamespace + "ExtraAdresregel", extraRow))));

                // Invoice addresses also carry the organization name and attention line. They are
                // appended as child elements after ExtraAdresregel, on the child found again by
                // the same suffixed name.
                if (element.DerivedAddressType == "Factuuradres")
                {
                    string organizationName = element.OrganizationName ?? "";
                    string attn = element.Attn ?? "";
                    addressElements.Descendants((addressElementsNamespace + element.DerivedAddressType).ToString() + nameSpaceCountryType).First().Add(new XElement(addressElementsNamespace + "Organisatienaam", organizationName));
                    addressElements.Descendants((addressElementsNamespace + element.DerivedAddressType).ToString() + nameSpaceCountryType).First().Add(new XElement(addressElementsNamespace + "TerAttentieVan", attn));
                }

                return addressElements.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, including reading the settings, is rethrown as
                // InvalidOperationException with the original as inner exception.
                throw new InvalidOperationException("Address elements could not be built.", ex);
            }

        }

        /// <summary>
        /// The FormatLocationString.
        /// </summary>
        /// <param name="organization">The organization<see cref="Organization"/>.</param>
        /// <param name="locationString">The locationString<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string FormatLocationString(Organization organization, string locationString)
        {
            // Takes the first "Bezoekadres" address in collection order. With one, the result is
            // "{Name}, {address text}"; otherwise it is the caller's location string, otherwise a
            // fixed message, so the result is never empty.
            var visitorsAddress = organization.Addresses.Where(a => a.AddressType.Name == "Bezoekadres").FirstOrDefault();
            if (visitorsAddress != null)
            {
                var visitorsAddressValue = visitorsAddress.ToString();
                return organization.Name + ", " + visitorsAddressValue;
            }
            else if (!string.IsNullOrEmpty(locationString))
            {
                return locationString;
            }
            return "Location string could not be determined.";
        }

        /// <summary>
        /// The SetPhoneAddressElements.
        /// </summary>
        /// <param name="element">The element<see cref="PhoneNumberDTO"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string SetPhoneAddressElements(PhoneNumberDTO element)
        {
            try
            {
                string countryCode = element.CountryCode ?? "";
                string areaCode = element.AreaCode ?? "";
                string number = element.Number ?? "";
                XNamespace addressElementsNamespace = "http://www.welrero.nl/schemas/2007/BusinessPropertySchema/AddressElements/" + element.DerivedAddressType;
                XDocument addressElements = new XDocument(
                    new XElement(addressElementsNamespace + "AddressElements",
                        new XAttribute("xmlns", addressElementsNamespace),
                        new XElement(addressElementsNamespace + element.DerivedAddressType,
                            new XAttribute("Landnummer", countryCode),
                            new XAttribute("Abonneenummer", number))));
                // Only "Telefoon" and "Fax" get a Netnummer attribute. Other phone types, such as
                // "Mobiel", are written without one, so their AreaCode is dropped.
                if (element.DerivedAddressType == "Telefoon" || element.DerivedAddressType == "Fax")
                {
                    addressElements.Descendants(addressElementsNamespace + element.DerivedAddressType).First().Add(new XAttribute("Netnummer", areaCode));
                }
                return addressElements.ToString();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Address elements could not be built.", ex);
            }

        }

        /// <summary>
        /// The SetDigitalAddressElements.
        /// </summary>
        /// <param name="element">The element<see cref="DigitalAddressDTO"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string SetDigitalAddressElements(DigitalAddressDTO element)
        {
            // A digital address keeps only its address text, in a value attribute. Unlike the
            // other Set methods, errors here are not wrapped and reach the caller as thrown.
            string address = element.Address ?? "";
            XNamespace addressElementsNamespace = "http://www.welrero.nl/schemas/2007/BusinessPropertySchema/AddressElements/" + element.DerivedAddressType;
            XDocument addressElements = new XDocument(
                new XElement(addressElementsNamespace + "AddressElements",
                new XAttribute("xmlns", addressElementsNamespace),
                new XElement(addressElementsNamespace + element.DerivedAddressType,
                    new XAttribute("value", address))));
            return addressElements.ToString();
        }

        #endregion
    }
}
