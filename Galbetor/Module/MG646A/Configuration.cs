/*
 * Holds a settings record: a LiteDB ObjectId for ActivedProfile and an ActiveFlashCount that
 * starts at zero.
 */
using Galbetor.Database;
using LiteDB;

namespace Galbetor.Module.MG646A {
    public class Configuration : BaseModel {
        public Configuration() {
            ActiveFlashCount = 0;
        }

        public ObjectId ActivedProfile { get; set; }
        public int ActiveFlashCount { get; set; }
    }
}
