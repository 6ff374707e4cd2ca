/*
 * Static helpers shared by the registry's data layer. The paging methods order a query by a named
 * member, take one page and report page counts, optionally after a date filter that ApplyFilter
 * builds at runtime. The image helpers read an upload, shrink it with ScaleImage to the configured
 * maximum and store it as a BinaryFormatter blob. ImageToBase64 later reads that blob back as a
 * Bitmap, shrinks it again and returns it as Base64. The characteristic helpers query the
 * definitions that apply to a holder type and add a blank value for each definition the holder
 * lacks, while other members compare addresses, resolve the logged-on user and read connection
 * strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Microsoft.IdentityModel.Claims;
using Welrero.CommunicationCentre.Core.EntityCore.Facade;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;
using AutoMapper;
using System.Diagnostics.CodeAnalysis;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
	/// <summary>
	/// Holds only static members and keeps no state besides operationMap, so its methods can be
	/// called in any order.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class HelperMethods
	{ 
		/// <summary>
		/// Orders by orderBy, skips (page - 1) * pageSize rows, takes one page and maps it with
		/// AutoMapper. With isCurrent true, only rows whose Date (or StartDate, see ApplyFilter) is
		/// at or after now are kept. page is 1-based, and pageSize must not be zero because it
		/// divides the total.
		/// </summary>
		public static async Task<PagedResults<TReturn>> CreateMappedPagedResults<T, TReturn>(IQueryable<T> queryable, int page, int pageSize, string orderBy, bool ascending, bool? isCurrent = null)
		{
			// Example: page 3 with pageSize 20 skips 40 rows, and page 1 skips none.
			var skipAmount = pageSize * (page - 1);
			List<T> iqueryable;

			if (isCurrent == true)
			{
				// An empty orderBy picks a default: StartDate for every type not named Meeting,
				// and Date for Meeting. A non-empty orderBy is kept as given.
				if (typeof(T).Name != "Meeting" && orderBy == "")
				{
					orderBy = "StartDate";
				}
				else if (orderBy == "")
				{
					orderBy = "Date";
				}
				FilterOperation filterOper = FilterOperation.GreaterThanOrEqual;
				DateTime now = DateTime.Now;

				// The filter names Date; ApplyFilter switches to StartDate on types that lack a
				// Date member.
				Expression<Func<T, bool>> filterExpress = ApplyFilter<T, DateTime>("Date", filterOper, now);

				// Where runs before ordering, Skip and Take, and ToList runs the query so the page
				// is in memory before mapping.
				queryable = queryable.Where(filterExpress);
				iqueryable = queryable.OrderByPropertyOrField(orderBy, ascending).Skip(skipAmount).Take(pageSize).ToList();
			}
			else
			{
				if (orderBy == "")
				{
					orderBy = "Id";
				}
				
				iqueryable = queryable.OrderByPropertyOrField(orderBy, ascending).Skip(skipAmount).Take(pageSize).ToList();
			}
			IEnumerable<TReturn> mappedQueryResults = Mapper.Map<IEnumerable<TReturn>>(iqueryable);

			// Counts all rows of queryable, after the date filter when isCurrent is true, before
			// ordering and paging.
			int totalRecordCount = await queryable.CountAsync();
			var queryResult = iqueryable.ToList();
			int remainder = totalRecordCount % pageSize;

			// Ceiling division: 45 records at pageSize 20 give 2 full pages plus 1 for the
			// remainder of 5, so 3 pages.
			int totalPageCount = (totalRecordCount / pageSize) + (remainder == 0 ? 0 : 1);
			// PageSize reports the number of rows actually returned, which is less than the
			// requested size on the last page.
			return new PagedResults<TReturn>
			{
				Results = mappedQueryResults,
				PageNumber = page,
				PageSize = queryResult.Count,
				TotalNumberOfPages = totalPageCount,
				TotalNumberOfRecords = totalRecordCount
			};

		}

		/// <summary>
		/// Uses the same paging as CreateMappedPagedResults, but synchronously and without mapping
		/// or a date filter; orderBy is passed on without a default.
		/// </summary>
		public static PagedResults<TReturn> CreatePagedResults<TReturn>(IQueryable<TReturn> queryable, int page, int pageSize, string orderBy, bool ascending)
		{
			var skipAmount = pageSize * (page - 1);
			var iqueryable = queryable.OrderByPropertyOrField(orderBy, ascending).Skip(skipAmount).Take(pageSize);

			int totalRecordCount = queryable.Count();
			var queryResult = iqueryable.ToList();
			int remainder = totalRecordCount % pageSize;

			int totalPageCount = (totalRecordCount / pageSize) + (remainder == 0 ? 0 : 1);
			return new PagedResults<TReturn>
			{
				Results = queryResult,
				PageNumber = page,
				PageSize = queryResult.Count,
				TotalNumberOfPages = totalPageCount,
				TotalNumberOfRecords = totalRecordCount
			};

		}

		public static Address EnrichAddress(this Address address, string type,  List<AddressType> addressTypes)
		{
			// Takes the first type, in list order, whose Name contains type as a substring; the
			// list must hold one, as its Id is read next.
			var addressType = addressTypes.Where(at => at.Name.Contains(type)).FirstOrDefault();
			
			address.AddressTypeId = addressType.Id;
			address.AddressType = addressType;
			address.ObjectName = address.ToString();

			return address;
		}
		/// <summary>
		/// The address type name chooses how both addresses are read: Bezoekadres, Postadres and
		/// Factuuradres compare as physical addresses, Telefoon, Fax and Mobiel as phone numbers,
		/// and any other name as a digital address. The stored address is mapped with AutoMapper to
		/// the same DTO type before its fields are compared.
		/// </summary>
		public static bool AreAddressesEqual(string derivedAddressType, AddressDTO receivedAddress, Address addressFromDb)
		{
			bool withinSameAddressRange;

			switch (derivedAddressType)
			{
				case "Bezoekadres":
				case "Postadres":
				case "Factuuradres":
					// receivedAddress must be of the DTO type that matches derivedAddressType;
					// otherwise the as cast yields null and reading its fields throws.
					var physicalAddress = receivedAddress as PhysicalAddressDTO;
					var mappedAddress = Mapper.Map<PhysicalAddressDTO>(addressFromDb);

					// A null field on the received address counts as an empty string, and each
					// field must match exactly, case included.
					withinSameAddressRange = ((physicalAddress.AdditionalAddressRow ?? "") == mappedAddress.AdditionalAddressRow &&
											(physicalAddress.OrganizationName ?? "") == mappedAddress.OrganizationName &&
											(physicalAddress.Attn ?? "") == mappedAddress.Attn &&
											(physicalAddress.StreetName ?? "") == mappedAddress.StreetName &&
											(physicalAddress.Number ?? "") == mappedAddress.Number &&
											(physicalAddress.Annex ?? "") == mappedAddress.Annex &&
											(physicalAddress.PostalCode ?? "") == mappedAddress.PostalCode &&
											(physicalAddress.Place ?? "") == mappedAddress.Place &&
											(physicalAddress.Country ?? "") == mappedAddress.Country);

					break;
				case "Telefoon":
				case "Fax":
				case "Mobiel":
					var phoneNumber = receivedAddress as PhoneNumberDTO;
					var mappedPhoneNumber = Mapper.Map<PhoneNumberDTO>(addressFromDb);
					withinSameAddressRange = ((phoneNumber.CountryCode ?? "") == mappedPhoneNumber.CountryCode &&
												(phoneNumber.AreaCode ?? "") == mappedPhoneNumber.AreaCode &&
												(phoneNumber.Number ?? "") == mappedPhoneNumber.Number); //Intentionally leaving out extension
					break;
				default:
					var digitalAddress = receivedAddress as DigitalAddressDTO;
					var mappedDigitalAddress = Mapper.Map<DigitalAddressDTO>(addressFromDb);
					// Only the Address text is compared for digital addresses.
					withinSameAddressRange = ((digitalAddress.Address ?? "") == mappedDigitalAddress.Address);
					break;
			}

			return withinSameAddressRange;
		}

		/// <summary>
		/// size is the byte count, not the string length: 16 bytes give a 24-character Base64
		/// string, four characters for every three bytes rounded up.
		/// </summary>
		public static String CreateSalt(int size)
		{
			//Generate a cryptographic random number 
			using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
			{
				byte[] buff = new byte[size];
				rng.GetBytes(buff);
				return Convert.ToBase64String(buff);
			}
		}


		/// <summary>
		/// Fits the size into a fixed 230 by 150 box while keeping the aspect ratio; smaller sizes
		/// are scaled up until they touch the box.
		/// </summary>
		public static Size ResizeKeepAspect(this Size src)
		{
			int width = src.Width;
			int height = src.Height;
			Int32 maxWidth = 230;
			Int32 maxHeight = 150;
			//Evaluating horizontal scaling
			double ratioX = (double)maxWidth / width;
			//Evaluating vertical scaling
			double ratioY = (double)maxHeight / height;

			//Choosing the lowest scale value
			double ratio = Math.Min(ratioX, ratioY);

			// Example: 460 by 200 gives ratios 0.5 and 0.75, and the lower, 0.5, yields 230 by
			// 100. The casts truncate, so fractional pixels are dropped.
			int newWidth = (int)(width * ratio);
			int newHeight = (int)(height * ratio);

			return new Size(newWidth, newHeight);
		}

		/// <summary>
		/// Attempt to cast binary into an image and resize it keeping the aspect ratio
		/// If it's not an image, don't return it.
		/// </summary>
		public static string ImageToBase64(byte[] imageArray)
		{
			// Reads blobs written by UploadImage or ImageToByteArray, which serialize the image
			// with BinaryFormatter.
			using (var ms = new MemoryStream(imageArray))
			{
				BinaryFormatter bf = new BinaryFormatter();
				// The binder throws on every type but Bitmap, and the catch below turns that into
				// a null result.
				bf.Binder = new BitmapSerializationBinder();

				try
				{
					var objectToMemoryStream = bf.Deserialize(ms);
					if (objectToMemoryStream == null)
					{
						return null;
					}
					else
					{
						// The display size always comes from ResizeKeepAspect, so the result fits
						// 230 by 150 whatever the stored size.
						Size newSize = ((objectToMemoryStream as Bitmap).Size).ResizeKeepAspect();

						using (var sourceImage = objectToMemoryStream as System.Drawing.Bitmap)
						using (var resizedImage = new Bitmap(sourceImage, newSize))
						{
							var converter = new ImageConverter();

							// ImageConverter turns the resized bitmap into a byte array, which is then
							// Base64 encoded.
							return Convert.ToBase64String((byte[])converter.ConvertTo(resizedImage, typeof(byte[])));
						}
					}
				}
				catch
				{
					// Any failure, whether in deserialization, a rejected type or resizing, gives
					// null instead of an exception.
					return null;
				}
			}
		}

		/// <summary>
		/// Only allows bitmaps to be read from stored binary images
		/// </summary>
		private sealed class BitmapSerializationBinder : SerializationBinder
		{
			/// <summary>
			/// BinaryFormatter calls this for each type in the stream; only the exact full name of
			/// Bitmap is accepted, whatever the assembly name.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(Bitmap).FullName)
				{
					return typeof(Bitmap);
				}
				throw new SerializationException("Unexpected type " + typeName);
			}
		}

		/// <summary>
		/// Uploads a file to the database with lastmodifiedon and modifiedbyid and stores it as the image of the party
		/// </summary>
		public static void UploadImage(HttpFileCollection files, PartyDTO party)
		{
			// Only the first posted file is used; with no files, an InvalidOperationException is
			// thrown below.
			var uploadFile = files.Count > 0 ? files[0] : null;

			if (uploadFile != null)
			{
				//Read image as byte[]
				Byte[] binaryObject = null;
				using (var binaryReader = new MemoryStream())
				{
					uploadFile.InputStream.CopyTo(binaryReader);
					binaryObject = binaryReader.ToArray();
				}

				// Limits come from application settings; the image is scaled only when it exceeds
				// either of them, so smaller images keep their size.
				var imageHeight = Properties.Settings.Default.UploadControl_MaximumHeight;
				var imageWidth = Properties.Settings.Default.UploadControl_MaximumWidth;

				// Scale the image to the defined scale
				using (var imageStream = new MemoryStream(binaryObject))
				using (var originalImage = System.Drawing.Image.FromStream(imageStream))
				{
					var image = originalImage;
					if (image.Height > imageHeight || image.Width > imageWidth)
					{
						// The out sizes are not needed here; the returned bitmap replaces image.
						image = ScaleImage(imageWidth, imageHeight, image, out int scaledWidth, out int scaledHeight);
					}

					// Convert the scaled image back to byte[]
					using (image != originalImage ? image : null)
					using (var ms = new MemoryStream())
					{
						BinaryFormatter bf = new BinaryFormatter();
						// The stored blob is a serialized Image, which ImageToBase64 later reads back
						// with a binder that accepts only Bitmap.
						bf.Serialize(ms, image);
						binaryObject = ms.ToArray();
					}
				}

				// Falls back to Unknown outside a request or when there is no authenticated name.
				string username = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
				//If there is an image, make sure that it gets saved to the database as a binary object, 
				//using the raw parameters in sql rather then the EntityFramework prevents leading and trailing zero bytes from being trimmed.
				var parameters = new Dictionary<string, object> {
																	{"@image", binaryObject },
																	{ "@lastModifiedOn", DateTime.Now },
																	{ "@modifiedById", username },
																	{ "@partyId", party.Id }
																};
				string updateBinaryImageFieldStatement = @"
					UPDATE
						Party
					SET
						Party.Image = @image,
						Party.LastModifiedOn = @lastModifiedOn,
						Party.ModifiedById = @modifiedById
					WHERE
						Party.Id = @partyId";

				// Only the Image, LastModifiedOn and ModifiedById columns of the party row with
				// party.Id change; party itself is not updated in memory.
				SqlHelper.ExecuteSqlStatement(updateBinaryImageFieldStatement, parameters);
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Runs the same read, scale and serialize steps as UploadImage but returns the bytes
		/// instead of writing them; a null file throws InvalidOperationException.
		/// </summary>
		public static byte[] ImageToByteArray(HttpPostedFileBase file)
		{
			if (file != null)
			{
				//Read image as byte[]
				Byte[] binaryObject = null;
				using (var binaryReader = new MemoryStream())
				{
					file.InputStream.CopyTo(binaryReader);
					binaryObject = binaryReader.ToArray();
				}

				var imageHeight = Properties.Settings.Default.UploadControl_MaximumHeight;
				var imageWidth = Properties.Settings.Default.UploadControl_MaximumWidth;

				// Scale the image to the defined scale
				var image = System.Drawing.Image.FromStream(new MemoryStream(binaryObject));
				if (image.Height > imageHeight || image.Width > imageWidth)
				{
					image = ScaleImage(imageWidth, imageHeight, image, out int scaledWidth, out int scaledHeight);
				}

				// Convert the scaled image back to byte[]
				using (var ms = new MemoryStream())
				{
					BinaryFormatter bf = new BinaryFormatter();
					bf.Serialize(ms, image);
					binaryObject = ms.ToArray();
				}

				return binaryObject;
			}
			else
			{
				throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// These are the operations ApplyFilter can build; operationMap pairs each with its
		/// expression node type.
		/// </summary>
		public enum FilterOperation { Equal, NotEqual, LessThan, LessThanOrEqual, GreaterThan, GreaterThanOrEqual };

		/* here we acumulate operations mapping with linq epressions */
		static Dictionary<FilterOperation, ExpressionType> operationMap = new Dictionary<FilterOperation, ExpressionType>() {
		{ FilterOperation.Equal, ExpressionType.Equal },
		{ FilterOperation.NotEqual, ExpressionType.NotEqual },
		{ FilterOperation.LessThan, ExpressionType.LessThan },
		{ FilterOperation.LessThanOrEqual, ExpressionType.LessThanOrEqual },
		{ FilterOperation.GreaterThan, ExpressionType.GreaterThan },
		{ FilterOperation.GreaterThanOrEqual, ExpressionType.GreaterThanOrEqual }
	};

		/// <summary>
		/// Builds x =&gt; x.filterField op filterValue for use in a LINQ query. A missing member
		/// falls back to StartDate, and a MissingMemberException is thrown if that is missing too.
		/// </summary>
		public static Expression<Func<TObject, bool>> ApplyFilter<TObject, TValue>(string filterField, FilterOperation filterOper, TValue filterValue)
		{
			// types and property or field members
			Type objectType = typeof(TObject);

			if (objectType.GetProperty(filterField) == null && objectType.GetField(filterField) == null)
			{
				//If not fallback to the historic name
				filterField = "StartDate";
				//If a fixed start date field fails again, throw an exception, something is seriously wrong.
				if (objectType.GetProperty(filterField) == null && objectType.GetField(filterField) == null)
				{
					throw new MissingMemberException(objectType.Name, filterField);
				}
			}

			// code for filtering
			if (!operationMap.TryGetValue(filterOper, out var expressionOperType))
			{
				// Every enum value is in operationMap, so this is reached only for a value cast
				// from an undefined integer.
				throw new ArgumentOutOfRangeException("filterOper", filterOper, "Invalid filter operation");
			}

			ParameterExpression paramExpr = Expression.Parameter(objectType); // Represents the argument Func expects
			MemberExpression fieldOrProp = Expression.PropertyOrField(paramExpr, filterField); // links the above to the given "object.propertyname"
			// filterValue must not be null, because its runtime type is read.
			ConstantExpression filterValueExpr = Expression.Constant(filterValue, filterValue.GetType()); // Represents the value to compare with
			// Converts the constant when the types differ: a DateTime value compared with a
			// DateTime? property becomes a nullable constant, so MakeBinary gets matching operand
			// types.
			Expression filetValueConvExpr = (filterValueExpr.Type != fieldOrProp.Type)
											? Expression.Convert(filterValueExpr, fieldOrProp.Type)
											: (Expression)filterValueExpr;

			BinaryExpression binExpr = Expression.MakeBinary(expressionOperType,
															 fieldOrProp, filetValueConvExpr); // This links the member expression to the parameter with its operator and value

			return Expression.Lambda<Func<TObject, bool>>(binExpr, paramExpr);
		}

		/// <summary>
		/// Clears collection references on the DTO, and for an EmployeeDTO also on its Person and
		/// Organization, which must both be set in that case. A null partyDTO is ignored.
		/// </summary>
		public static void DetachNavigationProperties(PartyDTO partyDTO)
		{
			if (partyDTO != null)
			{
				partyDTO.Administrations = null;
				partyDTO.FlexObjects = null;
				partyDTO.CharacteristicValues = null;
				partyDTO.Classifications = null;
				if (partyDTO is EmployeeDTO)
				{
					var employeeDTO = partyDTO as EmployeeDTO;
					employeeDTO.Person.FlexObjects = null;
					employeeDTO.Person.CharacteristicValues = null;
					employeeDTO.Person.Classifications = null;

					employeeDTO.Organization.FlexObjects = null;
					employeeDTO.Organization.CharacteristicValues = null;
					employeeDTO.Organization.Classifications = null;
				}
			}
		}

		/// <summary>
		/// Derives a user id from the identity name by its prefix. Names containing 0#.w| use the
		/// UPN claim, if the identity is a ClaimsIdentity and has one. Names containing 0#.f| use
		/// the text after the last pipe, so 0#.f|provider|user1 gives user1. Any other name, or a
		/// null user, gives null.
		/// </summary>
		public static string GetCurrentlyLoggedOnUserId(IPrincipal user)
		{
			IIdentity identity = user?.Identity;

			string username = null;
			if (user != null && user.Identity != null && user.Identity.Name != null)
			{
				string userIdentityName = user.Identity.Name;

				if (userIdentityName.Contains("0#.w|"))
				{
					if (identity is ClaimsIdentity claimsIdentity)
					{
						var claim = claimsIdentity.Claims.FirstOrDefault(c => c.ClaimType == ClaimTypes.Upn);
						if (claim != null)
						{
							username = claim.Value;
						}
					}
				}
				else if (userIdentityName.Contains("0#.f|"))
				{
					username = userIdentityName.Substring(userIdentityName.LastIndexOf("|") + 1);
				}
			}

			return username;
		}
		/// <summary>
		/// Get the person of the currently logged on user
		/// </summary>
		public static PersonDTO GetCurrentlyLoggedOnPerson(IPrincipal user)
		{
			// The user id may be null when GetCurrentlyLoggedOnUserId finds none, and it is passed
			// on as is.
			var partyFacade = new PartyFacade<PersonDTO, Person>();
			string username = GetCurrentlyLoggedOnUserId(user);
			return (PersonDTO)partyFacade.GetByUserId(username);

		}

		/// <summary>
		/// Draws the image into a new Bitmap that fits inside scaleWidth by scaleHeight while
		/// keeping the aspect ratio. Example: 800 by 600 into 400 by 400 gives ratios 0.5 and
		/// 0.667; 0.5 wins, giving 400 by 300, which is also returned through the out values. The
		/// input image is left unchanged.
		/// </summary>
		public static System.Drawing.Image ScaleImage(int scaleWidth, int scaleHeight, System.Drawing.Image imageToScale, out int scaledWidth, out int scaledHeight)
		{
			// This method resizes an image and creates an in-memory
			// System.Drawing.Image object which is returned
			System.Drawing.Image objImage_Thumbnail = null;

			// Get the 'real' width and height of the image
			var realWidth = imageToScale.Width;
			var realHeight = imageToScale.Height;

			//Evaluating horizontal scaling
			double ratioX = (double)scaleWidth / realWidth;

			//Evaluating vertical scaling
			double ratioY = (double)scaleHeight / realHeight;

			//Choosing the lowest scale value
			double ratio = Math.Min(ratioX, ratioY);

			// The truncating casts may drop up to one pixel from the exact scaled size.
			scaledWidth = (int)(realWidth * ratio);
			scaledHeight = (int)(realHeight * ratio);

			objImage_Thumbnail = new Bitmap(scaledWidth, scaledHeight);

			// For rescaling the image we'll need a Graphics object
			using (var objGraphics_Image_Thumbnail = Graphics.FromImage(objImage_Thumbnail))
			{
				// Draw the original image scaled into the new image
				objGraphics_Image_Thumbnail.DrawImage(imageToScale, 0, 0, scaledWidth, scaledHeight);
			}

			return objImage_Thumbnail;

		}

		/// <summary>
		/// Returns the MutationLoggingDatabase connection string when it is configured, else the
		/// default one. Both are read before the check, so the default entry must exist even when
		/// the mutation entry is set.
		/// </summary>
		public static string RetrieveMutationConnection()
		{
			var mutationConnection = System.Configuration.ConfigurationManager.ConnectionStrings["MutationLoggingDatabase"]?.ConnectionString;
			var defaultConnection = System.Configuration.ConfigurationManager.ConnectionStrings["Welrero.CommunicationCentre.Settings.Database"].ConnectionString;
			if (mutationConnection != null)
			{
				return mutationConnection;
			}
			else
			{ 
				return defaultConnection; 
			}
		}
		
		public static string RetrieveDefaultConnection()
		{
			return System.Configuration.ConfigurationManager.ConnectionStrings["Welrero.CommunicationCentre.Settings.Database"].ConnectionString;

		}

		/// <summary>
		/// Returns the holder's characteristic values, completed with a blank value for each
		/// applicable definition it lacks, and stores that list back on the holder. With
		/// selfService, existing values outside self service groups are dropped first.
		/// </summary>
		public static List<CharacteristicValueDTO> InitializeCharacteristics(ICharacteristicValueDTOHolder characteristicValueHolder, bool selfService)
		{
			List<CharacteristicDefinitionDTO> characteristicDefinitions = HelperMethods.GetCharacteristicDefinitions(characteristicValueHolder, selfService);

			var characteristicValueDtos = characteristicValueHolder.CharacteristicValues.ToList();

			if (selfService)
			{
				characteristicValueDtos = characteristicValueHolder.CharacteristicValues.Where(cv => cv.Definition.CharacteristicGroup != null && cv.Definition.CharacteristicGroup.SelfService).ToList();
			}
			else
			{
				characteristicValueDtos = characteristicValueHolder.CharacteristicValues.ToList();
			}
			// Blanks are added in definition Order, and the list is sorted again at the end
			// anyway.
			foreach (var characteristicDefinitionDto in characteristicDefinitions.OrderBy(def => def.Order))
			{
				// A value matches a definition by Id; values without a Definition never match, so
				// they don't stop a blank from being added.
				if (!characteristicValueDtos.Any(cv => cv.Definition != null && cv.Definition.Id == characteristicDefinitionDto.Id))
				{
					var characteristicValue = new CharacteristicValueDTO();

					characteristicValue.Definition = characteristicDefinitionDto;

					//Determine the type of entity that we have and attempt to create the corresponding characteristic value blank
					var characteristicValueHolderTypeName = characteristicValueHolder.GetType().Name;
					// The type name must contain DTO; the part before it, such as Person for
					// PersonDTO, picks which back reference the blank gets. Names not listed leave
					// all back references empty.
					var characteristicValueHolderName = characteristicValueHolderTypeName.Substring(0, characteristicValueHolderTypeName.IndexOf("DTO"));

					switch (characteristicValueHolderName)
					{
						case "Employee":
						case "Group":
						case "Organization":
						case "Person":
						case "GroupMembership":
						case "Party":
							var party = characteristicValueHolder as PartyDTO;
							characteristicValue.Party = party;
							break;
						case "FlexObject":
							var flexObject = characteristicValueHolder as FlexObjectDTO;
							characteristicValue.FlexObject = flexObject;
							break;
						case "Membership":
						case "RegisterSubscription":
						case "ShopOrderDetail":
						case "Registration":
						case "ContractDetail":
							var contractDetail = characteristicValueHolder as ContractDetailDTO;
							characteristicValue.ContractDetail = contractDetail;
							break;
					}
	
					characteristicValueDtos.Add(characteristicValue);
				}
			}
			//Set the characteristicvalues again, might have changed e.g. new characteristic definitions or self service
			characteristicValueHolder.CharacteristicValues = characteristicValueDtos = characteristicValueDtos.OrderBy(cv => cv.Definition.CharacteristicGroup?.Order).ThenBy(cv => cv.Definition.Order).ToList();
			// The returned list is the same instance now assigned to the holder, sorted by group
			// Order and then definition Order, with values that have no group first.
			return characteristicValueDtos;
		}

		/// <summary>
		/// Finds the definitions that apply to the holder's type and match selfService, first as
		/// Ids from raw SQL, then as entities mapped to DTOs.
		/// </summary>
		internal static List<CharacteristicDefinitionDTO> GetCharacteristicDefinitions(ICharacteristicValueDTOHolder characteristicValueHolder, bool selfService)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			Guid[] characteristicDefinitionIds = null;
			// selfService becomes 1 or 0 and is written into the SQL text to match the SelfService
			// column.
			var selectSelfService = Convert.ToInt32(selfService);

			//Determine the type of entity that we have to select the matching characteristic definitions
			var characteristicValueHolderTypeName = characteristicValueHolder.GetType().Name;
			var characteristicValueHolderName = characteristicValueHolderTypeName.Substring(0, characteristicValueHolderTypeName.IndexOf("DTO"));

			string businessObjectCharacteristicTable = null;
			string businessObjectCharacteristicWhereClause = null;

			switch (characteristicValueHolderName)
			{
				case "Employee":
				case "Group":
				case "Organization":
				case "Person":
				case "GroupMembership":
					businessObjectCharacteristicTable = "PartyCharacteristic";
					// Party types read PartyCharacteristic rows whose type equals the holder name,
					// such as Person; FlexObject reads the rows for the holder's FlexObjectTypeId.
					businessObjectCharacteristicWhereClause = $"{businessObjectCharacteristicTable}.PartyCharacteristicType = @businessObjectTypeName";
					parameters.Add("businessObjectTypeName", characteristicValueHolderName);
					break;
				case "FlexObject":
					var flexObjectTypeId = (characteristicValueHolder as FlexObjectDTO).FlexObjectTypeId;
					businessObjectCharacteristicTable = "FlexObjectTypeCharacteristic";
					businessObjectCharacteristicWhereClause = "FlexObjectTypeCharacteristic.FlexObjectTypeId = @flexObjectTypeId"; 
					parameters.Add("flexObjectTypeId", flexObjectTypeId);
					break;
				case "Membership":
				case "RegisterSubscription":
				case "ShopOrderDetail":
				case "Registration":
					throw new NotImplementedException();
			}

			// The table name is inserted three times, as the select source, the from table and the
			// join key; the where clause keeps its own named parameters.
			var dataRows = SqlHelper.ExecuteSqlStatement(String.Format(@"
				select
					{0}.Id
				from
					{1}
				join CharacteristicDefinition on CharacteristicDefinition.Id = {2}.Id
				join CharacteristicGroup on CharacteristicGroup.Id = CharacteristicDefinition.CharacteristicGroupId
				where
					{3}
				and CharacteristicGroup.SelfService = {4}
				order by
					CharacteristicGroup.[Order], CharacteristicDefinition.[Order]"
				, businessObjectCharacteristicTable, businessObjectCharacteristicTable, businessObjectCharacteristicTable, businessObjectCharacteristicWhereClause, selectSelfService)
				, parameters);


			//Get all the characteristic definitions that we need
			characteristicDefinitionIds = dataRows.Select().Select(row => new Guid(row.ItemArray[0].ToString())).ToArray();

			// Each row's first column was parsed as a Guid above; the repository then loads those
			// definitions.
			var storageRepository = new Repository<CharacteristicDefinition>();

			// Entities come back in whatever order Search gives, not the SQL order;
			// InitializeCharacteristics sorts by Order itself.
			var characteristicDefinitions = storageRepository.Search(definition => characteristicDefinitionIds.Contains(definition.Id));
			var characteristicDefinitionDTOs = new List<CharacteristicDefinitionDTO>();
			foreach (var characteristicDefintion in characteristicDefinitions)
			{
				CharacteristicDefinitionDTO characteristicDefinitionDto = Mapper.Map<CharacteristicDefinition, CharacteristicDefinitionDTO>(characteristicDefintion);

				characteristicDefinitionDTOs.Add(characteristicDefinitionDto);

			}
			return characteristicDefinitionDTOs;
		}
	}

}
