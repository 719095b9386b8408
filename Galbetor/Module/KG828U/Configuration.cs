/*
 * Database model whose only field, ActivedProfile, holds a LiteDB ObjectId.
 */
using Galbetor.Database;
using LiteDB;

namespace Galbetor.Module.KG828U
{
  public class Configuration : BaseModel
  {
    public ObjectId ActivedProfile { get; set; }
  }
}
