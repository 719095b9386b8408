/*
 * Holds the id of the active profile and a flash counter as a BaseModel, with the counter starting
 * at zero on construction.
 */
namespace Galbetor.Module.MG647A
{
    using Galbetor.Database;

    using LiteDB;

    using Newtonsoft.Json;

    using ReactiveUI;

    using System.Reactive;

    public class Configuration : BaseModel
    {
        public Configuration()
        {
            ActiveFlashCount = 0;
        }

        public ObjectId ActivedProfile
        {
            get;
            set;
        }

        public int ActiveFlashCount
        {
            get;
            set;
        }
    }
}
