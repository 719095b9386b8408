/*
 * Stores which profile is currently active, as a LiteDB ObjectId.
 */
namespace Galbetor.Module.KG839US
{
    public class Configuration : Database.BaseModel
    {
        public Configuration()
        {

        }

        public LiteDB.ObjectId ActivedProfile { get; set; }
    }
}
