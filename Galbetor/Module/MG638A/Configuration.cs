/*
 * Persisted settings record holding the active profile's LiteDB ObjectId and a flash count that
 * starts at zero.
 */
using Newtonsoft.Json;
using Galbetor.Database;
using LiteDB;
using Galbetor.UI.KeyLayout;
using Galbetor.Module.MG638.Protocol.Layout.Mutation;

namespace Galbetor.Module.MG638A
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
