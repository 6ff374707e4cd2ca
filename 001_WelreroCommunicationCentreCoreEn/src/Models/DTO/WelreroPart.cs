using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	/// <summary>
	/// A part of the Welrero System (JavaScript) that shows dynamic data based
	/// on an SQL query
	/// </summary>
	public class WelreroPartDefinitionDTO : BaseEntity, IBusinessObject
	{
	    public Guid Id { get; set; }

	    /// <summary>
	    /// Name of the tab that shows the search results
	    /// </summary>
	    public string Name { get; set; }

	    /// <summary>
	    /// Textual description of this Welrero WelreroPart
	    /// </summary>
	    public string Description { get; set; }

	    /// <summary>
	    /// When this definition was created
	    /// </summary>
	    public DateTime CreatedOn { get; set; }

	    /// <summary>
	    /// Unique identifier of the user that created this definition
	    /// </summary>
	    public string CreatedById { get; set; }

	    /// <summary>
	    /// When this definition was last modified
	    /// </summary>
	    public DateTime LastModifiedOn { get; set; }

	    /// <summary>
	    /// Unique identifier of the user that last modified this definition
	    /// </summary>
	    public string ModifiedById { get; set; }

	    /// <summary>
	    /// SQL query that is used in the Welrero system to display information
	    /// </summary>
	    public string ViewDefinitionSql { get; set; }

	    /// <summary>
	    /// C# Type that will be mapped to the results of the above SQL queries
	    /// </summary>
	    public string Type { get; set; }

	    /// <summary>
	    /// Name of the column in which the search results can be sorted by clicking
	    /// on the column name
	    /// </summary>
	    public string SortColumnName { get; set; }

	    /// <summary>
	    /// If the column is columns in sorted order, this holds one of ASC or DESC
	    /// </summary>
	    public string SortDirection { get; set; }

	    /// <summary>
	    /// Collection of <see cref="WelreroPartFieldDTO"/> objects that represent search fields for this widget
	    /// </summary>
	    public virtual ICollection<WelreroPartFieldDTO> Fields { get; set; }
	}

	/// <summary>
	/// Field in the <see cref="WelreroPartDefinitionDTO"/>. <see cref="WelreroPartDefinitionDTO"/>s
	/// are object that abstract search in the database. These Field are displayed on the screen and user can enter the data
	/// such as date that the place of work starts to perform the search
	/// </summary>
	public class WelreroPartFieldDTO
	{
	    /// <summary>
	    /// ID and name of a parameter that will be passed to the SQL query
	    /// This parameter is also named as the HTML form element that will have
	    /// it's value's passed to the SQL FROM clause
	    /// </summary>
	    public Guid Id { get; set; }
	    
	    public string Name { get; set; }
	    public string ParameterName { get; set; }
	    

	    public string ListItemsSql { get; set; }

	    public string SearchQuerySql { get; set; }
	    
	    public string Description { get; set; }
	    public DateTime CreatedOn { get; set; }
	    public string CreatedById { get; set; }
	    public DateTime LastModifiedOn { get; set; }
	    public string ModifiedById { get; set; }

	    public int Position { get; set; }

	    public Type DataType { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public DTO.Enums.WelreroPartControlType? ControlType { get; set; }

        public bool IsBetween { get; set; }
        
        public List<string> Choices { get; set; }
    }
}
