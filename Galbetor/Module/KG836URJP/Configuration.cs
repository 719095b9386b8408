/*
 * Holds one LiteDB ObjectId property, ActivedProfile, on a BaseModel subclass.
 */
using Galbetor.Database;
using LiteDB;

namespace Galbetor.Module.KG836URJP
{
    public class Configuration : BaseModel
    {
        public ObjectId ActivedProfile { get; set; }
    }
}
