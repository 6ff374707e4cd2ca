/*
 * Keeps a principal's identifiers and a hashed password on top of BusinessObject, calling
 * OnPropertyChanged with the property's name only when a stored value actually changes. Each
 * identifier setter compares old and new values first, so assigning the same value is silent.
 * Plain password text is never stored: SetPassword and ForcePassword hash it through Cryptographer
 * with the provider named by Settings.Default.MembershipCryptographer, and ComparePassword checks
 * candidates against that hash. SetPassword skips work when the new text already matches, while
 * ForcePassword always rehashes.
 */
using Microsoft.Practices.EnterpriseLibrary.Security.Cryptography;
using System;
using System.Runtime.Serialization;

namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// Exposes the details of an actual or projected business oriented principal.
    /// </summary>
    [Serializable]
    public abstract class BusinessObjectPrincipal : BusinessObject
    {
        #region Private Attributes

        private string _userId;
        private string _userPrincipalName;
        private Guid _partyVerifierId;
        /// <summary>
        /// Holds the result of CreateHash or null, since the two password methods are the only
        /// writers and store nothing else.
        /// </summary>
        private string _password;
        private string _securityIdentifier;

        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="BusinessObjectPrincipal"/> class.
        /// </summary>
        protected BusinessObjectPrincipal()
        {
            // Minimal validation will NOT be asserted for the principal properties
            // Add the implementation explicitly to the extending class
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BusinessObjectPrincipal"/> class.
        /// </summary>
        /// <param name="info">The information for deserialization.</param>
        /// <param name="context">The context for deserialization.</param>
        protected BusinessObjectPrincipal(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the unique name to reference this instance by.
        /// </summary>
        /// <value>The unique name to reference this instance by.</value>
        public string UserId
        {
            get
            {
                return _userId;
            }

            set
            {
                // Culture-sensitive comparison in which two nulls count as equal, so assigning
                // null over null raises no notification.
                if (!String.Equals(_userId, value, StringComparison.CurrentCulture))
                {
                    _userId = value;
                    OnPropertyChanged("UserId");
                }
            }
        }

        /// <summary>
        /// Gets or sets the user principal name used for all Windows security operations. This forms part of the users Uniform Resource Identifier (URN).
        /// </summary>
        /// <value>The user principal name used for all Windows security operations.</value>
        public string UserPrincipalName
        {
            get
            {
                return _userPrincipalName;
            }

            set
            {
                if (!String.Equals(_userPrincipalName, value, StringComparison.CurrentCulture))
                {
                    _userPrincipalName = value;
                    OnPropertyChanged("UserPrincipalName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the unique identifier of the party verifier associated with the principal.
        /// </summary>
        /// <value>The unique identifier of the party verifier associated with the principal.</value>
        public Guid PartyVerifierId
        {
            get
            {
                return _partyVerifierId;
            }

            set
            {
                // The static Equals boxes both Guids and compares them by value, so reassigning an
                // equal identifier is silent.
                if (!Equals(_partyVerifierId, value))
                {
                    _partyVerifierId = value;
                    OnPropertyChanged("PartyVerifierId");
                }
            }
        }

        /// <summary>
        /// Gets the hashed password assigned to the user.
        /// </summary>
        /// <value>The hashed password assigned to the user.</value>
        public string Password
        {
            // Returns the stored hash, not the password; with no setter, changes go through
            // SetPassword or ForcePassword.
            get { return _password; }
        }

        /// <summary>
        /// Sets the password assigned to the user.
        /// </summary>
        /// <param name="password">The value to assign to the password.</param>
        public void SetPassword(string password)
        {
            // Null, empty and whitespace-only text all count as no password, for both the stored
            // hash and the new value.
            bool nullEmptyPw = string.IsNullOrWhiteSpace(_password);
            bool nullEmptyNewPw = string.IsNullOrWhiteSpace(password);
            // If both are null or empty, do not set the password.
            if (!(nullEmptyPw && nullEmptyNewPw))
            {
                bool setPw = false;
                //Only one pw is present.
                if (nullEmptyPw ^ nullEmptyNewPw)
                {
                    setPw = true;
                }
                else
                {
                    // Both have passwords,.
                    if (!Cryptographer.CompareHash(Settings.Default.MembershipCryptographer, password, _password))
                    {
                        // Passwords are different.
                        setPw = true;
                    }
                }
                if (setPw)
                {
                    // Set new password.
                    if (string.IsNullOrWhiteSpace(password))
                    {
                        _password = null;
                    }
                    else
                    {
                        _password = Cryptographer.CreateHash(Settings.Default.MembershipCryptographer, password);
                    }
                    OnPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// Validates the user's password.
        /// </summary>
        /// <param name="passwordToCompare">The password to compare against the actual password.</param>
        /// <returns><see langword="true" /> if equal; otherwise <see langword="false" /></returns>
        public bool ComparePassword(string passwordToCompare)
        {
            bool returnVal = false;
            // Null or empty candidates return false without calling the hash provider;
            // whitespace-only text is still passed to CompareHash.
            if (!String.IsNullOrEmpty(passwordToCompare))
            {
                returnVal = Cryptographer.CompareHash(Settings.Default.MembershipCryptographer, passwordToCompare, _password);
            }
            return returnVal;
        }

        /// <summary>
        /// Forces the password assigned to the user.
        /// </summary>
        /// <param name="password">The value to assign to the password.</param>
        public void ForcePassword(string password)
        {
            // Only null counts as absent here, so an empty string is hashed and stored, and any
            // non-null value is rehashed and notified even if it matches the current password;
            // nothing happens only when both are null.
            if (this._password != null || password != null)
            {
                if (password == null)
                {
                    _password = null;
                }
                else
                {
                    _password = Cryptographer.CreateHash(Settings.Default.MembershipCryptographer, password);
                }
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Gets or sets the unique security identifier attached to the principal.
        /// </summary>
        /// <value>The unique security identifier attached to the principal.</value>
        public string SecurityIdentifier
        {
            get
            {
                return _securityIdentifier;
            }

            set
            {
                // The string equality operator compares ordinally, unlike the culture-sensitive
                // checks on UserId and UserPrincipalName.
                if (_securityIdentifier != value)
                {
                    _securityIdentifier = value;
                    OnPropertyChanged("SecurityIdentifier");
                }
            }
        }

        #endregion
    }
}
