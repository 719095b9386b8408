/*
 * Stores which profile is active, as a LiteDB ObjectId on a BaseModel.
 */
using Galbetor.Database;

namespace Galbetor.Module.KG829U
{
    public class Configuration : BaseModel
    {
        public Configuration()
        {
        }

        public LiteDB.ObjectId ActivedProfile { get; set; }
    }
}
