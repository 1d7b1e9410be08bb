using System;

namespace Plugin.Sdk.Attributes;

/// <summary>Воркер, которого плагин создает сразу при запуске.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class PrecreationAttribute : Attribute
{
}
