/*
 * Checks that SetPassword reports whether the stored hash changed and that ComparePasswords
 * verifies plain text against the hash, also when that hash was made by Crypto.HashPassword.
 */
using System.Web.Helpers;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Xunit;

namespace TalvoLix.Application.Core.EntityCore.Tests
{
    public class PasswordTests
    {
        public PasswordTests()
        {
            TestDatabase.EnsurePrepared();
        }

        [Fact]
        public void ChangesTheHashOnlyForAnotherPassword()
        {
            var person = new PersonDTO();
            Assert.True(person.SetPassword("Geheim123"));
            string hash = person.Password;

            // The same password again returns false and leaves the hash as it was.
            Assert.False(person.SetPassword("Geheim123"));
            Assert.Equal(hash, person.Password);

            Assert.True(person.SetPassword("Anders456"));
            Assert.True(person.ComparePasswords("Anders456"));
            Assert.False(person.ComparePasswords("Geheim123"));

            // null clears the stored password and counts as a change.
            Assert.True(person.SetPassword(null));
            Assert.Null(person.Password);
        }

        [Fact]
        public void ChecksA68CharacterHashAsAHashedPassword()
        {
            // The hash comes straight from Crypto.HashPassword, so ComparePasswords has to
            // recognise that 68-character form as already hashed.
            var person = new PersonDTO { Password = Crypto.HashPassword("Geheim123") };

            Assert.True(person.ComparePasswords("Geheim123"));
            Assert.False(person.ComparePasswords("Anders456"));
        }
    }
}
