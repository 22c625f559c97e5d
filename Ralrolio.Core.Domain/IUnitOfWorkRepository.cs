namespace Ralrolio.Core.Domain
{
    /// <summary>
    /// Marks a repository that works through a unit of work.
    /// </summary>
    public interface IUnitOfWorkRepository
    {
    }
}
