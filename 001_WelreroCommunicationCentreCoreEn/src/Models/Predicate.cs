/*
 * Entity for a coded predicate: an int key, a Description, the Expression text and a Type.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public class Predicate
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string Expression { get; set; }
        public string Type { get; set; }
    }
}
