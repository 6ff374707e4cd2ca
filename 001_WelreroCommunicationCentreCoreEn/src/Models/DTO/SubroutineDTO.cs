/*
 * Names a subroutine and carries its parameters as a dynamic object of any shape.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class SubroutineDTO
    {
        public string Name { get; set; }
        public dynamic Parameters { get; set; }
    }
}
