using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class BusinessObjectDTO : IBusinessObject
    {
        public virtual Guid Id { get; set; }

        [JsonIgnore]
        public string CreatedById { get; set; }

        [JsonIgnore]
        public DateTime CreatedOn { get; set; }

        [JsonIgnore]
        public string ModifiedById { get; set; }

        [JsonIgnore]
        public DateTime LastModifiedOn { get; set; }

        /// <summary>
        /// Assesses whether today is between the start and end dates or start and end dates are null
        /// </summary>
        /// <returns>
        ///     True= today &amp;gt;= startdate &amp;&amp; today &amp;lt;= enddate | null
        ///     <br/>False= today &amp;lt; startdate || today &amp;gt; enddate
        /// </returns>
        public bool IsCurrent(DateTime? referenceDate = null)
        {
            var isCurrent = true;
            if(referenceDate == null) referenceDate = DateTime.Now;
            var @this = this as ITransientBusinessObject;
            if (@this != null)
            {
                if (@this.StartDate != null && (@this.StartDate?.Date ?? (DateTime?)null) > (referenceDate?.Date ?? (DateTime?)null))
                {
                    isCurrent = false;
                }
                else if (@this.EndDate != null && (@this.EndDate?.Date ?? (DateTime?)null) < (referenceDate?.Date ?? (DateTime?)null))
                {
                    isCurrent = false;
                }
            }
            return isCurrent;
        }

        public override string ToString()
        {
            var result = "";
            PropertyInfo getName = GetType().GetProperty("Name");
            if (getName == null)
            {
                result = Id.ToString();
            }
            else
            {
                result = getName.GetValue(this, null) as string;
            }
            return result;
        }
    }
}
