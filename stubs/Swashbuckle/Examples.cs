// Stand-in for Swashbuckle.Examples (not served): a class that gives the example body of a request
// or response for the Swagger document.
namespace Swashbuckle.Examples
{
    public interface IExamplesProvider
    {
        object GetExamples();
    }
}
