/*
 * Works on Brazilian phone numbers reduced to digits, where a mobile number may be stored with or
 * without the extra 9 after the two-digit area code. LocalCandidates returns both forms so either
 * can be matched. IsCompleteLocal accepts only eight local digits not starting with 9, or nine
 * starting with 9.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalriVan.Shared.Rules;

/// <summary>
/// Candidate generation for a verified WhatsApp account whose stored phone is
/// one digit short after the historical `9` split.
/// </summary>
public static class WhatsAppPhones
{
    private const string BrazilCountryCode = "55";
    private const int AreaCodeLength = 2;
    private const char MobilePrefix = '9';

    public static IReadOnlyList<string> LocalCandidates(string? whatsAppId)
    {
        var digits = Digits(whatsAppId);
        // Country code 55 is stripped only from 12- or 13-digit inputs. For example, 5511987654321
        // becomes 11987654321, which yields the candidates 11987654321 and 1187654321.
        if (digits.Length is 12 or 13
            && digits.StartsWith(BrazilCountryCode, StringComparison.Ordinal))
        {
            digits = digits[BrazilCountryCode.Length..];
        }

        // Any other length, or nine local digits not starting with 9, yields an empty list.
        return digits.Length switch
        {
            AreaCodeLength + 8 => [digits, digits.Insert(AreaCodeLength, MobilePrefix.ToString())],
            AreaCodeLength + 9 when digits[AreaCodeLength] == MobilePrefix => [digits, digits.Remove(AreaCodeLength, 1)],
            _ => []
        };
    }

    public static bool IsCompleteLocal(string? phone)
    {
        var digits = Digits(phone);
        return digits.Length switch
        {
            AreaCodeLength + 8 => digits[AreaCodeLength] != MobilePrefix,
            AreaCodeLength + 9 => digits[AreaCodeLength] == MobilePrefix,
            _ => false
        };
    }

    private static string Digits(string? value) =>
        new((value ?? string.Empty).Where(char.IsDigit).ToArray());
}
