/*
 * Settings model whose single property stores the LiteDB ObjectId of the active profile.
 */
using Galbetor.Database;
using LiteDB;
namespace Galbetor.Module.KG839F
{
    public class Configuration : BaseModel
    {
        public Configuration()
        {

        }
        public ObjectId ActivedProfile { get; set; }
    }
}
