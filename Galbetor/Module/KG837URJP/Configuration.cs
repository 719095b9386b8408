/*
 * Stores the active profile's LiteDB ObjectId as persisted configuration.
 */
using Galbetor.Database;

namespace Galbetor.Module.KG837URJP
{
    public class Configuration : BaseModel
    {
        public LiteDB.ObjectId ActivedProfile { get; set; }
    }
}
