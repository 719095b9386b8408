/*
 * Holds the MG646AB module's stored settings: the active profile's ObjectId and a flash count that
 * starts at zero.
 */
using Galbetor.Database;
using LiteDB;

namespace Galbetor.Module.MG646AB
{
    public class Configuration : BaseModel
    {
        public Configuration()
        {
            ActiveFlashCount = 0;
        }

        public ObjectId ActivedProfile { get; set; }
        public int ActiveFlashCount { get; set; }
    }
}
