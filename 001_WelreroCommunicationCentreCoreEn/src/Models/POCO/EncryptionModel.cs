/*
 * Pairs an EncryptionString with a Mode, both plain strings, and is excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.POCO
{
    [ExcludeFromCodeCoverage]
    public class EncryptionModel {
        public string EncryptionString { get; set; }
        public string Mode { get; set; }
    }
}
