/*
 * Checks change tracking and value records. Loaded makes a session object look freshly fetched:
 * Unchanged, with no pending changes. Changing a value then marks the object Updated and adds it
 * to the session's changed objects, except while it is materializing or when it is new. Deletion,
 * and an update the object cancels, leave it among the changes. BuildValueRecord and
 * BusinessObjectRecord.Compare are tested for equality, for conflicts thrown as
 * ConcurrencyException, and for the comparison rule of each value type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Persistence;
using Xunit;

namespace TalvoLix.Foundation.Tests
{
    /// <summary>
    /// How business objects record their changes for the session, and how the value records the
    /// session compares on refresh (BusinessObjectRecord) find conflicts.
    /// </summary>
    public class TrackingTests : IDisposable
    {
        private readonly Session _session = TestSession.Create();

        public void Dispose()
        {
            _session.Dispose();
        }

        /// <summary>
        /// ChangedObjects is cleared last, so entries left by creating the object do not count in
        /// the asserts.
        /// </summary>
        private Person Loaded()
        {
            var person = _session.Create<Person>();
            person.State = BusinessObjectState.Unchanged;
            _session.ChangedObjects.Clear();
            return person;
        }

        [Fact]
        public void AChangeMarksALoadedObjectUpdatedAndRegistersItWithItsSession()
        {
            Person person = Loaded();
            var changed = new List<string>();
            person.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            person.Name = "Jan";

            Assert.Equal(BusinessObjectState.Updated, person.State);
            Assert.Equal(new[] { person }, _session.ChangedObjects);
            Assert.Equal(new[] { "Name" }, changed);
            // A change also moves LastModifiedOn away from DateTime.MinValue.
            Assert.NotEqual(DateTime.MinValue, person.LastModifiedOn);
        }

        [Fact]
        public void ANewObjectStaysInsertedAndLoadingValuesIsNoChange()
        {
            var created = _session.Create<Person>();
            created.Name = "Jan";
            Assert.Equal(BusinessObjectState.Inserted, created.State);

            Person loaded = Loaded();
            // While IsMaterializing is set, an assignment changes neither the state nor the
            // session's list.
            loaded.IsMaterializing = true;
            loaded.Name = "Piet";
            Assert.Equal(BusinessObjectState.Unchanged, loaded.State);
            Assert.Empty(_session.ChangedObjects);
        }

        [Fact]
        public void OnlyAnObjectOfAKnownStateCanBeMarkedForDeletion()
        {
            // A Person made with new, outside a session, has an unknown state, and MarkForDeletion
            // refuses it.
            var exception = Assert.Throws<NotSupportedException>(() => new Person().MarkForDeletion());
            Assert.StartsWith("A business object whose state is unknown cannot be marked for deletion", exception.Message);

            Person person = Loaded();
            person.MarkForDeletion();
            Assert.Equal(BusinessObjectState.Deleted, person.State);
            Assert.Contains(person, _session.ChangedObjects);
        }

        [Fact]
        public void DeletingWithoutPersistingOnlyMarksTheObject()
        {
            Person person = Loaded();

            // The false argument keeps Delete from persisting, so the object only ends up marked,
            // as MarkForDeletion would leave it.
            person.Delete(false);

            Assert.Equal(BusinessObjectState.Deleted, person.State);
            Assert.Contains(person, _session.ChangedObjects);
        }

        [Fact]
        public void UpdatingAllChangedObjectsLeavesAnObjectWhoseUpdateIsCancelledChanged()
        {
            var organization = _session.Create<Organization>();
            organization.State = BusinessObjectState.Unchanged;
            // With RefusesUpdates set, the organization's update is cancelled, so after
            // UpdateAllChangedObjects it is still Updated.
            organization.RefusesUpdates = true;
            organization.Name = "Welrero";

            // The call runs on a task with a ten-second limit, so if it never returns the test
            // fails rather than hangs.
            Assert.True(Task.Run(() => _session.UpdateAllChangedObjects()).Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(BusinessObjectState.Updated, organization.State);
        }

        [Fact]
        public void ValueRecordsOfAnObjectDifferOnceAValueChanges()
        {
            Person person = Loaded();
            person.Name = "Jan";
            person.BirthDate = new DateTime(1980, 5, 17);
            BusinessObjectRecord before = _session.PersistenceProvider.BuildValueRecord(person);
            // Two records built from the same, unchanged values are equal.
            Assert.True(before.Equals(_session.PersistenceProvider.BuildValueRecord(person)));

            person.BirthDate = null;
            BusinessObjectRecord after = _session.PersistenceProvider.BuildValueRecord(person);

            Assert.False(before.Equals(after));
            // With the second argument true, Equals throws on a conflict instead of returning
            // false, and the message names the property and the old value.
            var exception = Assert.Throws<ConcurrencyException>(() => before.Equals(after, true));
            Assert.StartsWith("Property 'BirthDate' has conflicting values: ", exception.Message);
            Assert.Contains("1980", exception.Message);

            var named = new BusinessObjectRecord();
            named.Add("Name", "Jan", ConversionOptions.None);
            var mailed = new BusinessObjectRecord();
            mailed.Add("Email", "Jan", ConversionOptions.None);
            // The same value under another property name still makes the records differ, so names
            // are part of the comparison.
            Assert.False(named.Equals((object)mailed));
        }

        private static readonly DateTime Noon = new DateTime(2020, 1, 1, 12, 0, 0);

        /// <summary>
        /// Each entry holds a rule label, two values, and whether Compare should call the values
        /// equal.
        /// </summary>
        public static IEnumerable<object[]> Comparisons()
        {
            // Dates 900 milliseconds apart count as equal, within the one-second tolerance the
            // label names.
            yield return Comparison("dates within a second", Noon, Noon.AddMilliseconds(900), true);
            yield return Comparison("equal bytes", new byte[] { 1, 2 }, new byte[] { 1, 2 }, true);
            yield return Comparison("other bytes", new byte[] { 1, 2 }, new byte[] { 1, 3 }, false);
            // XML compares by content: element order, whitespace, comments, the declaration and
            // the prefix are ignored, while a changed value is not.
            yield return Comparison("xml in another order, layout and prefix",
                "<a xmlns='urn:x'><b>1</b><c>2</c></a>",
                "<?xml version='1.0'?><p:a xmlns:p='urn:x'>\n  <!-- note -->\n  <p:c>2</p:c>\n  <p:b>1</p:b>\n</p:a>", true);
            yield return Comparison("xml with another value", "<a xmlns='urn:x'><b>1</b></a>", "<a xmlns='urn:x'><b>2</b></a>", false);
            // An enum equals both its name and its number, while an int and a long of the same
            // value do not.
            yield return Comparison("enum and its name", DayOfWeek.Monday, "Monday", true);
            yield return Comparison("enum and its number", DayOfWeek.Monday, 1, true);
            yield return Comparison("numbers of another type", 1, 1L, false);
        }

        private static object[] Comparison(string rule, object first, object second, bool expected)
        {
            return new[] { rule, first, second, expected };
        }

        [Theory]
        [MemberData(nameof(Comparisons))]
        public void ComparesValuesByTheRuleOfTheirType(string rule, object first, object second, bool expected)
        {
            Assert.True(expected == BusinessObjectRecord.Compare("Value", first, second, ConversionOptions.None), rule);
        }

        [Fact]
        public void AConflictInXmlShowsWhereTheDocumentsDiffer()
        {
            // The fifth argument, true, turns a mismatch into a ConcurrencyException; for XML, the
            // message gives the path of the differing node.
            var exception = Assert.Throws<ConcurrencyException>(() => BusinessObjectRecord.Compare("Notes",
                "<a xmlns='urn:x'><b>1</b></a>", "<a xmlns='urn:x'><b>2</b></a>", ConversionOptions.None, true));

            Assert.StartsWith("Property 'Notes' holds conflicting XML documents; the differences are: ", exception.Message);
            Assert.Contains("/a[1]/b[1]", exception.Message);
        }
    }
}
