/*
 * Declares the localization contracts. A locale exposes its code, language, country, culture and
 * right-to-left flag. A localizer looks up and translates strings by package and key and builds
 * tokens. A context builds strings with a prefix, separator and suffix. A token can be encoded to
 * a string and decoded back.
 */
using System.Collections.Generic;
using System.Globalization;

namespace CYRINO.Dravalin.ZLocalization {
  public interface ILocale {
    string Code { get; set; }
    string Country { get; }
    CultureInfo CultureInfo { get; }
    bool IsRtl { get; }
    string Language { get; }
  }

  public interface ILocalizer {
    ILocalizerContext Context(string value);
    ILocalizerToken CreateName(string name, string gender = null);
    ILocalizerToken CreateSilent(string gender = null);
    /// <summary>
    /// count defaults to FastLocalizer.kNoCount (int.MinValue) when none is passed, which keeps it
    /// apart from any explicit count, 0 and -1 included.
    /// </summary>
    ILocalizerToken CreateToken(string pkg, string key, string attributes = null, int count = int.MinValue);
    bool Exists(string pkg, string key);
    string GetOriginalString(string pkg, string key);
    object GetStringAttributes(string pkg, string key);
    bool IsObject(string pkg, string key);
    string T(string pkg, string key, Dictionary<string, object> replacements = null);
    /// <summary>
    /// TK uses the same int.MinValue count default as CreateToken, so omitting count means no count
    /// here too.
    /// </summary>
    ILocalizerToken TK(string pkg, string key, string attributes = null, int count = int.MinValue);
    ILocalizerToken TN(string name, string gender = null);
    string Translate(string pkg, string key, Dictionary<string, object> replacements = null);
    string Truncate(string str, int limit, int modRange);
    ILocalizerToken TS(string gender);

    string Language { get; }
    ILocale Locale { get; }
    string LocaleCode { get; }
    bool LocaleIsRtl { get; }
  }

  public interface ILocalizerContext {
    string @get(string key, Dictionary<string, object> replacements = null);
    /// <summary>
    /// The gender default here is "masc", while CreateName and TN default to null.
    /// </summary>
    object name(string value, string gender = "masc");
    object pluralize(string key, int count);
    void reset();
    /// <summary>
    /// Attributes default to "" here but to null in CreateToken and TK, so the two paths do not
    /// receive identical defaults.
    /// </summary>
    object token(string key, string attributes = "", int count = int.MinValue);

    string prefix { get; set; }
    string separator { get; set; }
    string suffix { get; set; }
  }

  public interface ILocalizerToken {
    void Decode(string encodedString);
    string Encode();

    string Attributes { get; }
  }
}
