using System;

/// <summary>
/// Marks a component that belongs to the game client only (the server's copy of a prefab has no
/// use for it).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class ClientScriptAttribute : Attribute
{
}
