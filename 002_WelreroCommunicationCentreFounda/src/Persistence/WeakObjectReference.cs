/*
 * Holds an object through a WeakReference so the runtime can still collect it, and reports whether
 * it is alive, returns it, and compares holders by their targets. A null value creates no weak
 * reference, so every member checks for a null _reference: IsAlive is then true, Target null and
 * the hash 0. Two different holders are equal only while both targets are reachable and
 * object.Equals matches them.
 */
using System;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    /// <summary>
    /// Object reference that stays alive even when pointing to a disposed object <br/>
    /// Accessing <see cref="Target"/> will return <c>NULL</c> if there are no more strong references to the object
    /// </summary>
    public class WeakObjectReference : IEquatable<WeakObjectReference>
    {

        /// <summary>
        /// Stays null when the holder is built from null; it is never reassigned after
        /// construction.
        /// </summary>
        private WeakReference _reference;


        /// <summary>
        /// Creates a new <see cref="WeakObjectReference"/>
        /// </summary>
        /// <param name="value">value to reference</param>
        public WeakObjectReference(object value)
        {
            // Skipping null leaves _reference null, the empty case that IsAlive, Target and
            // GetHashCode test for.
            if (value != null)
            {
                _reference = new WeakReference(value);
            }
        }


        // PROPERTIES


        /// <summary>
        /// Gets whether the <see cref="Target"/> is still referenced
        /// </summary>
        public bool IsAlive
        {
            get
            {
                // A holder built from null counts as alive, even though its Target is null.
                if (_reference == null)
                    return true;

                return _reference.IsAlive;
            }
        }

        /// <summary>
        /// Gets the target reference. May be <c>NULL</c>
        /// </summary>
        public object Target
        {
            get
            {
                if (_reference != null)
                {
                    return _reference.Target;
                }
                return null;
            }
        }


        // METHODS


        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as WeakObjectReference);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            if (_reference != null)
            {
                // The hash follows the target's own GetHashCode, so holders of equal targets hash
                // alike; once the target is collected the result becomes 0.
                object target = _reference.Target;
                if (target != null)
                {
                    return target.GetHashCode();
                }
                return 0;
            }
            else
            {
                return 0;
            }
        }


        // IEQUALABLE IMPLEMENTATION


        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(WeakObjectReference other)
        {
            // The identity check comes first, so a holder equals itself even after its target is
            // gone or when it was built from null.
            if ((object)other == (object)this)
                return true;

            // If Target is non-null but other.Target was collected, object.Equals gets a null and
            // returns false.
            if (other != null && Target != null && object.Equals(other.Target, Target))
                return true;

            return false;
        }
    }
}
