/*
 * Tests the data-object layer against an in-memory Store: saving linked objects and reading them
 * back by key, filling child collections from the owner's key, narrowing a collection through its
 * dynamic SQL filter tree, and failing on a missing key. Each test builds its own Store, and every
 * object is created on s.Core, so no rows are shared between tests.
 */
using System.Linq;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.Misc.Exceptions;
using Xunit;

namespace Quaretix.InShop.LayoutModule.Tests
{
    public class ObjectStoreTests
    {
        [Fact]
        public void SkinSavedWithTemplateSetAndSchemaLoadsBackByKey()
        {
            // The Store starts empty, so the template set and schema are saved before the skin
            // that points to them.
            Store s = new Store();
            TemplateSet set = new TemplateSet(s.Core) { Name = "basic", Directory = "basic" };
            set.Save();
            Schema schema = new Schema(s.Core) { Name = "blue", Directory = "blue" };
            schema.Save();
            Skin skin = new Skin(s.Core) { Name = "main", TemplateSet = set, Schema = schema };
            skin.Save();

            // A new Skin is read by its generated key instead of reusing the saved instance, so
            // the assertions check that the links to the template set and schema came back from
            // the store.
            Skin loaded = new Skin(s.Core, skin.IDSkin);
            Assert.Equal("main", loaded.Name);
            Assert.Equal("basic", loaded.TemplateSet.Directory);
            Assert.Equal(schema.IDSchema, loaded.Schema.IDSchema);
        }

        [Fact]
        public void ProfileCollectionsAreFilledFromTheirOwner()
        {
            // Profile 1 owns ProfileLanguage rows 1 and 2, and profile 2 owns row 3. The only
            // SkinUsageCondition belongs to profile 2, so the expected counts are 2 and 1, then 0
            // and 1.
            Store s = new Store()
                .Row("Profile", "IDProfile", 1, "TextID", "cz").Row("Profile", "IDProfile", 2, "TextID", "en")
                .Row("Language", "IDLanguage", 1, "Code", "cs").Row("Language", "IDLanguage", 2, "Code", "en")
                .Row("ProfileLanguage", "IDProfileLanguage", 1, "IDProfile", 1, "IDLanguage", 1)
                .Row("ProfileLanguage", "IDProfileLanguage", 2, "IDProfile", 1, "IDLanguage", 2)
                .Row("ProfileLanguage", "IDProfileLanguage", 3, "IDProfile", 2, "IDLanguage", 2)
                .Row("SkinUsageCondition", "IDSkinUsageCondition", 1, "IDProfile", 2, "IDSkin", 7);

            Profile first = new Profile(s.Core, 1), second = new Profile(s.Core, 2);
            Assert.Equal(new[] { "cs", "en" }, Enumerable.Range(0, first.ProfileLanguages.Count).Select(i => first.ProfileLanguages[i].Language.Code));
            Assert.Equal(1, second.ProfileLanguages.Count);
            Assert.Equal(0, first.AllSkinUsageConditions.Count);
            Assert.Equal(1, second.AllSkinUsageConditions.Count);
        }

        [Fact]
        public void CollectionIsNarrowedByDynamicSqlFilterValue()
        {
            Store s = new Store()
                .Row("TagGroups", "IDTagGroups", 1, "TextID", "Basic")
                .Row("Tag", "IDTag", 1, "Name", "Mail", "IDTagGroups", 1, "Hidden", false)
                .Row("Tag", "IDTag", 2, "Name", "Secret", "IDTagGroups", 1, "Hidden", true);
            TagCollection tags = new TagCollection(s.Core, "TagCollection");
            // The filter is added after the collection is constructed but before Count is read,
            // and the test relies on that. With Hidden equal to false, only tag 1 (Mail) is left.
            WhereFilterValue v = tags.DynamicSql.FilterRoot.AddFilterValue(s.Core.Config.GetConstraint("Hidden"));
            v.Value = false;
            v.CompareOperator = EnumCompareOperator.Equal;

            Assert.Equal(1, tags.Count);
            Assert.Equal("Mail", tags[0].Name);
        }

        [Fact]
        public void MissingKeyRaisesEdbItmNotExists()
        {
            Store s = new Store().Row("Skin", "IDSkin", 1);
            // Only key 1 exists, so the constructor itself must throw for key 2.
            Assert.Throws<EdbItmNotExists>(() => new Skin(s.Core, 2));
        }
    }
}
