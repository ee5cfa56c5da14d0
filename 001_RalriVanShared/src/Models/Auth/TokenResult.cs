namespace RalriVan.Shared.Models.Auth;

// Response para helper de login JWT

public record TokenResult(string Token, string RefreshToken, string UserName, string Name, List<string> Roles);
