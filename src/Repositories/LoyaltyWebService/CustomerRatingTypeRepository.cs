/*
 * Exposes the customer rating types held in the loyalty base data as an in-memory queryable. Each
 * call to GetAll calls the base data repository's Get again.
 */
using System.Linq;
using Calrevel.Connect.Loyalty;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class CustomerRatingTypeRepository : IGetAllRepository<CustomerRatingType>
    {
        private readonly IGetSingleRepository<BaseData> _baseDataRepository;

        public CustomerRatingTypeRepository(
            IGetSingleRepository<BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<CustomerRatingType> GetAll()
        {
            return _baseDataRepository.Get().GetCustomerRatingTypes().AsQueryable();
        }

    }
}
