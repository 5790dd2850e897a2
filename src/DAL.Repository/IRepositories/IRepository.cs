/*
 * Empty marker interface; IRepositoryLibrary.Get accepts only types derived from it.
 */
namespace Obravel.UserRetention.DAL.Repository.IRepositories
{
    public interface IRepository
    {
    }
}
