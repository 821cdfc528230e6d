using System;

/// <summary>
/// Marks a property as an input port of a story node for the story graph editor: the port's name,
/// its description, and whether a link to it is required. Nothing reads it at runtime.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class InputPortAttribute : Attribute
{
	public string Name { get; private set; }
	public string Description { get; private set; }
	public bool Required { get; private set; }

	public InputPortAttribute(string name, string description, bool required)
	{
		Name = name;
		Description = description;
		Required = required;
	}
}
