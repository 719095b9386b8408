/*
 * Stores the LiteDB ObjectId of the active profile on a BaseModel-derived object.
 */
namespace Galbetor.Module.KG828UR
{
    using LiteDB;

    using Galbetor.Database;

    public class Configuration : BaseModel
    {
        public Configuration()
        { }

        public ObjectId ActivedProfile { get; set; }
    }
}
