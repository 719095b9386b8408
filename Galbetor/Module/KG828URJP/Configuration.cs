using Galbetor.Database;
using LiteDB;

namespace Galbetor.Module.KG828URJP
{
    public class Configuration : BaseModel
    {
        /// <summary>
        /// LiteDB ObjectId of the active profile.
        /// </summary>
        public ObjectId ActivedProfile { get; set; }
    }
}
