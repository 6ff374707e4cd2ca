using System;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;

namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// Holds the value of a lazy loadable member of a business object (the field named by the
    /// member's ValueHolderField in the mapping). When the object enters a session's context, the
    /// context passes the session, the object and the member (SetParameters); the first read of
    /// <see cref="Value"/> then loads the value through <see cref="LazyLoad"/>. A value that is
    /// assigned counts as loaded.
    /// </summary>
    /// <typeparam name="T">The type of the value: a business object or a collection of them.</typeparam>
    [Serializable]
    public abstract class ValueHolderBase<T> : IValueHolder
    {
        private T _underlyingValue;

        protected ValueHolderBase()
        {
        }

        /// <summary>
        /// Loads the value from the session when it is not loaded yet.
        /// </summary>
        protected abstract void LazyLoad();

        public bool LazyLoaded { get; protected set; }

        protected Session Session { get; private set; }

        protected BusinessObject Parent { get; private set; }

        protected Member LazyLoadedMember { get; private set; }

        /// <summary>
        /// The value as it is held, without loading it.
        /// </summary>
        public T UnderlyingValue
        {
            get { return _underlyingValue; }
            set { _underlyingValue = value; }
        }

        /// <summary>
        /// The value, loaded first when needed.
        /// </summary>
        public T Value
        {
            get
            {
                LazyLoad();
                return _underlyingValue;
            }
            set
            {
                _underlyingValue = value;
                LazyLoaded = true;
            }
        }

        void IValueHolder.SetParameters(Session session, BusinessObject parent, Member lazyLoadedMember)
        {
            Session = session;
            Parent = parent;
            LazyLoadedMember = lazyLoadedMember;
        }

        object IValueHolder.Value
        {
            get { return Value; }
            set { Value = (T)value; }
        }

        object IValueHolder.UnderlyingValue
        {
            get { return _underlyingValue; }
        }
    }
}
