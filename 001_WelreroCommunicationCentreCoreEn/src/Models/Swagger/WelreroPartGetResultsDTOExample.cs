/*
 * Supplies a sample WelreroPartGetResultsDTO for Swashbuckle: a definition id, a sort column and
 * direction, and three field values.
 */
using System;
using System.Collections.Generic;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
	[IgnoreInCodeCoverage]
    public class WelreroPartGetResultsDTOExample : IExamplesProvider
    {
        public object GetExamples()
        {
            // The definition id has the same hex digits as the Id in
            // WelreroPartDefinitionDTOExample, only in lower case; Guid parsing ignores case, so
            // both examples name the same definition.
            return new WelreroPartGetResultsDTO()
            {
                WelreroPartDefinitionId = new Guid("0783a965-a492-4516-995f-2e6fbc02fb20"),
                SortColumnName = "Organisatie",
                SortDirection = "ASC",
		        FieldValues = new List<WelreroPartFieldValueDTO>
                {
                    new WelreroPartFieldValueDTO
                    {
                        // The three entries show three input forms of WelreroPartFieldValueDTO:
                        // one Value, a LowerBound and UpperBound pair, and a Values list; each
                        // still gets an empty ValuesToChooseFrom from its constructor.
                        Name = "Name",
                        Value = "welrero"
                    },
                    new WelreroPartFieldValueDTO
                    {
                        Name = "NumberRange",
                        LowerBound = "1",
                        UpperBound = "10"
                    },
					new WelreroPartFieldValueDTO
                    {
                        Name = "Gender",
                        Values = new List<string>()
                        {
                            "Female",
                            "Male"
                        }
                    }
                }
            };
        }
    }
}
