using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Framework.Dependencies;
using Framework.Web.Types;
using Hmi.Web.Configuration.Interfaces;
using Newtonsoft.Json;
using JsonSerializer = Framework.Web.Types.JsonSerializer;

namespace Hmi.Web.Configuration
{
    /// <summary>
    /// Stores each entity as an indented JSON file named "&lt;TypeName&gt;.&lt;id&gt;.json" in the
    /// Entities data folder.
    /// </summary>
    [FactoryProductionTarget(typeof(IEntityAccessor))]
    public class EntityAccessor : IEntityAccessor
    {
        private const string EntityFolderName = "Entities";
        private readonly IFileAccessor _fileAccessor;
        /// <summary>
        /// One lock object per entity type name, shared by all instances because the field is
        /// static. Different types do not block each other, but every id of the same type shares
        /// one lock.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> _lock = new ConcurrentDictionary<string, object>();

        public EntityAccessor()
        {
            this._fileAccessor = ObjectFactory.Resolve<IFileAccessor>();
        }

        /// <summary>
        /// Gets a specified entity and returns it in null if doesnt exist
        /// </summary>
        public T GetEntity<T>(Guid id) where T : class
        {
            // The "D" format gives hyphenated lowercase text, for example
            // 00000000-0000-0000-0000-000000000000, so Guid and string callers reach the same
            // file.
            return GetEntity<T>(id.ToString("D"));
        }

        /// <summary>
        /// Gets a specified entity and returns it in null if doesnt exist
        /// </summary>
        public T GetEntity<T>(string id) where T : class
        {
            // Only the short type name is used, so two types with the same name in different
            // namespaces share one file set.
            var entityType = typeof(T).Name;

            var fileName = GetFileName(entityType, id);

            string fileContents;

            // The existence check and the read run under the same lock, so a concurrent delete of
            // this type cannot fall between them.
            lock (_lock.GetOrAdd(entityType, o => new object()))
            {
                if (!this._fileAccessor.FileExists(EntityFolderName, fileName))
                {
                    return null;
                }

                fileContents = this._fileAccessor.ReadAllText(EntityFolderName, fileName);
            }

            // Deserialising happens outside the lock, so slow parsing does not block other readers
            // or writers of this type.
            return JsonSerializer.Deserialize<T>(fileContents);
        }

        /// <summary>
        /// Saves entity to disk
        /// </summary>
        public void SaveEntity(Guid id, object entity)
        {
            SaveEntity(id.ToString("D"), entity);
        }

        /// <summary>
        /// Saves entity to disk
        /// </summary>
        public void SaveEntity(string id, object entity)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // The runtime type of the entity names the file, so a derived instance is saved under
            // the derived name. GetEntity<Base> will not find it.
            var entityType = entity.GetType().Name;

            var fileName = GetFileName(entityType, id);
            // Serialising happens before the lock is taken, keeping the critical section down to
            // the file write.
            var serializeSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
            var fileContents = JsonSerializer.Serialize(entity, serializeSettings);

            lock (_lock.GetOrAdd(entityType, o => new object()))
            {
                this._fileAccessor.WriteAllText(EntityFolderName, fileName, fileContents);
            }
        }

        /// <summary>
        /// Deletes specified id
        /// </summary>
        public void DeleteEntity(Guid id, Type type)
        {
            DeleteEntity(id.ToString("D"), type);
        }

        /// <summary>
        /// Deletes specified id
        /// </summary>
        public void DeleteEntity(string id, Type type)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var entityType = type.Name;

            var fileName = GetFileName(entityType, id);

            lock (_lock.GetOrAdd(entityType, o => new object()))
            {
                this._fileAccessor.DeleteFile(EntityFolderName, fileName);
            }
        }

        /// <summary>
        /// Replaces every character invalid in a file name, the directory separators among them,
        /// with '_'. For example, an id "a/b" becomes "a_b", so the file stays in the Entities
        /// folder, and ids that differ only in such characters map to the same file.
        /// </summary>
        private static string ReplaceInvalidPathNameCharacters(string name)
        {
            // The backslash is a separator on Windows, and under Mono with MONO_IOMAP too.
            var invalidCharacters = Path.GetInvalidFileNameChars().Concat(new[] { '\\' }).ToArray();
            // Iterates over a snapshot of the characters because name is reassigned inside
            // the loop.
            foreach (var character in name.ToArray())
            {
                if (invalidCharacters.Contains(character))
                {
                    name = name.Replace(character, '_');
                }
            }

            return name;
        }

        private static string GetFileName(string entityType, string id)
        {
            return $"{ReplaceInvalidPathNameCharacters(entityType)}.{ReplaceInvalidPathNameCharacters(id)}.json";
        }
    }
}
