/*
 * Adds a required multipart file field to the Swagger description of three upload operations, so
 * the generated docs offer a file input.
 */
using System.Diagnostics.CodeAnalysis;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    [ExcludeFromCodeCoverage]
    public class FileOperationFilter : IOperationFilter
    {
        public void Apply(Swashbuckle.Swagger.Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            var operationId = operation.operationId.ToLower();

            // Ids are lowercased first, so the match does not depend on the casing of the
            // generated operation ids.
            if (operationId == "organization_uploadimage" || operationId == "person_uploadimage" || operationId == "person_uploadfiletorelationdossier")
            {
                operation.parameters.Add(new Parameter
                {
                    name = "file",
                    @in = "formData",
                    description = operationId.StartsWith("organization") ? "Upload organization logo" : "Upload photograph",
                    required = true,
                    type = "file"
                });

                operation.consumes.Add("multipart/form-data");
            }
        }
    }
}
