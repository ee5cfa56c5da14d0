namespace RalriVan.Shared.Models.Auth;

// Request para helper de login JWT

public record RefreshTokenRequest(string RefreshToken);
