namespace RalriVan.Shared.Security;

/// <summary>Marca uma prop string como sensível.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SecretAttribute : Attribute;
