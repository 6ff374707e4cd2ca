using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// Three values kept together, of which the third can be replaced. Two tuples are equal when
    /// their values are equal, so a list finds a tuple by its values.
    /// </summary>
    [Serializable]
    public class Tuple<T1, T2, T3> : IEquatable<Tuple<T1, T2, T3>>
    {
        public Tuple(T1 first, T2 second, T3 third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public T1 First { get; private set; }

        public T2 Second { get; private set; }

        public T3 Third { get; set; }

        public bool Equals(Tuple<T1, T2, T3> other)
        {
            return other != null
                && EqualityComparer<T1>.Default.Equals(First, other.First)
                && EqualityComparer<T2>.Default.Equals(Second, other.Second)
                && EqualityComparer<T3>.Default.Equals(Third, other.Third);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Tuple<T1, T2, T3>);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T1>.Default.GetHashCode(First) ^ EqualityComparer<T2>.Default.GetHashCode(Second);
        }
    }
}
