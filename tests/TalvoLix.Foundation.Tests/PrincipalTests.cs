/*
 * Checks the two ways a Person gets its password hash. SetPassword skips a password equal to the
 * current one and clears the hash for a blank one. ForcePassword always hashes again.
 * ComparePassword checks the result in each case.
 */
using Xunit;

namespace TalvoLix.Foundation.Tests
{
    /// <summary>
    /// The password of a principal: kept only as a salted hash (Settings.MembershipCryptographer).
    /// </summary>
    public class PrincipalTests
    {
        [Fact]
        public void SetPasswordChangesTheHashOnlyForAnotherPassword()
        {
            var person = new Person();
            person.SetPassword("Geheim123");
            string hash = person.Password;
            int changes = 0;
            // The handler is attached after the first hash is taken, so only the later calls are
            // counted.
            person.PropertyChanged += (sender, e) => changes++;

            person.SetPassword("Geheim123");
            Assert.Equal(hash, person.Password);
            Assert.Equal(0, changes);

            person.SetPassword("Anders456");
            Assert.True(person.ComparePassword("Anders456"));
            Assert.False(person.ComparePassword("Geheim123"));
            Assert.False(person.ComparePassword(""));
            Assert.Equal(1, changes);

            // A password of only whitespace clears the stored hash, and it still counts as a
            // change.
            person.SetPassword("  ");
            Assert.Null(person.Password);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void ForcePasswordAlwaysHashesAgainAndKeepsAnEmptyPassword()
        {
            var person = new Person();
            person.SetPassword("Geheim123");
            string hash = person.Password;

            // Hashing the same password again gives a different stored value, yet that value still
            // compares true against the password.
            person.ForcePassword("Geheim123");
            Assert.NotEqual(hash, person.Password);
            Assert.True(person.ComparePassword("Geheim123"));

            person.ForcePassword("");
            Assert.NotNull(person.Password);
            Assert.False(person.ComparePassword("Geheim123"));
        }
    }
}
