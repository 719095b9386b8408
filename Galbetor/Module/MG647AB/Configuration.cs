/*
 * Stored settings record, extending BaseModel, that holds the active profile's LiteDB ObjectId and
 * a counter starting at zero.
 */
using LiteDB;
using Galbetor.Database;

namespace Galbetor.Module.MG647AB {
    public class Configuration : BaseModel {

        public Configuration():base() {
            ActiveFlashCount = 0;
        }

        public ObjectId ActivedProfile { get; set; }

        public int ActiveFlashCount { get; set; }

    }
}
