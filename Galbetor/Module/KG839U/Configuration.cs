using LiteDB;

namespace Galbetor.Module.KG839U
{
    public class Configuration : Database.BaseModel
    {
        /// <summary>
        /// Parameterless constructor lets LiteDB's mapper create instances from stored documents.
        /// </summary>
        public Configuration() { }

        /// <summary>
        /// Gets/Sets the actived profile.
        /// </summary>
        public ObjectId ActivedProfile
        {
            get;set;
        }
    }
}
