/*
 * Plain data classes for artifact catalogue entries, all but Attr deriving from Item so each
 * carries Id, Name and Merge. ArtifactCat groups ArtifactItem objects, ArtifactSubAttr groups Attr
 * id/value pairs, and ArtifactMainAttr adds nothing beyond Item. Every parameterised constructor
 * copies the name into Merge, while the parameterless ones rely on Item() for empty Name and Merge
 * and start their lists empty.
 */
using System.Collections.Generic;

namespace GM.Model;

/**
 * 圣遗物对象
 */
public class ArtifactItem : Item
{
	public string Part
	{
		get;
		set;
	}

	public ArtifactItem()
	{
		Part = string.Empty;
	}

	public ArtifactItem(int id, string name, string part)
	{
		Id = id;
		Name = name;
		Part = part;
		Merge = name;
	}
}

/**
 * 圣遗物分类对象
 */
public class ArtifactCat : Item
{
	public List<ArtifactItem> Artifacts
	{
		get;
		set;
	}

	public ArtifactCat()
	{
		Artifacts = new List<ArtifactItem>();
	}

	public ArtifactCat(int id, string name)
	{
		Id = id;
		Name = name;
		Merge = name;
		Artifacts = new List<ArtifactItem>();
	}
}

/**
 * 圣遗物属性对象
 */
public class Attr
{
	public int Id
	{
		get;
		set;
	}

	public string Value
	{
		get;
		set;
	}

	public Attr()
	{
		Value = string.Empty;
	}

	public Attr(int id, string value)
	{
		Id = id;
		Value = value;
	}
}

/**
 * 圣遗物主属性
 */
public class ArtifactMainAttr : Item
{
	public ArtifactMainAttr()
	{
	}

	public ArtifactMainAttr(int id, string name)
	{
		Id = id;
		Name = name;
		Merge = name;
	}
}

/**
 * 圣遗物副属性
 */
public class ArtifactSubAttr : Item
{
	public List<Attr> Attrs
	{
		get;
		set;
	}

	public ArtifactSubAttr()
	{
		Attrs = new List<Attr>();
	}

	/// <summary>
	/// Id is not set here, so it stays 0, and the given list is stored as the same reference the
	/// caller passed in.
	/// </summary>
	public ArtifactSubAttr(string name, List<Attr> attrs)
	{
		Name = name;
		Attrs = attrs;
		Merge = name;
	}
}
