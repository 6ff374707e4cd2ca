using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Welrero.CommunicationCentre.Foundation.Query {

    /// <summary>
    /// Represents an expression that anchors and provides information about a specific entity.
    /// </summary>
    /// <remarks>
    /// 	<para>
    /// 		<see cref="Welrero.CommunicationCentre.Foundation.Query.ObjectExpression" /> is the
    ///     base class for all object-based query expressions.
    /// 	</para>
    /// </remarks>
    [Serializable]
    public abstract class ObjectExpression : Expression, ICriterionExpressionBase {
        #region Variables
        Dictionary<string, CriterionExpression> _expressions;
        Expression _baseExpression;
        [NonSerialized]
        Entity _entity;
        [NonSerialized]
        Member _member;
        #endregion

        #region Indexers
        /// <summary>
        /// Gets an instance of the <see cref="Welrero.CommunicationCentre.Foundation.Query.CriterionExpression" /> class that can be joined against.
        /// </summary>
        /// <param name="attributeName">The attribute name that corresponds to a member of the current expression entity.</param>
        /// <returns>A <see cref="Welrero.CommunicationCentre.Foundation.Query.CriterionExpression" /> that can be used to map the entity value.</returns>
        /// <exception cref="System.ArgumentNullException">The <paramref name="attributeName" /> argument is null.</exception>
        [SuppressMessage("Microsoft.Design", "CA1023:IndexersShouldNotBeMultidimensional")]
        public CriterionExpression this[string attributeName] {
            get {
                if(string.IsNullOrEmpty(attributeName)) {
                    throw new ArgumentNullException("attributeName");
                }

                return FindExpression(attributeName);
            }
        }

        private CriterionExpression FindExpression(string attributeName) {
            if(_expressions == null) {
                _expressions = new Dictionary<string, CriterionExpression>();
            }

            if(!_expressions.ContainsKey(attributeName)) {
                _expressions.Add(attributeName, new CriterionExpression(attributeName, this));
            }

            return _expressions[attributeName];
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the expression that was used as the base for expression tree construction.
        /// </summary>
        /// <value>The <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression" /> that was used as the base when constructing the expression tree.</value>
        /// <exception cref="System.InvalidOperationException">The underlying <see cref="System.IDisposable.Dispose()" /> method has been called.</exception>
        public override Expression BaseExpression {
            get {
                if(IsDisposed) {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Disposed_GetProperty, "BaseExpression", GetType().Name));
                }

                return _baseExpression;
            }
            protected internal set {
                _baseExpression = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Welrero.CommunicationCentre.Foundation.Query.ExpressionBuilder" /> that the current <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression" /> instance is associated with.
        /// </summary>
        /// <value>The <see cref="Welrero.CommunicationCentre.Foundation.Query.ExpressionBuilder" /> that the current <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression" /> instance is associated with.</value>
        public override ExpressionBuilder Builder {
            get {
                if(_baseExpression == null) {
                    return null;
                }

                return _baseExpression.Builder;
            }
        }

        /// <summary>
        /// Gets the entity that this expression works against, or anchors to.
        /// </summary>
        /// <value>An <see cref="Welrero.CommunicationCentre.Foundation.Persistence.Schema.Entity" /> that provides information about the entity.</value>
        /// <exception cref="System.InvalidOperationException">The underlying <see cref="System.IDisposable.Dispose()" /> method has been called.</exception>
        public virtual Entity Entity {
            get {
                if(IsDisposed) {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Disposed_GetProperty, "Entity", GetType().Name));
                }

                if(_entity == null) {
                    if(Member != null) {
                        _entity = Member.IsRelational ? Member.LinkedMember.DeclaringEntity : Member.DeclaringEntity;
                    }
                    else if(Builder != null && Builder.Entity != null) {
                        _entity = Builder.Entity;
                    }
                }

                return _entity;
            }
        }

        /// <summary>
        /// Gets the <see cref="Welrero.CommunicationCentre.Foundation.Persistence.Schema.Member" /> that provides the underlying metadata information for the expression, or its base.
        /// </summary>
        /// <value>The <see cref="Welrero.CommunicationCentre.Foundation.Persistence.Schema.Member" /> the expression works against, or the <see cref="Welrero.CommunicationCentre.Foundation.Persistence.Schema.Member" /> the base expression works against.</value>
        /// <exception cref="System.InvalidOperationException">The underlying <see cref="System.IDisposable.Dispose()" /> method has been called.</exception>
        public virtual Member Member {
            get {
                if(IsDisposed) {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Disposed_GetProperty, "Member", GetType().Name));
                }

                if(_member == null && _baseExpression is ObjectExpression) {
                    var se = this as SelectExpression;

                    Entity entity = ((ObjectExpression)((se != null) ? BaseExpression.BaseExpression : _baseExpression)).Entity;
                    var criterion = (se != null) ? BaseExpression as CriterionExpression : this as CriterionExpression;

                    if(criterion != null) {
                        if(entity == null) {
                            throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "'{0}' is not a valid criterion", criterion.MemberName));
                        }

                        _member = entity.AllMembers.FirstOrDefault(m => string.Equals(m.Alias, criterion.MemberName, StringComparison.OrdinalIgnoreCase) ||
                                                                        string.Equals(m.Name, criterion.MemberName, StringComparison.OrdinalIgnoreCase));

                        if(_member == null) {
                            throw new InvalidOperationException(string.Format(CultureInfo.CurrentUICulture, Resources.InvalidExpressionInvalidMember, criterion.MemberName, entity.EntityType.Name));
                        }
                    }
                }

                return _member;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden in derived classes, determines whether the current <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression" /> is in a valid state with respect to a set of warning conditions.
        /// </summary>
        /// <param name="validationFailures">A collection of <see cref="System.String" /> instances that are used to track error conditions.</param>
        /// <returns><c>true</c> if the <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression" /> is valid; otherwise, <c>false</c>.</returns>
        public override bool IsValid(Collection<string> validationFailures) {
            if(!base.IsValid(validationFailures)) {
                if(validationFailures == null) {
                    return false;
                }
            }

            if(Builder == null) {
                if(validationFailures == null) {
                    return false;
                }

                validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "Builder"));
            }
            else if(!Builder.IsValid(validationFailures)) {
                if(validationFailures == null) {
                    return false;
                }
            }

            try {
                if(Entity == null) {
                    if(validationFailures == null) {
                        return false;
                    }

                    validationFailures.Add(string.Format(CultureInfo.CurrentUICulture, Resources.MissingPropertyValue, GetType().Name, "Entity"));
                }
            }
            catch(InvalidOperationException e) {
                if(validationFailures == null) {
                    return false;
                }

                validationFailures.Add(e.Message);
            }

            return (validationFailures == null) || (validationFailures.Count == 0);
        }

        /// <summary>
        /// Determines whether the <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression" /> is a ValueExpression
        /// </summary>
        /// <returns><c>true</c> if the current <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression" /> is a ValueExpression
        /// otherwise, <c>false</c></returns>
        public override bool IsValueExpression() {
            return true;
        }

        /// <summary>
        /// Releases the resources consumed by the <see cref="Welrero.CommunicationCentre.Foundation.Query.Expression" /> instance.
        /// </summary>
        /// <param name="includeManaged"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool includeManaged) {
            if(!IsDisposed) {
                if(includeManaged) {
                    if(_baseExpression != null) {
                        _baseExpression.Dispose();
                        _baseExpression = null;
                    }

                    if(_entity != null) {
                        _entity = null;
                    }

                    if(_expressions != null) {
                        _expressions = null;
                    }

                    if(_member != null) {
                        _member = null;
                    }
                }
            }

            base.Dispose(includeManaged);
        }
        #endregion
    }
}
