using System;
using Framework.Dependencies;

namespace Hmi.Web.Configuration.Interfaces
{
    /// <summary>
    /// Stores and reads objects by Guid or string id without requiring a particular base class.
    /// </summary>
    [FactoryInterface(AllowMultipleTargets = false)]
    /// <summary>
    /// Interface for a looser version of IEntityManager
    /// IEntityManager requires that an object inherit from Entity in order to be used. These methods are more flexible and
    /// can be used effectively for stringlet applications
    /// </summary>
    public interface IEntityAccessor
    {
        /// <summary>
        /// Retrieves an object stored in the Core based on the ID provided.
        /// </summary>
        /// <typeparam name="T">The type of object that is being retrieved.</typeparam>
        /// <param name="id">The database identifier of the object in question.</param>
        /// <returns>An object of type of T.</returns>
        T GetEntity<T>(Guid id) where T : class;

        /// <summary>
        /// Retrieves an object stored in the Core based on the ID provided.
        /// </summary>
        /// <typeparam name="T">The type of object that is being retrieved.</typeparam>
        /// <param name="id">The database identifier of the object in question.</param>
        /// <returns>An object of type of T.</returns>
        T GetEntity<T>(string id) where T : class;

        /// <summary>
        /// Saves the object to the database.
        /// </summary>
        /// <param name="id">The database identifier of the object in question.</param>
        /// <param name="entity">The object that needs to be persisted.</param>
        void SaveEntity(Guid id, object entity);

        /// <summary>
        /// Saves the object to the database.
        /// </summary>
        /// <param name="id">The database identifier of the object in question.</param>
        /// <param name="entity">The object that needs to be persisted.</param>
        void SaveEntity(string id, object entity);

        /// <summary>
        /// Deletes the object from the database.
        /// </summary>
        /// <param name="id">The database identifier for the object.</param>
        /// <param name="type">The type of the object should be saved under</param>
        void DeleteEntity(Guid id, Type type);

        /// <summary>
        /// Deletes the object from the database.
        /// </summary>
        /// <param name="id">The database identifier for the object.</param>
        /// <param name="type">The type of the object should be saved under</param>
        void DeleteEntity(string id, Type type);
    }
}
