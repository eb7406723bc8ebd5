/*
 * Classifies scanned QR text as one of several login payload kinds and extracts its value.
 * TryParse tries these forms in order: an absolute URI's query and then its fragment; the text as
 * a bare query string; a JWT whose decoded claims pass issuer, subject, expiry and address checks;
 * and finally an opaque token of plain characters. Query parsing looks up account-token keys
 * before handoff-code keys, and the first key found decides the result. All helpers are static and
 * hold no state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public struct QrLoginPayload
{
    public QrLoginPayloadType Type;
    public string Value;

    public QrLoginPayload(QrLoginPayloadType type, string value)
    {
        Type = type;
        Value = value;
    }

    /// <summary>
    /// Usable only when a type other than None was chosen and the value is non-empty.
    /// </summary>
    public bool IsValid
    {
        get { return Type != QrLoginPayloadType.None && !string.IsNullOrEmpty(Value); }
    }
}

public static class QrLoginPayloadParser
{
    private const string SkyMavisIssuer = "AxieInfinity";

    /// <summary>
    /// Keys match case-insensitively and are tried in array order, so accountTokenId wins over
    /// token when both appear.
    /// </summary>
    private static readonly string[] AccountTokenKeys = { "accountTokenId", "account_token_id", "token" };
    private static readonly string[] HandoffCodeKeys = { "handoffCode", "handoff_code" };

    /// <summary>
    /// Returns false with a None payload for null, empty, whitespace-only or over-8192-character
    /// input, or when no form matches.
    /// </summary>
    public static bool TryParse(string rawPayload, out QrLoginPayload payload)
    {
        payload = new QrLoginPayload(QrLoginPayloadType.None, null);
        if (string.IsNullOrEmpty(rawPayload))
        {
            return false;
        }

        string candidate = rawPayload.Trim();
        if (candidate.Length == 0 || candidate.Length > 8192)
        {
            return false;
        }

        // Key/value forms are tried first. Raw tokens also exclude '=', so text holding a
        // key=value pair never comes back as a raw token.
        if (TryParseUrlPayload(candidate, out payload))
        {
            return true;
        }

        if (TryParseQueryPayload(candidate, out payload))
        {
            return true;
        }

        if (LooksLikeSkyMavisAccessToken(candidate))
        {
            payload = new QrLoginPayload(QrLoginPayloadType.SkyMavisAccessToken, candidate);
            return true;
        }

        if (LooksLikeRawAccountToken(candidate))
        {
            payload = new QrLoginPayload(QrLoginPayloadType.AccountToken, candidate);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Text that is not an absolute URI falls through to the bare query check. A URI whose query
    /// holds no recognised key still gets its fragment checked.
    /// </summary>
    private static bool TryParseUrlPayload(string candidate, out QrLoginPayload payload)
    {
        payload = new QrLoginPayload(QrLoginPayloadType.None, null);
        Uri uri;
        if (!Uri.TryCreate(candidate, UriKind.Absolute, out uri))
        {
            return false;
        }

        if (TryParseQueryPayload(uri.Query, out payload))
        {
            return true;
        }

        return TryParseQueryPayload(uri.Fragment, out payload);
    }

    /// <summary>
    /// Once an account-token key is present, its value decides the result. An address value, or a
    /// JWT-shaped value that fails the access-token checks, fails the whole query without trying
    /// handoff keys. Any other value becomes a plain account token.
    /// </summary>
    private static bool TryParseQueryPayload(string query, out QrLoginPayload payload)
    {
        payload = new QrLoginPayload(QrLoginPayloadType.None, null);
        Dictionary<string, string> values = ParseQueryValues(query);
        if (values.Count == 0)
        {
            return false;
        }

        string accountToken;
        if (TryReadFirst(values, AccountTokenKeys, out accountToken))
        {
            if (IsValidRoninAddress(accountToken))
            {
                return false;
            }
            if (LooksLikeSkyMavisAccessToken(accountToken))
            {
                payload = new QrLoginPayload(QrLoginPayloadType.SkyMavisAccessToken, accountToken);
                return true;
            }
            if (LooksLikeJwt(accountToken))
            {
                return false;
            }
            payload = new QrLoginPayload(QrLoginPayloadType.AccountToken, accountToken);
            return true;
        }

        string handoffCode;
        if (TryReadFirst(values, HandoffCodeKeys, out handoffCode))
        {
            payload = new QrLoginPayload(QrLoginPayloadType.HandoffCode, handoffCode);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pairs without '=', or with an empty key or value, are skipped. The first value for a
    /// repeated key is kept regardless of case, so ?token=a&amp;TOKEN=b yields a.
    /// </summary>
    private static Dictionary<string, string> ParseQueryValues(string query)
    {
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrEmpty(query))
        {
            return values;
        }

        string raw = query.Trim();
        if (raw.StartsWith("?", StringComparison.Ordinal) || raw.StartsWith("#", StringComparison.Ordinal))
        {
            raw = raw.Substring(1);
        }
        if (raw.Length == 0 || raw.IndexOf('=') < 0)
        {
            return values;
        }

        string[] pairs = raw.Split('&');
        foreach (string pair in pairs)
        {
            if (string.IsNullOrEmpty(pair))
            {
                continue;
            }

            int separator = pair.IndexOf('=');
            if (separator <= 0)
            {
                continue;
            }

            string key = DecodeQueryValue(pair.Substring(0, separator));
            string value = DecodeQueryValue(pair.Substring(separator + 1));
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value) || values.ContainsKey(key))
            {
                continue;
            }

            values.Add(key, value);
        }

        return values;
    }

    /// <summary>
    /// Stops at the first key present; if its trimmed value is empty, it returns false without
    /// trying later keys.
    /// </summary>
    private static bool TryReadFirst(Dictionary<string, string> values, string[] keys, out string value)
    {
        for (int i = 0; i < keys.Length; i++)
        {
            if (values.TryGetValue(keys[i], out value))
            {
                value = value.Trim();
                return value.Length > 0;
            }
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Treats '+' as a space before percent-decoding, so a%2Bb gives a+b while a+b gives a b.
    /// </summary>
    private static string DecodeQueryValue(string value)
    {
        if (value == null)
        {
            return null;
        }

        return Uri.UnescapeDataString(value.Replace("+", " "));
    }

    /// <summary>
    /// Accepts 16 to 4096 characters with no whitespace or control characters. It rejects anything
    /// shaped like a URL, query, JWT or address.
    /// </summary>
    private static bool LooksLikeRawAccountToken(string candidate)
    {
        if (candidate.Length < 16 || candidate.Length > 4096 || candidate.Contains("://") || candidate.Contains("=") || LooksLikeJwt(candidate) || IsValidRoninAddress(candidate))
        {
            return false;
        }

        for (int i = 0; i < candidate.Length; i++)
        {
            char character = candidate[i];
            if (char.IsWhiteSpace(character) || char.IsControl(character))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Decodes only the middle segment as JSON claims. The issuer must match exactly, the subject
    /// must be non-empty, exp must lie in the future and the address claim must be valid.
    /// </summary>
    private static bool LooksLikeSkyMavisAccessToken(string candidate)
    {
        if (string.IsNullOrEmpty(candidate) || !LooksLikeJwt(candidate))
        {
            return false;
        }

        string[] segments = candidate.Split('.');
        SkyMavisJwtClaims claims;
        if (!TryDecodeJwtPayload(segments[1], out claims))
        {
            return false;
        }

        return claims != null
            && SkyMavisIssuer.Equals(claims.iss, StringComparison.Ordinal)
            && !string.IsNullOrEmpty(claims.sub)
            && !IsExpired(claims.exp)
            && IsValidRoninAddress(claims.roninAddress);
    }

    /// <summary>
    /// Shape check only: exactly three dot-separated segments, which may be empty, with no
    /// whitespace or control characters.
    /// </summary>
    private static bool LooksLikeJwt(string candidate)
    {
        if (string.IsNullOrEmpty(candidate))
        {
            return false;
        }
        string[] segments = candidate.Split('.');
        if (segments.Length != 3)
        {
            return false;
        }
        for (int i = 0; i < candidate.Length; i++)
        {
            char character = candidate[i];
            if (char.IsWhiteSpace(character) || char.IsControl(character))
            {
                return false;
            }
        }
        return true;
    }

    private static bool TryDecodeJwtPayload(string base64UrlPayload, out SkyMavisJwtClaims claims)
    {
        claims = null;
        try
        {
            string json = Encoding.UTF8.GetString(Base64UrlDecode(base64UrlPayload));
            claims = JsonUtility.FromJson<SkyMavisJwtClaims>(json);
            return claims != null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Maps base64url to standard Base64 and restores padding, so abc becomes abc=. A length of 1
    /// mod 4 gets no padding, FromBase64String throws, and the caller's catch turns that into
    /// false.
    /// </summary>
    private static byte[] Base64UrlDecode(string value)
    {
        string padded = value.Replace('-', '+').Replace('_', '/');
        switch (padded.Length % 4)
        {
            case 2:
                padded += "==";
                break;
            case 3:
                padded += "=";
                break;
        }
        return Convert.FromBase64String(padded);
    }

    /// <summary>
    /// exp is in Unix seconds. A missing claim, which JsonUtility leaves as 0, or any non-positive
    /// value counts as expired, as does exp equal to the current second.
    /// </summary>
    private static bool IsExpired(long exp)
    {
        if (exp <= 0)
        {
            return true;
        }
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        long now = (long)(DateTime.UtcNow - epoch).TotalSeconds;
        return exp <= now;
    }

    /// <summary>
    /// Accepts 0x plus 40 hex digits, 42 characters in all, ignoring case and surrounding spaces;
    /// the alternative text prefix is rewritten to 0x first.
    /// </summary>
    private static bool IsValidRoninAddress(string address)
    {
        if (string.IsNullOrEmpty(address))
        {
            return false;
        }

        string normalized = address.Trim().ToLowerInvariant();
        if (normalized.StartsWith("ronin:", StringComparison.Ordinal))
        {
            normalized = "0x" + normalized.Substring("ronin:".Length);
        }

        if (normalized.Length != 42 || !normalized.StartsWith("0x", StringComparison.Ordinal))
        {
            return false;
        }

        for (int i = 2; i < normalized.Length; i++)
        {
            char character = normalized[i];
            if ((character < '0' || character > '9') && (character < 'a' || character > 'f'))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Public fields named after the claim keys, as JsonUtility requires; absent claims stay null
    /// or 0.
    /// </summary>
    [Serializable]
    private class SkyMavisJwtClaims
    {
        public string iss;
        public string sub;
        public long exp;
        public string roninAddress;
    }
}
