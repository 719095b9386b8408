using LiteDB;
using Galbetor.Database;

namespace Galbetor.Module.KG829URJP
{
    /// <summary>
    /// Application settings record; ActivedProfile holds the LiteDB ObjectId of the startup
    /// profile.
    /// </summary>
    public class Configuration : BaseModel
    {
        public Configuration() : base() { }

        /// <summary>
        /// The ProfileId to activate on application load
        /// </summary>
        public ObjectId ActivedProfile { get; set; }

   }
}
