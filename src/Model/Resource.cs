/*
 * Loads text resources embedded in the assembly into item lists, then derives item categories,
 * artifact sets and grouped sub-attributes from them. LoadData reads every file with ReadText on a
 * background task and then runs the Handle methods, which depend on those lists already being
 * filled. It invokes the callback last, on that same task. The public lists are filled in place,
 * so they are complete only once the callback runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GM.Utils;

namespace GM.Model;

public class Resource
{
    public readonly List<Item> AvatarList = new();
    public readonly List<Item> ItemList = new();
    public readonly List<ItemCategory> ItemCategoryList = new();
    public readonly List<Item> WeaponList = new();
    public readonly List<Item> MonsterList = new();
    public readonly List<ItemCategory> MonsterCategoryList = new();
    public readonly List<Item> QuestList = new();
    public readonly List<ArtifactItem> ArtifactList = new();
    public readonly List<ArtifactCat> ArtifactCatList = new();
    public readonly List<ArtifactMainAttr> ArtifactMainAttrList = new();
    public readonly List<ArtifactSubAttr> ArtifactSubAttrList = new();
    /// <summary>
    /// Holds one entry per raw sub-attribute line. HandleArtifactAttr groups these by name into
    /// ArtifactSubAttrList.
    /// </summary>
    private readonly List<ArtifactSubAttr> ArtifactSubAttrRawList = new();

    public readonly List<Item> GadgetList = new();
    public readonly List<ItemCategory> GadgetCategoryList = new();
    public readonly List<Item> DungeonList = new();

    public static readonly ConfigInfo Config = new();

    #region 加载资源文件

    public void LoadConfig(Action callback)
    {
        ConfigUtils.LoadConfig(callback);
    }

    public void LoadData(Action callback)
    {
        // The work runs on a thread pool thread, callback included, so the callback does not run
        // on the caller's thread.
        Task.Run(() =>
        {
            ReadText("Avatar.txt", AvatarList);
            // Only these three files keep // lines as Id -1 headers, and they are the ones grouped
            // into categories below.
            ReadText("Item.txt", ItemList, true);
            ReadText("Weapon.txt", WeaponList);
            ReadText("Monster.txt", MonsterList, true);
            ReadText("Quest.txt", QuestList);
            ReadText("Artifact.txt", ArtifactList);
            ReadText("ArtifactCat.txt", ArtifactCatList);
            ReadText("ArtifactMainAttribution.txt", ArtifactMainAttrList);
            ReadText("ArtifactSubAttribution.txt", ArtifactSubAttrRawList);
            ReadText("Gadget.txt", GadgetList, true);
            ReadText("Dungeon.txt", DungeonList);

            HandleItemCategory(ItemList, ItemCategoryList);
            HandleItemCategory(MonsterList, MonsterCategoryList);
            HandleItemCategory(GadgetList, GadgetCategoryList);

            HandleArtifactCat();
            HandleArtifactAttr();
            
            callback();
        });
    }

    /// <summary>
    /// Example: lines A(header), 1, 2, B(header), 3 give the categories 全部 {1,2,3}, A {1,2} and B
    /// {3}. Items before the first header go only into 全部, and a header with no items still yields
    /// an empty category.
    /// </summary>
    public static void HandleItemCategory(List<Item> itemList, List<ItemCategory> categoryList)
    {
        // 循环添加输出全部类方便查看
        var allCategory = new ItemCategory("全部", new List<Item>());
        categoryList.Add(allCategory);
        ItemCategory? subCategory = null;
        foreach (var item in itemList)
        {
            if (item.Id == -1)
            {
                if (subCategory != null)
                    categoryList.Add(subCategory);

                subCategory = new ItemCategory
                {
                    Name = item.Name,
                    Merge = item.Name,
                    ItemList = new List<Item>()
                };
            }
            else
            {
                allCategory.ItemList.Add(item);
                subCategory?.ItemList.Add(item);
            }
        }

        // The last group has no following header to close it, so it is added here.
        if (subCategory != null)
            categoryList.Add(subCategory);
    }

    #endregion

    #region 圣遗物

    public void HandleArtifactCat()
    {
        foreach (var artifact in ArtifactList)
        {
            var artifactId = artifact.Id;
            // The tens digit picks the slot: Id 15341 gives 15341 / 10 = 1534, and 1534 % 10 = 4.
            artifact.Part = (artifactId / 10 % 10) switch
            {
                1 => "空之杯",
                2 => "死之羽",
                3 => "理之冠",
                4 => "生之花",
                5 => "时之沙",
                _ => "未知"
            };

            // The set Id is the Id without its last three digits, so 15341 belongs to set 15. An
            // artifact whose set is not loaded is left unattached.
            var artifactCatId = artifactId / 1000;
            var artifactCat = ArtifactCatList.Find(artCat => artCat.Id == artifactCatId);

            artifactCat?.Artifacts.Add(artifact);
        }
    }

    public void HandleArtifactAttr()
    {
        ArtifactMainAttrList.ForEach(mainAttr => mainAttr.Merge = mainAttr.Name);
        foreach (var subAttr in ArtifactSubAttrRawList)
        {
            // Each raw name holds the attribute name and its value around '+'. Lines with the same
            // name share one entry whose Attrs collect each value with its raw Id.
            var nameSplit = subAttr.Name.Split('+');
            var name = nameSplit[0];
            var val = "+" + nameSplit[1];

            var attr = new Attr(subAttr.Id, val);

            var aSubAttr = ArtifactSubAttrList.FirstOrDefault(sa => sa.Name == name);
            if (aSubAttr == null)
            {
                aSubAttr = new ArtifactSubAttr(name, new List<Attr>
                {
                    attr
                });
                ArtifactSubAttrList.Add(aSubAttr);
            }
            else
            {
                aSubAttr.Attrs.Add(attr);
            }
        }
    }

    #endregion

    private static void ReadText<T>(string textName, List<T> list, bool withComment = false) where T : Item, new()
    {
        var resName = "Resources." + textName;
        var assembly = Assembly.GetExecutingAssembly();
        // The manifest name is the assembly short name (the part of FullName before the first
        // comma), then "Resources.", then the file name. A missing resource leaves the list
        // unchanged.
        var fullRes = $"{assembly.FullName.Split(',')[0]}.{resName}";
        if (assembly.GetManifestResourceStream(fullRes) is not { } stream)
        {
            return;
        }

        using var sr = new StreamReader(stream);
        string line;
        while ((line = sr.ReadLine()) != null)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            var item = new T();
            // Comment lines become Id -1 headers only when withComment is set; otherwise they are
            // skipped.
            if (line.Trim().StartsWith("//") && withComment)
            {
                var txt = line.Trim()[2..].Trim();
                item.Id = -1;
                item.Name = txt;
                item.Merge = txt;
            }
            else if (!line.Trim().StartsWith("//"))
            {
                // Entries have the form id:name. The name is the text between the first and second
                // colon, and Merge keeps the whole line.
                item.Id = Convert.ToInt32(line.Split(':')[0]);
                item.Name = line.Split(':')[1];
                item.Merge = line;
            }
            else
            {
                continue;
            }

            list.Add(item);
        }
    }
}
