/*
 * Characteristic definition subtype that can belong to a Register; RegisterId is nullable, so it
 * may have no register.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public partial class RegisterCharacteristic : CharacteristicDefinition
    {
        public Nullable<System.Guid> RegisterId { get; set; }
        public string RegisterCharacteristicType { get; set; }
        public virtual Register Register { get; set; }
    }
}
