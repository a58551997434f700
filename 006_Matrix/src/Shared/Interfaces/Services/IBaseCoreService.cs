namespace Matrix.Shared.Interfaces.Services
{
    /// <summary>
    /// Marks the services over the database entities.
    /// </summary>
    public interface IBaseCoreService
    {
    }
}
