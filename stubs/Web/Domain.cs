// Replacement for the maker's web framework (Calrevel.Web.Domain): identifiable entities and the
// domain service base over a read-only repository.
using System.Linq;
using Calrevel.Web.Repository;

namespace Calrevel.Web.Domain
{
    public interface IIdentifiable
    {
        string ID { get; }
    }

    public interface IDomainService<T>
    {
        IQueryable<T> GetAll();
        T GetById(string id);
    }

    public abstract class DomainService<T> : IDomainService<T>
    {
        private readonly IReadOnlyRepository<T> _repository;

        protected DomainService(IReadOnlyRepository<T> repository)
        {
            _repository = repository;
        }

        public virtual IQueryable<T> GetAll()
        {
            return _repository.GetAll();
        }

        public virtual T GetById(string id)
        {
            return _repository.GetById(id);
        }
    }
}
