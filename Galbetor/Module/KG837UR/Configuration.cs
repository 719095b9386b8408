/*
 * Stores which profile is active as a LiteDB ObjectId on a BaseModel record.
 */
using LiteDB;
using Galbetor.Database;

namespace Galbetor.Module.KG837UR
{
    public class Configuration : BaseModel
    {
        public Configuration() { }

        public ObjectId ActivedProfile { get; set; }
    }
}
