// Stand-in for Swashbuckle.Swagger (Swashbuckle.Core 5, not served): the Swagger 2.0 document
// objects and the filter interfaces a Web API host calls while it builds the document.
using System.Collections.Generic;
using System.Web.Http.Description;

namespace Swashbuckle.Swagger
{
    public interface IOperationFilter
    {
        void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
    }

    public interface IDocumentFilter
    {
        void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
    }

    /// <summary>The schemas of the document being built.</summary>
    public class SchemaRegistry
    {
    }

    public class SwaggerDocument
    {
        public IDictionary<string, PathItem> paths = new Dictionary<string, PathItem>();
    }

    public class PathItem
    {
        public Operation post;
    }

    public class Operation
    {
        public IList<string> tags;
        public string summary;
        public string description;
        public string operationId;
        public IList<string> consumes;
        public IList<string> produces;
        public IList<Parameter> parameters;
        public IDictionary<string, Response> responses;
    }

    public class Parameter
    {
        public string name;
        public string @in;
        public string description;
        public bool? required;
        public string type;
        public object @default;
    }

    public class Response
    {
        public string description;
        public Schema schema;
    }

    public class Schema
    {
        public string type;
        public IDictionary<string, Schema> properties;
    }
}
