/*
 * Holds the current Company and persists it through Save.
 */
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.Repositories
{
    public interface ICompanyRepository
    {
        Company Company { get; set; }
        void Save();
    }
}
