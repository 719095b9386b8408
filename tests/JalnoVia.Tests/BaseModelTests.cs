using System.IO;
using System.Linq;
using Galbetor.Database;
using LiteDB;
using Xunit;

namespace JalnoVia.Tests
{
    public class BaseModelTests
    {
        private class Profile : BaseModel
        {
            public string Name { get; set; }
        }

        [Fact]
        public void TheBoundOperationsPersistTheModel()
        {
            using (var database = new LiteDatabase(new MemoryStream()))
            {
                var profiles = database.GetCollection<Profile>();
                var profile = new Profile { Name = "one" };
                BaseModel.EnableOpeartion(profiles, profile);
                profile.Upsert();
                profile.Name = "two";
                profile.Updata?.Invoke();
                Assert.Equal("two", profiles.FindById(profile.Id).Name);

                var other = new Profile { Name = "three" };
                profiles.EnableOpeartion(other);
                other.Upsert();
                profile.Delete();
                Assert.Equal(new[] { "three" }, profiles.FindAll().Select(p => p.Name));
            }
        }
    }
}
