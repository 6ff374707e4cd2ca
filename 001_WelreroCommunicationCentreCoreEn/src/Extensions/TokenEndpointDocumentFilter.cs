/*
 * Adds a hand-written POST /token operation to the generated Swagger document. This lets the
 * password-grant token endpoint appear under the Account tag next to the controller operations.
 */
using Swashbuckle.Swagger;
using System.Web.Http.Description;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// Documenteert de token endpoint ten behoeve van Swagger
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TokenEndpointDocumentFilter : IDocumentFilter
    {
        /// <summary>
        /// Swashbuckle calls this while it builds the document. The path is inserted with
        /// Dictionary.Add, so a document that already has a /token entry would throw. The operation
        /// takes username, password and grant_type as form fields, with grant_type defaulting to
        /// password. It documents a 200 JSON response that carries access_token.
        /// </summary>
        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            // add a custom operation to the Swagger catalog
            swaggerDoc.paths.Add("/token", new PathItem
            {
                post = new Swashbuckle.Swagger.Operation
                {
                    tags = new[] { "Account" },
                    summary = "Autorisatie op basis van credentials retourneert een token",
                    description = "Met de UserId en het opgegeven wachtwoord kan een token worden gegenereerd",
                    operationId = "OAuth2TokenPost",
                    consumes = new[]
                    {
                        "application/x-www-form-urlencoded"
                    },
                    produces = new[]
                    {
                        "application/json"
                    },
                    parameters = new List<Parameter>
                    {
                        new Parameter{name = "username", @in = "formData", type = "string"},
                        new Parameter{name = "password", @in = "formData", type = "string"},
                        new Parameter{name = "grant_type", @in = "formData", type = "string", @default = "password"}
                    },
                    responses = new Dictionary<string, Response>
                    {
                        { "200", new Response{ description = "Success", schema = new Schema{ type = "object", properties = new Dictionary<string, Schema>{ { "access_token", new Schema{ type = "string"} } } } } }
                    }
                }
            });
        }
    }
}
