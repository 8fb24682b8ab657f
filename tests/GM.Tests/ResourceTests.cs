/*
 * Checks how Resource builds its lists. HandleItemCategory splits a flat item list at header
 * entries whose Id is -1. LoadData fills every list from the data files and then runs a callback.
 * HandleArtifactCat takes each artifact's part and set from digits of its id.
 */
using GM.Model;
using Xunit;

namespace GM.Tests;

public class ResourceTests
{
    [Fact]
    public void HandleItemCategory_GroupsItemsUnderTheirHeaders()
    {
        // Entries with Id -1 are headers that start a new category. Item 1 comes before any
        // header, so it belongs only to the all-items category.
        var items = new List<Item>
        {
            new(1, "a", "1:a"),
            new(-1, "武器", "武器"),
            new(2, "b", "2:b"),
            new(3, "c", "3:c"),
            new(-1, "空", "空"),
            new(-1, "材料", "材料"),
            new(4, "d", "4:d"),
        };
        var categories = new List<ItemCategory>();

        Resource.HandleItemCategory(items, categories);

        // The "全部" category is put ahead of the categories named by the headers, in header order.
        Assert.Equal(new[] { "全部", "武器", "空", "材料" }, categories.Select(c => c.Name));
        Assert.Equal(new[] { 1, 2, 3, 4 }, categories[0].ItemList.Select(i => i.Id));
        Assert.Equal(new[] { 2, 3 }, categories[1].ItemList.Select(i => i.Id));
        // "空" is still created but stays empty, because the "材料" header follows it directly.
        Assert.Empty(categories[2].ItemList);
        Assert.Equal(new[] { 4 }, categories[3].ItemList.Select(i => i.Id));
    }
}

public class DataLoadingTests
{
    [Fact]
    public async Task LoadData_FillsTheListsFromTheShippedFiles()
    {
        var resource = new Resource();
        var loaded = new TaskCompletionSource();
        // LoadData reports completion only through the callback. The test waits up to ten seconds
        // on a TaskCompletionSource that the callback completes.
        resource.LoadData(() => loaded.SetResult());
        await loaded.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.NotEmpty(resource.AvatarList);
        Assert.NotEmpty(resource.WeaponList);
        Assert.NotEmpty(resource.QuestList);
        Assert.NotEmpty(resource.DungeonList);
        Assert.NotEmpty(resource.ArtifactMainAttrList);
        foreach (var (items, categories) in new[]
                 {
                     (resource.ItemList, resource.ItemCategoryList),
                     (resource.MonsterList, resource.MonsterCategoryList),
                     (resource.GadgetList, resource.GadgetCategoryList),
                 })
        {
            Assert.True(categories.Count > 2);
            Assert.Equal("全部", categories[0].Name);
            // The first category must hold the whole list minus its headers, in the same order.
            Assert.Equal(items.Where(i => i.Id != -1), categories[0].ItemList);
            // Unlike the "空" case above, every header in the loaded data must have at least one
            // item under it.
            Assert.All(categories.Skip(1), c => Assert.NotEmpty(c.ItemList));
        }

        Assert.NotEmpty(resource.ArtifactCatList);
        // The sets together must hold as many pieces as ArtifactList.
        Assert.Equal(resource.ArtifactList.Count, resource.ArtifactCatList.Sum(c => c.Artifacts.Count));
        Assert.All(resource.ArtifactCatList, set => Assert.All(set.Artifacts, piece =>
        {
            // The set id is the artifact id divided by 1000, so 71544 / 1000 = 71.
            Assert.Equal(set.Id, piece.Id / 1000);
            Assert.NotEqual("未知", piece.Part);
        }));
        // Id / 10 % 10 is the tens digit: 71544 gives 7154, and 7154 % 10 gives 4, which must be
        // the flower.
        var flower = resource.ArtifactList.First(a => a.Id / 10 % 10 == 4);
        Assert.Equal("生之花", flower.Part);

        var hp = Assert.Single(resource.ArtifactSubAttrList, s => s.Name == "生命值");
        // The values carry a leading "+", while the names must not.
        Assert.Equal(new[] { "+209", "+240", "+270" }, hp.Attrs.Select(a => a.Value));
        Assert.All(resource.ArtifactSubAttrList, s =>
        {
            Assert.DoesNotContain("+", s.Name);
            Assert.True(s.Attrs.Count > 1);
        });
    }

    [Fact]
    public void HandleArtifactCat_TakesThePartFromTheTensDigitAndTheSetFromTheThousands()
    {
        var resource = new Resource();
        resource.ArtifactCatList.Add(new ArtifactCat(71, "晨光之誓"));
        resource.ArtifactList.AddRange(new[]
        {
            new ArtifactItem { Id = 71514 }, new ArtifactItem { Id = 71524 }, new ArtifactItem { Id = 71534 },
            new ArtifactItem { Id = 71544 }, new ArtifactItem { Id = 71554 }, new ArtifactItem { Id = 71564 },
            new ArtifactItem { Id = 99514 },
        });

        resource.HandleArtifactCat();

        // Tens digits 1 to 5 map to these five parts, and 6 gives "未知". 99514 still gets a part,
        // "空之杯", even though no set 99 exists.
        Assert.Equal(new[] { "空之杯", "死之羽", "理之冠", "生之花", "时之沙", "未知", "空之杯" },
            resource.ArtifactList.Select(a => a.Part));
        // 99514 / 1000 = 99 matches no ArtifactCat, so it joins no set. Set 71 receives its six
        // pieces in list order, including 71564, whose part is "未知".
        Assert.Equal(new[] { 71514, 71524, 71534, 71544, 71554, 71564 },
            resource.ArtifactCatList[0].Artifacts.Select(a => a.Id));
    }
}
