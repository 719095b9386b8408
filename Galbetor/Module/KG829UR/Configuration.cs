/*
 * Holds one LiteDB ObjectId, ActivedProfile, on a record derived from BaseModel.
 */
using LiteDB;
using Galbetor.Database;


namespace Galbetor.Module.KG829UR
{
    public class Configuration : BaseModel
    {
        /// <summary>
        /// Stays null until assigned, since LiteDB's ObjectId is a class.
        /// </summary>
        public ObjectId ActivedProfile
        {
            get; set;
        }
    }
}
