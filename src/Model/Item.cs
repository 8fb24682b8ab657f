/*
 * Base record shared by the model types, holding an Id, a display Name and a Merge string; the
 * parameterless constructor leaves Id at 0 and both strings empty, and ItemCategory groups a list
 * of items.
 */
using System.Collections.Generic;

namespace GM.Model;

/**
 * 道具对象
 */
public class Item
{
	public int Id { get; set; }
	public string Name { get; set; }
	public string Merge { get; set; }

	public Item()
	{
		Name = string.Empty;
		Merge = string.Empty;
	}

	public Item(int id, string name, string merge)
	{
		Id = id;
		Name = name;
		Merge = merge;
	}
}

/**
 * 道具分类对象
 */
public class ItemCategory : Item
{
	public List<Item> ItemList;

	public ItemCategory()
	{
		ItemList = new List<Item>();
	}

	public ItemCategory(string name, List<Item> itemList)
	{
		Name = name;
		Merge = name;
		ItemList = itemList;
	}
}
