/*
 * Persisted settings record holding the LiteDB ObjectId of the active profile.
 */
using Galbetor.Database;
using LiteDB;

namespace Galbetor.Module.KG838
{
    public class Configuration : BaseModel
    {
        public ObjectId ActivedProfile { get; set; }
    }
}
