/*
 * Holds a query expression together with a non-negative limit on how many results to return,
 * defaulting to one; Clone deep-copies the expression and carries the limit over.
 */
namespace Welrero.CommunicationCentre.Foundation.Query {
	[System.Serializable()]
	public class ViewExpression : System.ICloneable {
		private int _maxResults;
		public ViewExpression() : 
				this(null, 1) {
		}
		
		public ViewExpression(Welrero.CommunicationCentre.Foundation.Query.Expression expression) : 
				this(expression, 1) {
		}
		
		public ViewExpression(Welrero.CommunicationCentre.Foundation.Query.Expression expression, int maxResults) {
			// Zero is accepted; only negative limits throw, here and in the MaxResults setter.
			if ((maxResults < 0)) {
				throw new System.ArgumentOutOfRangeException("maxResults");
			}
			this.Expression = expression;
			this._maxResults = maxResults;
		}
		
		public int MaxResults {
			get {
				return this._maxResults;
			}
			set {
				if ((value < 0)) {
					throw new System.ArgumentOutOfRangeException("value");
				}
				this._maxResults = value;
			}
		}
		
		public Welrero.CommunicationCentre.Foundation.Query.Expression Expression {
			get;
			set;
		}
		
		public object Clone() {
			ViewExpression clone = new ViewExpression();
			if ((this.Expression != null)) {
				clone.Expression = (this.Expression.Clone() as Welrero.CommunicationCentre.Foundation.Query.Expression);
			}
			clone.MaxResults = this.MaxResults;
			return clone;
		}
	}
}
