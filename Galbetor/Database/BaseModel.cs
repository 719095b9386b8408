/*
 * Gives LiteDB entities an ObjectId key and three delegates that upsert, update or delete the
 * entity in its collection. The delegates stay null until EnableOpeartion binds them, directly or
 * through the collection extension.
 */
using System;
using LiteDB;

namespace Galbetor.Database
{
    /// <summary>
    /// An entity stored in LiteDB. EnableOpeartion binds Upsert, Updata and Delete to the
    /// collection that holds it.
    /// </summary>
    public class BaseModel
    {
        [BsonId]
        public ObjectId Id { get; set; }

        /// <summary>
        /// BsonIgnore keeps the delegates out of the stored document.
        /// </summary>
        [BsonIgnore]
        public Action Upsert { get; set; }

        [BsonIgnore]
        public Action Updata { get; set; }

        [BsonIgnore]
        public Action Delete { get; set; }

        public static void EnableOpeartion<T>(ILiteCollection<T> collection, T model) where T : BaseModel
        {
            model.Upsert = () => collection.Upsert(model);
            model.Updata = () => collection.Update(model);
            // Id is read when Delete runs, not when it is bound.
            model.Delete = () => collection.Delete(model.Id);
        }
    }

    public static class BaseModelExtension
    {
        public static void EnableOpeartion<T>(this ILiteCollection<T> collection, T model) where T : BaseModel
        {
            BaseModel.EnableOpeartion(collection, model);
        }
    }
}
