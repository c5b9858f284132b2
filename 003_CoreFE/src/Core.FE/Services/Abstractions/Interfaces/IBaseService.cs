namespace Core.FE.Services.Abstractions.Interfaces
{
    /// <summary>
    /// Marks an API service built on <see cref="BaseService"/>.
    /// </summary>
    public interface IBaseService
    {
    }
}
