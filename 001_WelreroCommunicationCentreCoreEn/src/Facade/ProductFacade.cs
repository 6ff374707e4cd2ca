using AutoMapper;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Models.Query;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
   [ExcludeFromCodeCoverage]
   public class ProductFacade<TProductDTO, TProductEntity> : BaseFacade<TProductDTO, TProductEntity>
      where TProductDTO : ProductDTO
      where TProductEntity : Product
   {
      private Repository<Document> documentRepository;
      private Repository<Participant> participantRepository;
      private Repository<Predicate> predicateRepository;
      private Repository<ShopOrderDetail> shopOrderDetailRepository;
      private Repository<ShopProduct> shopProductRepository;

      public ProductFacade() : base()
      {
         documentRepository = new Repository<Document>();
         participantRepository = new Repository<Participant>();
         predicateRepository = new Repository<Predicate>();
         shopProductRepository = new Repository<ShopProduct>();
         shopOrderDetailRepository = new Repository<ShopOrderDetail>();
      }

      public override List<TProductDTO> GetByName(object searchTerm)
      {
         return Mapper.Map<List<TProductDTO>>(repository
             .Search((product => product.Name.Contains(searchTerm.ToString()))));
      }

      public async Task<DocumentDTO> GetDocumentById(Guid documentId)
      {
         return Mapper.Map<DocumentDTO>(await documentRepository.GetById(documentId));
      }

      /// <summary>
      /// Complete Meeting from Meetings View - Async Method ( With SQL Function - Return JSON)
      /// Dynamic Data Fields
      /// </summary>
      /// <param name="meetingId"></param>
      /// <param name="supplierName"></param>
      /// <returns></returns>
      public async Task<TProductDTO> GetMeetingById(Guid meetingId, string supplierName)
      {
         var meeting = Mapper.Map<TProductDTO>(await repository.GetById(meetingId));

         //Fetch a DYNAMIC JSON from SQL Function
         SQLFunctionHelper helper = new SQLFunctionHelper();
         meeting.Profile = helper.GetViewByFunction("meeting",supplierName, meeting.Id);

         return meeting;
      }


      /// <summary>
      /// Get List of Participants from Meeting - Function Task
      /// </summary>
      /// <param name="meetingId"></param>
      /// <param name="page"></param>
      /// <param name="pageSize"></param>
      /// <returns></returns>
      public async Task<List<ParticipantDTO>> GetParticipantsByMeetingId(Guid meetingId, int page, int pageSize)
      {
         var skip = (page - 1) * pageSize;

         // return list of pagged participants
         return Mapper.Map<List<ParticipantDTO>>(participantRepository.Search(x =>
             x.Meeting.Id == meetingId)
                     .OrderBy(x => x.ObjectName)
                     .Skip(skip)
                     .Take(pageSize)
                     .ToList());
      }

      /// <summary>
      /// Search Shop Product by Article Code ( Creation Code ) - Linq Call
      /// Return the first matching Shop Product
      /// </summary>
      /// <param name="articleCode"></param>
      /// <returns></returns>
      public ShopProductDTO GetByArticleCode(object articleCode)
      {
         return Mapper.Map<ShopProductDTO>(
             shopProductRepository.Search(sp => sp.ArticleCode == articleCode.ToString()).FirstOrDefault());

      }

      /// <summary>
      /// Linq Pagged Method for Shop Order Details of a Shop Product
      /// </summary>
      /// <param name="shopProductId"></param>
      /// <param name="page"></param>
      /// <param name="pageSize"></param>
      /// <returns></returns>
      public List<ShopOrderDetailDTO> GetShopOrderDetailsByShopProductIdPaged(Guid shopProductId, int page, int pageSize)
      {
         var skip = (page - 1) * pageSize;
         return Mapper.Map<List<ShopOrderDetailDTO>>(shopOrderDetailRepository
                        .Search(x => x.ShopProductId == shopProductId)
                        .OrderBy(x => x.ShopProduct.Name)
                        .Skip(skip)
                        .Take(pageSize)
                        .ToList());
      }

      /// <summary>
      /// Minimal Meeting Profile - Meetings View - Linq Calls - Paginated For Client - Async Method
      /// </summary>
      /// <param name="page"></param>
      /// <param name="pageSize"></param>
      /// <param name="orderBy"></param>
      /// <param name="ascending"></param>
      /// <param name="isCurrent"></param>
      /// <param name="administrationId"></param>
      /// <returns></returns>
      public async Task<PagedResults<MeetingPagedDTO>> GetAllPagedWithProfile(int page = 1, int pageSize = 10,
                                         string orderBy = "Id", bool ascending = true, bool isCurrent = false, Guid? administrationId = null)
      {
         PagedResults<MeetingPagedDTO> pagedMappedResults;
         if (administrationId != null && administrationId != Guid.Empty)
         {
            using (var context = new TalvoLixEntities())
               pagedMappedResults = await HelperMethods
                          .CreateMappedPagedResults<Meeting, MeetingPagedDTO>(context.Meetings.Where(m => m.AdministrationId == administrationId), page, pageSize, orderBy, ascending, isCurrent);
         }
         else
         {
            using (var context = new TalvoLixEntities())
               pagedMappedResults = await HelperMethods
                         .CreateMappedPagedResults<Meeting, MeetingPagedDTO>(context.Meetings, page, pageSize, orderBy, ascending, isCurrent);
         }
         // Loop Collection - Add DYNAMIC Fields
         foreach (var x in pagedMappedResults.Results)
         {
            SQLFunctionHelper helper = new SQLFunctionHelper();
            x.Profile = helper.GetViewByFunction("meeting", "", x.Id);
         }

         return pagedMappedResults;
      }

      /// <summary>
      /// Return Product Collection From Data Selection Predicate - Async Method
      /// The predicate uses either a SQL Expression or LINQ 
      /// </summary>
      /// <param name="selectionCode"></param>
      /// <returns></returns>
      public override async Task<List<TProductDTO>> GetAllBySelectionPredicate(string selectionCode, string orderBy, int page, int pageSize = 10, Expression<Func<TProductEntity, bool>> predicate = null)
      {
         // get predicate by selection code
         var predicateEntity = await predicateRepository.FirstOrDefault(x => x.Code == selectionCode);

         if (predicateEntity != null)
         {
            // Linq Query Builder Route
            if (predicateEntity.Type == "Linq")
            {
               var linqPredicate = Dynamics.GetPredicate<TProductEntity>(predicateEntity.Expression);

               // base call to paged predicate query
               var productDTOs = GetAllByPredicatePaged(orderBy, pageSize, page, null, linqPredicate);
               if (productDTOs != null)
               {
                  return productDTOs;
               }
            }
            // Run a SQL Query for ID,  - Running a dynamically returned scalar value from SQL Server
            else if (predicateEntity.Type == "SQL")
            {
               bool scalarFunction = true;

               // Execute a Scalar SQL query and return a list of ids
               var results = new SQLFunctionHelper().ExecuteSQLQuery(predicateEntity.Expression, null, scalarFunction) as List<Guid>;

               if (results == null)
                  return null;

               // Add results of SQL query - run as linq
               var productDTOs = GetAllByPredicatePaged(orderBy, pageSize, page, results, null);

               // Add All Profiles DYNAMICALLY 
               foreach (var product in productDTOs)
               {
                  var helper = new SQLFunctionHelper();
                  product.Profile = helper.GetViewByFunction("meeting", "", product.Id);
               }

               return productDTOs;
            }

            return null;
         }
         else
            // predicate not found error - define a code that maps to SQL or Linq Predicate
            return null;
      }

      
      /// <summary>
      /// Add a New Product Document - Async Method
      /// </summary>
      /// <param name="dto"></param>
      /// <returns></returns>
      public async Task<DocumentDTO> AddDocument(DocumentDTO dto)
      {
         Extensions.GenericHelpers.InitializeScalarProperties(dto);

         var document = Mapper.Map<Document>(dto);
         await documentRepository.Add(document);

         return dto;
      }

      public async Task DeleteDocument(Guid documentId)
      {
         await documentRepository.DeleteById(documentId);
      }
   }

}
