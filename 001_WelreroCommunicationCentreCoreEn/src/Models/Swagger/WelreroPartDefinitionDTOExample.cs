/*
 * Builds a sample WelreroPartDefinitionDTO for Swashbuckle: a view query, an ascending sort on
 * Name, a type name and two search fields, one text-based and one list-based.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.Examples;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.Swagger
{
    [ExcludeFromCodeCoverage]
    public class WelreroPartDefinitionDTOExample : IExamplesProvider
    {
        public object GetExamples()
        {
            // The Id is a fixed Guid, the same one WelreroPartGetResultsDTOExample sends; the
            // audit timestamps come from DateTime.Now on each call.
            return new WelreroPartDefinitionDTO
            {
                Id = new Guid("0783A965-A492-4516-995F-2E6FBC02FB20"),
                Name = "Organization view",
                Description = "Displays organization details",
                SortColumnName = "Name",
                SortDirection = "ASC",
                Type = "Organization",
                ViewDefinitionSql = "select * from TalvoLixwidget_Organisatie",
                Fields = new List<WelreroPartFieldDTO>
                {
                    new WelreroPartFieldDTO
                    {
                        // The first field's SearchQuerySql wraps a $Value$ token in '%...%', and
                        // in SQL a LIKE with percent signs on both sides matches that text
                        // anywhere in Name. The second field's condition keeps rows whose Id
                        // appears in a subquery filtered by the same token, and its ListItemsSql
                        // returns Id and Name columns. Neither field sets Position, so both keep
                        // 0.
                        Name = "Simple example (text-based search)", 
                        SearchQuerySql = "Name like '%$Value$%'"
                    },
                    new WelreroPartFieldDTO
                    {
                        Name = "Complex example (listitem-based search)", 
                        SearchQuerySql = @"
							TalvoLixwidget_Organisatie.Id in 
							(
								select 
									ContractDetail.Id 
								from 
									ContractDetail
								join Membership on Membership.Id = ContractDetail.Id
											and Membership.MembershipTypeId = '$Value$'
							)", 
						ListItemsSql = @"
							select
								Product.Id			as Id,
								Product.Name		as Name
							from 
								Product
							join MembershipType on MembershipType.Id = Product.Id"
                    }
                },
                CreatedById = "username@domain.tld",
                CreatedOn = DateTime.Now,
                ModifiedById = "username@domain.tld",
                LastModifiedOn = DateTime.Now
            };
        }
    }
}
