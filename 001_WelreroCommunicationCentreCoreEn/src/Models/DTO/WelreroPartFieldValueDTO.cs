/*
 * Holds one search field's input, which can be a single Value, a list of Values or a LowerBound
 * and UpperBound pair, plus display hints and the choices to pick from.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	public class WelreroPartFieldValueDTO
	{
        public Guid Id { get; set; }

        public string ControlType { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public List<string> Values { get; set; }

        public Dictionary<string, string> ValuesToChooseFrom { get; set; }
        public string LowerBound { get; set; }
        public string UpperBound { get; set; }
        
        public string DataTypeToDisplay { get; set; }

        public string DisplayName { get; set; }

        public bool DisplayIsBetween { get; set; }

		public WelreroPartFieldValueDTO()
		{
			// Starting with an empty dictionary lets callers add choices without a null check;
			// Values gets no such default and stays null until it is set.
			this.ValuesToChooseFrom = new Dictionary<string, string>();
		}
	}
}
