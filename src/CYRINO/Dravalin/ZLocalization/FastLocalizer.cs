/*
 * Produces localized text from a StringPackage. Translate looks up a bundle string and, when it
 * has {name} placeholders and replacements, picks a variation whose key is built from the Encode
 * output of the replacement tokens. Substitute then fills each placeholder with a plain value or a
 * token resolved by GetString, and can pass it through the conjugator together with the word
 * before it. GetString fills a token from bundle defaults and message cases, then tries its full
 * encoding and then less specific ones against the bundle's variations. Tokens take the current
 * pluralizer when they are created, and Truncate shortens text at a word break that depends on the
 * locale.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CYRINO.Dravalin.ZLocalization.Conjugator;
using CYRINO.Dravalin.ZLocalization.Substituter;
using CYRINO.Dravalin.ZLocalization.Pluralizer;
using CYRINO.Dravalin.ZLocalization;
using System;

namespace CYRINO.Dravalin.ZLocalization
{
    /// <summary>
    /// Holds one StringPackage and the optional conjugator, pluralizer and substituter that are set
    /// through properties. Tokens copy _pluralizer when Token, Name or Silent builds them, so a
    /// pluralizer set later does not reach tokens that already exist.
    /// </summary>
    public class FastLocalizer : ILocalizer
    {
        #region Constants

        private const string kEmptyString = "";
        private const string kOpenBrace = "{";
        private const string kCloseBrace = "}";
        private const string kUnderscore = "_";
        private const string kNewlineKey = "nl";
        private const string kNewLine = "\n";
        private const string kZWSPKey = "zwsp";
        private const string kZWSP = "\u200B";
        private const string kVariation = "_v#";
        private const string kSpace = " ";
        private const string kSingular = "singular";
        private const string kPlural = "plural";
        /// <summary>
        /// Sentinel count meaning no count was given. Tokens with this count rely on their plural
        /// attribute, and several paths set that attribute to "plural" when it is still empty.
        /// </summary>
        public const int kNoCount = int.MinValue;

        #endregion

        #region Static Properties

        /// <summary>
        /// Removes only leading and trailing whitespace, so "{ name }" looks up "name" while spaces
        /// inside a name are kept.
        /// </summary>
        static Regex _whitespace = new Regex("^\\s+|\\s+$");
        /// <summary>
        /// Gives the word-break character Truncate uses for each listed locale code, and any other
        /// locale breaks on a space. The Thai codes also appear in _whitespaceTruncateLocales,
        /// which Truncate checks first, so only the Chinese entries take effect.
        /// </summary>
        static Dictionary<string, string> _wordBreakCharMap = new Dictionary<string, string>
        {
            { "th", kZWSP },
            { "zh", kZWSP },
            { "th_TH", kZWSP },
            { "zh_TW", kZWSP },
            { "zh_CN", kZWSP }
        };
        /// <summary>
        /// Attribute values CreateToken treats as an article, and the list below holds those it
        /// treats as a gender. Matching is exact and case-sensitive.
        /// </summary>
        static string[] kArticles = new string[] { "indefinite", "definite" };
        static string[] kGenders = new string[] { "masc", "fem", "common", "neuter" };

        #endregion

        /// <summary>
        /// Locales for which Truncate cuts at the first space in its window, before the word-break
        /// map is consulted.
        /// </summary>
        private string[] _whitespaceTruncateLocales = new string[] { "th_TH", "th", "ar_EG", "ar" };

        #region Variables

        IConjugator _conjugator;
        ISubstituter _substituter;
        IPluralizer _pluralizer;
        StringPackage _stringPackage;
        /// <summary>
        /// Scratch holder that Translate fills with the chosen template, hands to HashKey and
        /// Substitute, and clears afterwards.
        /// </summary>
        StringPointer _pointer = new StringPointer();
        /// <summary>
        /// Placeholder names of each template in order of appearance, filled by HashKey on first
        /// use. It is keyed by message key alone, so the same key in two bundles shares one entry.
        /// </summary>
        Dictionary<string, List<string>> _replacementOrders;

        #endregion

        static FastLocalizer() { }
        public FastLocalizer(StringPackage stringPackage)
        {
            _stringPackage = stringPackage;

            _replacementOrders = new Dictionary<string, List<string>>();
        }

        #region Public Functions

        public ILocalizerContext Context(string bundleName)
        {
            return new LocalizerContext(this, bundleName);
        }

        public ILocalizerToken CreateName(string name, string gender = "masc")
        {
            return Name(name, gender);
        }

        public ILocalizerToken CreateSilent(string gender = "masc")
        {
            return Silent(gender);
        }

        /// <summary>
        /// Builds a token through Token and then applies a comma-separated attribute list, where
        /// later items override earlier ones. For example "definite,fem,plural" with no count sets
        /// the article to definite, the gender to fem and the plural to plural. Items are not
        /// trimmed, so " fem" matches nothing. Singular and plural are ignored when a count is
        /// given, so the count decides.
        /// </summary>
        public ILocalizerToken CreateToken(string context, string key, string attributes = "", int count = kNoCount)
        {
            // Token always builds a LocalizerToken, so this cast cannot yield null here.
            LocalizerToken token = Token(context, key, count) as LocalizerToken;

            if (!string.IsNullOrEmpty(attributes))
            {
                char[] delimiters = new char[] {','};
                string[] attArr = attributes.Split(delimiters);

                foreach (string attribute in attArr)
                {
                    if (Array.IndexOf(kArticles, attribute) >= 0)
                        token.article = attribute;
                    else if (Array.IndexOf(kGenders, attribute) >= 0)
                        token.gender = attribute;
                    else if (attribute == kSingular && count == kNoCount)
                        token.plural = kSingular;
                    else if (attribute == kPlural && count == kNoCount)
                        token.plural = kPlural;
                }
            }

            return token;
        }

        /// <summary>
        /// Returns false when the bundle is missing instead of failing.
        /// </summary>
        public bool Exists(string bundleName, string key)
        {
            bool exists = false;

            StringBundle bundle = _stringPackage.GetBundle(bundleName);

            if (bundle != null)
            {
                exists = bundle.strings.ContainsKey(key);
            }

            return exists;
        }

        /// <summary>
        /// Returns the raw template without substitution, or an empty string when the bundle or key
        /// is missing.
        /// </summary>
        public string GetOriginalString(string packageName, string stringKey)
        {
            string original = string.Empty;

            if (Exists(packageName, stringKey))
            {
                original = _stringPackage.GetBundle(packageName).strings[stringKey];
            }

            return original;
        }

        /// <summary>
        /// Resolves one replacement token into text for the placeholder replacementKey inside
        /// message messageKey. It first applies the message's per-placeholder attributes. If the
        /// token has no value yet, it reads defaults, a grammatical case and a matching variation
        /// from the token's own bundle. Finally it applies possessive forms and newline
        /// substitution. The token's val is overwritten with the final text, so passing the same
        /// token again skips the bundle lookup.
        /// </summary>
        public string GetString(LocalizerToken token, int tokenIndex, string messageKey, string replacementKey, string messageBundleName)
        {
            StringBundle messageBundle = _stringPackage.GetBundle(messageBundleName);

            // Take any values associated with the message-replacement pair in the message bundle
            // which may affect things like articulation and the plurality rules.
            if (messageBundle.defaultAttributes.ContainsKey(messageKey))
            {
                // defaultAttributes of a message may map placeholder names to attribute
                // dictionaries that override the token's own, for example forcing an article for
                // one slot.
                var messageReps = messageBundle.defaultAttributes[messageKey];
                if (messageReps is System.Collections.IDictionary && (messageReps as System.Collections.IDictionary).Contains(replacementKey))
                {
                    var repsDictionary = ((messageBundle.defaultAttributes[messageKey] as Dictionary<string, object>)[replacementKey] as Dictionary<string, object>);
                    foreach (string k in repsDictionary.Keys)
                    {
                        token.SetProperty(k, repsDictionary[k]);
                    }
                }
            }

            // Set the value of the token by extracting it from the string bundle, if needed.
            string finalString = null;

            // Tokens that already carry a value, such as names and silent tokens, skip this whole
            // lookup.
            if (token.val == null && token.context != null && token.key != null)   // A null/uninitialized token means loading from the source bundle
            {
                // Take attributes from the string bundle and store them in the token
                StringBundle bundle = _stringPackage.GetBundle(token.context);
                var bundleStrings = bundle.strings;

                object defAttrsObj = null;
                var defAttrs = new Dictionary<string, object>();
                // Bundle defaults for the token's own key are copied before the case lookup so
                // that Encode reflects them. The "object" entry is only a marker read by IsObject.
                if (bundle.defaultAttributes.TryGetValue(token.key, out defAttrsObj))
                {
                    defAttrs = (defAttrsObj as Dictionary<string, object>);
                    foreach (string k in defAttrs.Keys)
                    {
                        if (k != "object")
                        {
                            token.SetProperty(k, defAttrs[k]);
                        }
                    }
                }

                // If no count specified, assume token's plurality.
                if (token.count == kNoCount && !defAttrs.ContainsKey("count") && token.plural == string.Empty)
                {
                    // A count default in the bundle also stops this, because the count then
                    // decides plurality.
                    token.plural = kPlural;
                }

                // Take case information from the message bundle, and encode it in the token
                if (messageBundle.cases.ContainsKey(messageKey) && (messageBundle.cases[messageKey] as System.Collections.IDictionary).Contains(replacementKey)) {
                    // The placeholder position becomes part of the encoding, so the cases table
                    // can give different slots of one message different cases.
                    token.index = tokenIndex;

                    // Three encodings from most to least specific are the full token, the token
                    // without an article, and the token without an article or plural. Article and
                    // plural are restored afterwards, so only the case lookup sees the reduced
                    // forms.
                    string encCase = token.Encode();
                    string origArticle = token.article;

                    token.article = string.Empty;
                    string encNonArt = token.Encode();

                    string origPlural = token.plural;
                    token.plural = string.Empty;
                    string encNonArtPlural = token.Encode();

                    token.article = origArticle;
                    token.plural = origPlural;

                    var replacementCases = (messageBundle.cases[messageKey] as Dictionary<string, object>)[replacementKey] as Dictionary<string, object>;
                    object replacementCase = null;
                    // Short-circuit || means each later lookup runs only when the earlier, more
                    // specific key was absent.
                    bool gotReplacementCase = replacementCases.TryGetValue(encCase, out replacementCase); // Try case-sensitive, case defined version (article, cardinality defined).
                    gotReplacementCase = gotReplacementCase || replacementCases.TryGetValue(encNonArt, out replacementCase);
                    gotReplacementCase = gotReplacementCase || replacementCases.TryGetValue(encNonArtPlural, out replacementCase);

                    if (gotReplacementCase)
                    {
                        token.cases = replacementCase.ToString();
                    }
                }

                // First look for an instance of the requested variation
                Dictionary<string, object> variations = null;

                object variationsObj = null;
                if (bundle.variations.TryGetValue(token.key, out variationsObj) && variationsObj is Dictionary<string, object>)
                {
                    variations = variationsObj as Dictionary<string, object>;
                }

                // Exact encoding with every attribute, including a case found above, checked
                // before any fallback.
                string encoded = token.Encode();
                if (variations != null && variations.ContainsKey(encoded))
                {
                    token.val = variations[encoded];
                }
                else
                {
                    // Otherwise, look for the most appropriate variation that conforms to a specifity progression.
                    if (variations != null)
                    {
                        // Remember the original values
                        int origIndex = token.index;

                        // Drop index as the initalization attribute
                        string idxEncoded = null;
                        // idxEncoded is the encoding with the index removed, and it is only built
                        // when an index was set. It is also the first fallback checked below.
                        if (origIndex >= 0)
                        {
                            token.index = -1;
                            idxEncoded = token.Encode();
                        }

                        // Drop gender as the initialization attribute
                        string origGender = token.gender;
                        string noGender = null;

                        // noGender keeps the index at -1 when one was set, because the index is
                        // not restored until idxNoGender below.
                        if (origGender != null && origGender != string.Empty)
                        {
                            // Drop gender
                            token.gender = string.Empty;
                            noGender = token.Encode();
                        }

                        // Remove index and gender, and add index back
                        string idxNoGender = null;
                        // This also runs when the gender was already empty, and then it matches
                        // the full encoding with the index.
                        if (origGender != null && origIndex >= 0)
                        {
                            token.index = origIndex; // Add back index, but remove gender
                            idxNoGender = token.Encode();
                        }

                        // Reset gender for further processing
                        token.gender = origGender;

                        // Drop the article
                        string noArticle = null;
                        string idxNoArticle = null;
                        string origCase = token.cases;
                        string origArticle = token.article;
                        // With no case set yet, one is derived here from the message's cases
                        // table, first by the full encoding and then without an article. Messages
                        // with no cases table at all get "nominative". The derived case stays on
                        // the token.
                        if (string.IsNullOrEmpty(origCase))
                        {
                            token.article = string.Empty;
                            string encNoArticle = token.Encode();

                            if (messageBundle.cases.ContainsKey(messageKey))
                            {
                                var replacementCases = (messageBundle.cases[messageKey] as Dictionary<string, object>);

                                if (replacementCases.ContainsKey(replacementKey))
                                {
                                    var caseVariations = replacementCases[replacementKey] as Dictionary<string, object>;

                                    if (caseVariations.ContainsKey(encoded))
                                    {
                                        token.cases = caseVariations[encoded].ToString();
                                    } 
                                    else if (caseVariations.ContainsKey(encNoArticle))
                                    {
                                        token.cases = caseVariations[encNoArticle].ToString();
                                    }
                                }

                            }
                            else
                            {
                                token.cases = "nominative";
                            }

                            // This encoding has no article and may have a derived case, and it is
                            // also built with the index removed.
                            noArticle = token.Encode();

                            token.index = -1;
                            idxNoArticle = token.Encode();

                            token.index = origIndex;
                        }

                        // The article comes back, but the case chosen above stays and feeds into
                        // the next blocks.
                        token.article = origArticle;

                        // Drop case
                        string noCase = null;
                        string idxNoCase = null;

                        // Despite its name, noCase drops the article while keeping the current
                        // case, with and without the index.
                        if (!string.IsNullOrEmpty(origArticle))
                        {
                            token.article = string.Empty;
                            noCase = token.Encode();

                            token.index = -1;
                            idxNoCase = token.Encode();

                            token.index = origIndex;
                            token.article = origArticle;
                        }

                        // Drop case and article
                        string noCaseNoArticle = null;
                        string idxNoCaseNoArticle = null;
                        origCase = token.cases;
                        // Here the case is cleared while the article is kept. The cleared case is
                        // not restored, so the final rendering below sees no case.
                        if (!string.IsNullOrEmpty(origCase))
                        {
                            token.cases = string.Empty;
                            noCaseNoArticle = token.Encode();

                            token.index = -1;
                            idxNoCaseNoArticle = token.Encode();

                            token.index = origIndex;
                        }

                        // Drop plural
                        string origPlural = token.plural;
                        string idxNoPlural = null;
                        string noPlural = null;

                        // Only a token whose plural is neither singular nor plural, such as an
                        // empty one, gets these keys. They are encoded as an uncounted plural, and
                        // that count and plural stay on the token.
                        if (origPlural != kSingular && origPlural != kPlural)
                        {
                            token.count = kNoCount;
                            token.plural = kPlural;

                            idxNoPlural = token.Encode();
                            
                            token.index = -1;
                            noPlural = token.Encode();

                            token.index = origIndex;
                        }

                        // Check for direct key matches first

                        if (idxEncoded != null && variations.ContainsKey(idxEncoded))
                        {
                            // The index-free full encoding wins over the whole cascade below.
                            finalString = variations[idxEncoded].ToString();
                        }

                        if (finalString == null)
                        {
                            // Keys are tried in this order and the first one present wins. Null
                            // entries are the reductions that did not apply to this token.
                            string[] cascadingKeys = new string[] {
                            noGender,
                            idxNoGender,
                            noPlural,
                            idxNoPlural,
                            idxNoCaseNoArticle,
                            noCaseNoArticle,
                            idxNoCase,
                            noCase,
                            idxNoArticle,
                            noArticle };

                            foreach (string k in cascadingKeys)
                            {
                                if (k != null && variations.ContainsKey(k))
                                {
                                    finalString = variations[k].ToString();
                                    break;
                                }
                            }
                        }

                        // Restore values
                        token.gender = origGender;
                        // Only gender and index are restored here, so the earlier changes to case,
                        // plural and count carry into the rendering below.
                        token.index = origIndex;
                    }

                    if (finalString == null)
                    {
                        // The plain bundle string is the last resort when no variation key
                        // matched.
                        finalString = bundleStrings[token.key];
                    }

                    token.val = finalString;
                }
            }

            // The token renders itself from val and its other attributes, and the possessive step
            // works on that rendered text.
            finalString = token.ToString();
            if (token.possessive && _substituter != null) // Add Possessive post-processor if possessive needed
            {
                finalString = _substituter.MakePossessive(finalString);
            }

            // "{nl}" inside a resolved value becomes a real newline, because Substitute has
            // already passed this placeholder and will not see it.
            token.val = finalString.Replace("{" + kNewlineKey + "}", kNewLine);
            return token.ToString();
        }

        /// <summary>
        /// Returns the raw default attributes object for the key, which may be a dictionary or
        /// null, and null when the key does not exist.
        /// </summary>
        public object GetStringAttributes(string bundleName, string stringKey)
        {
            object attributes = null;

            if (Exists(bundleName, stringKey))
            {
                _stringPackage.GetBundle(bundleName).defaultAttributes.TryGetValue(stringKey, out attributes);
            }

            return attributes;
        }

        /// <summary>
        /// Builds the variation lookup key for a message by joining the Encode output of each token
        /// replacement in placeholder order. For example, in "{a} saw {b}" where a is a token and b
        /// is a string, a gets index 0, b only advances the counter, and the result is a's encoding
        /// alone. With no tokens the result is an empty string.
        /// </summary>
        string HashKey(string key, StringPointer pointer, Dictionary<string, object> defaultAttributes, Dictionary<string, object> replacements)
        {
            // Cache the replacement order for future conjugation
            List<string> replacementOrder;
            // The placeholder order is parsed once from the template in pointer.value and reused
            // for later calls with the same key.
            if (!_replacementOrders.TryGetValue(key, out replacementOrder))
            {
                replacementOrder = new List<string>();

                // Replace variable references with values
                int i;
                string cpy = pointer.value;
                int opi = cpy.IndexOf(kOpenBrace);

                while (opi >= 0)
                {
                    i = cpy.IndexOf(kCloseBrace, opi + 1);

                    // Names are taken verbatim from between the braces, without the whitespace
                    // trimming Substitute applies, so "{ a }" records " a ".
                    string key2 = cpy.Substring(opi + 1, i - (opi + 1));

                    replacementOrder.Add(key2);

                    opi = cpy.IndexOf(kOpenBrace, i + 1);
                }

                _replacementOrders[key] = replacementOrder;
            }

            int j = 0;
            List<string> encodedReplacements = new List<string>();

            // Names missing from replacements are skipped without advancing j. Non-token values
            // advance j but add no encoding.
            foreach (var key2 in replacementOrder)
            {
                object value;

                if (replacements.TryGetValue(key2, out value))
                {
                    LocalizerToken token = replacements[key2] as LocalizerToken;
                    if (token != null)
                    {
                        // The index written here stays on the caller's token and feeds GetString's
                        // case and variation lookups.
                        token.index = j;

                        // Take attributes from default attributes for the string
                        object molecular;
                        // The message's per-placeholder defaults are copied onto the token so that
                        // the hash matches how the variation keys were encoded.
                        if (defaultAttributes != null && defaultAttributes.TryGetValue(key2, out molecular) && molecular != null && molecular is Dictionary<string, object>)
                        {
                            foreach (string k in (molecular as Dictionary<string, object>).Keys)
                            {
                                token.SetProperty(k, (molecular as Dictionary<string, object>)[k]);
                            }
                        }

                        // If it hasn't been marked as singular, and it has no defined count, assume plural
                        // Also, do not assume a count on Names or Silents because it would muck up the lookup process
                        if (token.count == kNoCount && token.plural == string.Empty && !token.isName && !token.silent)
                        {
                            // Plural is assumed only when the message gives no count for this
                            // placeholder. The cast assumes that an existing entry is a
                            // dictionary.
                            if (defaultAttributes == null || 
                                (!defaultAttributes.ContainsKey(key2) || 
                                (defaultAttributes.ContainsKey(key2) && !(defaultAttributes[key2] as System.Collections.IDictionary).Contains("count"))))
                            {

                                token.plural = kPlural;

                            }
                        }
   
                        encodedReplacements.Add(token.Encode());
                    }

                    ++j;
                }
            }

            // The key parameter is reused only as the return value, and the cache entry above
            // stays under the original key.
            key = Utilities.JoinList(encodedReplacements, string.Empty);

            return key;
        }

        /// <summary>
        /// A string counts as an object when its default attributes dictionary has an "object"
        /// entry. Token and GetString skip that entry when copying attributes.
        /// </summary>
        public bool IsObject(string bundleName, string stringKey)
        {
            bool isObject = false;
            object attributes;

            StringBundle bundle = _stringPackage.GetBundle(bundleName);

            if(bundle != null && bundle.defaultAttributes.TryGetValue(stringKey, out attributes))
            {
                isObject = attributes is Dictionary<string, object> && (attributes as Dictionary<string, object>).ContainsKey("object");
            }

            return isObject;
        }

        /// <summary>
        /// An existing token is reused and keeps its own pluralizer and value. Any other value is
        /// wrapped in a new token. Either way gender is overwritten and isName is set, which stops
        /// HashKey from assuming plural.
        /// </summary>
        public ILocalizerToken Name(object value, string gender)
        {
            LocalizerToken token = null;

            if (value is LocalizerToken)
            {
                token = value as LocalizerToken;
            }
            else
            {
                token = new LocalizerToken { val = value, pluralizer = _pluralizer };
            }
            token.gender = gender;
            token.isName = true;

            return token;
        }

        /// <summary>
        /// Yields an empty value that still carries a gender, so agreement can follow a subject
        /// that prints nothing.
        /// </summary>
        public ILocalizerToken Silent(string gender)
        {
            return new LocalizerToken { pluralizer = _pluralizer, val = string.Empty, gender = gender, isName = true };
        }

        /// <summary>
        /// Rewrites pointer.value by replacing each {name} from left to right. The index counts
        /// every placeholder met, including unknown ones. Unknown names, and any exception while
        /// resolving one, keep the placeholder text as written. pointer.value is only assigned when
        /// the last brace has been handled, so a template without braces is left untouched.
        /// </summary>
        void Substitute(StringPointer pointer, Dictionary<string, object> replacements, string messageKey, string messageBundleName)
        {
            if (pointer != null && pointer.value != null)
            {
                string original = pointer.value;

                int lastClosed = 0;
                int cursor = original.IndexOf(kOpenBrace);
                string finalString = string.Empty;
                int index = -1;
                while (cursor >= 0)
                {
                    ++index;

                    // Append the content which was before the replacement.
                    if (cursor != lastClosed)
                    {
                        // Copies the literal text between the previous closing brace and this
                        // opening brace.
                        finalString += original.Substring(lastClosed, cursor - lastClosed);
                    }

                    int closed = original.IndexOf(kCloseBrace, cursor);

                    // Key is expected string between the open and closed brace without whitespace
                    string key = original.Substring(cursor + 1, closed - (cursor + 1));

                    key = _whitespace.Replace(key, string.Empty);

                    try
                    {
                        object replacementString;
                        if (replacements.TryGetValue(key, out replacementString))
                        {
                            string replacement = string.Empty;
                            if (replacementString is LocalizerToken)
                            {
                                replacement = GetString(replacementString as LocalizerToken, index, messageKey, key, messageBundleName);
                            }
                            else
                            {
                                replacement = replacementString.ToString();
                            }

                            // Conjugation needs preceding text. The word before the placeholder is
                            // cut from finalString and handed to the conjugator, which returns the
                            // text to put in its place.
                            if (_conjugator != null && finalString != string.Empty)
                            {
                                // Determine if this is possesive by inspecting the preceeding word.
                                int lastSpace = finalString.LastIndexOf(kSpace);
                                // With no space before the placeholder, as in "l'{x}", the
                                // preceding word is "l'", finalString becomes empty, and Format
                                // receives ("l'", value, false).
                                string precedingWord = finalString.Substring(lastSpace + 1);
                                bool posessive = false;
                                // A trailing space marks the possessive case, and the word before
                                // that space is used. For "of {x}", lastSpace is 2, lastSpace2 is
                                // -1, the preceding word is "of", finalString becomes "", and
                                // Format receives ("of", value, true).
                                if (precedingWord == string.Empty)
                                {
                                    int lastSpace2 = finalString.LastIndexOf(kSpace, Math.Max(0, lastSpace - 1));
                                    precedingWord = finalString.Substring(lastSpace2 + 1, Math.Max(0, lastSpace - (lastSpace2 + 1)));
                                    lastSpace = lastSpace2;
                                    posessive = true;
                                }

                                finalString = finalString.Substring(0, lastSpace + 1);

                                // Conjugate the word according to locale rules
                                replacement = _conjugator.Format(precedingWord, replacement, posessive);
                            }

                            // Substitute the value in the string.
                            finalString += replacement;
                        }
                        else
                        {
                            finalString += kOpenBrace + key + kCloseBrace;
                        }
                    }
                    catch (Exception)
                    {
                        finalString += kOpenBrace + key + kCloseBrace;
                    }
                    finally
                    {
                        // Move the cursor to the next char
                        lastClosed = closed + 1;
                        // The finally block runs for success, a missing key and an exception
                        // alike, so the cursor always moves past the closing brace.
                        cursor = original.IndexOf(kOpenBrace, lastClosed);

                        // If we've reached the end of the main string, append any remainder.
                        if (cursor < 0)
                        {
                            if (lastClosed < original.Length)
                            {
                                finalString += original.Substring(lastClosed);
                            }

                            pointer.value = finalString;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shorthand for Translate.
        /// </summary>
        public string T(string pkg, string key, Dictionary<string, object> replacements = null)
        {
            return Translate(pkg, key, replacements);
        }

        /// <summary>
        /// Shorthand for CreateToken. A null attribute list is accepted because CreateToken checks
        /// with IsNullOrEmpty.
        /// </summary>
        public ILocalizerToken TK(string pkg, string key, string attributes = null, int count = kNoCount)
        {
            return CreateToken(pkg, key, attributes, count);
        }

        /// <summary>
        /// The default here is null, so TN(name) leaves the gender null while CreateName(name) sets
        /// "masc".
        /// </summary>
        public ILocalizerToken TN(string name, string gender = null)
        {
            return CreateName(name, gender);
        }

        /// <summary>
        /// Creates an unresolved token for bundleName and key, with its value left for GetString to
        /// fill. If the bundle is missing, the token has no defaults.
        /// </summary>
        public ILocalizerToken Token(string bundleName, string key, int count = kNoCount)
        {
            object attributes;
            LocalizerToken token = new LocalizerToken { pluralizer = _pluralizer, context = bundleName, key = key, count = count };

            StringBundle bundle = _stringPackage.GetBundle(bundleName);
            if (bundle != null && bundle.defaultAttributes.TryGetValue(token.key, out attributes) && attributes is Dictionary<string, object>)
            {
                foreach (string k in (attributes as Dictionary<string, object>).Keys)
                {
                    if (k != "object")
                    {
                        token.SetProperty(k, (attributes as Dictionary<string, object>)[k]);
                    }
                }
            }

            return token;
        }

        /// <summary>
        /// Returns the bundle string for key, with a variation chosen and placeholders filled. A
        /// missing bundle or key skips all of this.
        /// </summary>
        public string Translate(string bundleName, string key, Dictionary<string, object> replacements = null)
        {
            string translated = key;
            string hashedKey = string.Empty;
            StringBundle bundle = _stringPackage.GetBundle(bundleName);

            // A failed TryGetValue leaves translated null, which the final return replaces with
            // the key.
            if (bundle != null && key != null && bundle.strings != null && bundle.strings.TryGetValue(key, out translated))
            {
                object defaultAttributes = null;
                if (bundle.defaultAttributes != null)
                {
                    bundle.defaultAttributes.TryGetValue(key, out defaultAttributes);
                }

                object variationsObj = null;
                if (bundle.variations != null)
                {
                    bundle.variations.TryGetValue(key, out variationsObj);
                }

                // Templates without braces are returned as they are, so neither variations nor
                // substitution apply to them.
                if (translated.IndexOf(kOpenBrace) >= 0)
                {
                    _pointer.value = translated;

                    if (replacements != null)
                    {
                        if (variationsObj != null)
                        {
                            Dictionary<string, object> variations = (Dictionary<string, object>)variationsObj;
                            // A variation is only chosen when replacements were given and the key
                            // has variations, because the hash comes from the replacement tokens.
                            hashedKey = HashKey(key, _pointer, defaultAttributes as Dictionary<string, object>, replacements);

                            if (hashedKey != key && variations.ContainsKey(hashedKey))
                            {
                                _pointer.value = variations[hashedKey].ToString();
                            }
                            else
                            {
                                // Without an exact match, the variation of equal length with the
                                // fewest '0' wildcard positions wins. Ties keep the first one in
                                // enumeration order, and with no match the base template stays in
                                // _pointer.
                                int minEditDistance = Int32.MaxValue;
                                foreach (var kvp in variations)
                                {
                                    int distance;
                                    if (WildcardMatchVariationHash(kvp.Key, hashedKey, out distance))
                                    {
                                        if (distance < minEditDistance)
                                        {
                                            minEditDistance = distance;
                                            _pointer.value = kvp.Value.ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null replacements argument becomes a fresh dictionary, so only the
                        // newline and zero-width-space placeholders can be filled.
                        replacements = new Dictionary<string, object>();
                    }
                    
                    // Put new line and zero-width-space using ZERO WIDTH SPACE Unicode character (U+200B)
                    replacements[kNewlineKey] = kNewLine;

                    // These entries are written into the caller's dictionary when one was passed.
                    replacements[kZWSPKey] = kZWSP;

                    Substitute(_pointer, replacements, key, bundleName);
                    translated = _pointer.value;
                    // Clearing the scratch pointer keeps one call's template from leaking into the
                    // next.
                    _pointer.value = null;
                }

            }

            // In debug builds, a missing or empty translation is shown as [key] so it stands out.
            // Release builds return an empty one as it is, and the key for a missing one.
            if (Debug.isDebugBuild && String.IsNullOrEmpty(translated))
            {
                translated = "[" + key + "]";
            }

            return translated ?? key;
        }

        /// <summary>
        /// Shortens str to about limit characters, moving the cut to a word break inside the window
        /// from limit - modRange up to limit + modRange and appending "...". The window needs limit
        /// &gt;= modRange and a modRange above zero. Strings no longer than limit + modRange are
        /// returned unchanged.
        /// </summary>
        public string Truncate(string str, int limit, int modRange)
        {
            if (str.Length <= (limit + modRange)) return str;

            int lowerBound = limit - modRange;
            int upperBound = limit + modRange;

            string modifiedRange = str.Substring(lowerBound, upperBound - lowerBound);

            // For these locales the cut moves to the first space in the window. With no space,
            // IndexOf yields -1 and the cut lands one character before the window.
            if (System.Array.IndexOf(_whitespaceTruncateLocales, LocaleCode) >= 0)
            {
                limit = modifiedRange.IndexOf(kSpace[0]) + lowerBound;
            }
            else
            {
                string wordBreakChar = (_wordBreakCharMap.ContainsKey(LocaleCode)) ? _wordBreakCharMap[LocaleCode] : kSpace;
                int modificationIndex = modifiedRange.IndexOf(wordBreakChar, StringComparison.Ordinal);

                // Without a break character in the window, limit stays where it is.
                if (modificationIndex >= 0)
                {
                    if (modificationIndex < modRange)
                    {
                        List<int> stretchVals = new List<int>();

                        for (int i = 0; i <= modRange; i++)
                        {
                            stretchVals.Add(modRange - i);
                        }

                        // stretchVals[i] is modRange - i, so the cut moves back to the break. With
                        // limit 20 and modRange 5, the window starts at 15, and a break at index 2
                        // gives 20 - 3 = 17.
                        limit -= stretchVals[modificationIndex];
                    }
                    else if (modificationIndex > modRange)
                    {
                        // Since the index is below 2 * modRange, index % modRange equals index -
                        // modRange, so the cut again lands on the break. A break at index 7 gives
                        // 20 + 2 = 22. A break at index modRange leaves limit at the break.
                        limit += (modificationIndex % modRange);
                    }
                }
            }

            // The cut lands on the break character, so the break itself is dropped from the kept
            // text.
            string truncatedPortion = str.Substring(0, limit);
            string endingSequence = "...";
            // This reads up to four characters from limit-1 onward, fewer at the string's end. If
            // the character just after the cut is a space, the ellipsis is written with a leading
            // space.
            string endingSequenceTest = str.Substring(limit - 1, System.Math.Min((limit + 3) - (limit - 1), str.Length - (limit - 1)));
            if (endingSequenceTest.Length > 0 && endingSequenceTest[1] == kSpace[0]) endingSequence = " " + endingSequence;
    
            return truncatedPortion + endingSequence;
        }


        public ILocalizerToken TS(string gender)
        {
            return CreateSilent(gender);
        }

        /// <summary>
        /// Accepts variation for hash when both have the same length and every differing position
        /// holds '0' in the variation. editDistance counts those positions. For example "10"
        /// matches hash "12" with distance 1, while "13" does not match.
        /// </summary>
        bool WildcardMatchVariationHash(string variation, string hash, out int editDistance)
        {
            editDistance = 0;
            if (variation.Length != hash.Length)
                return false;

            for (int i = 0; i < variation.Length; ++i)
            {
                if (variation[i] != hash[i])
                {
                    if (variation[i] != '0')
                        return false;
                    else
                        editDistance++;
                }
            }

            return true;
        }

        #endregion

        #region Properties

        public IConjugator Conjugator
        {
            get { return _conjugator; }
            set { _conjugator = value; }
        }

        /// <summary>
        /// Language, LocaleCode and LocaleIsRtl all read from the package's locale. Truncate uses
        /// LocaleCode to choose its break rule.
        /// </summary>
        public string Language
        {
            get { return Locale.Language; }
        }

        public ILocale Locale
        {
            get { return _stringPackage.locale; }
        }

        public string LocaleCode
        {
            get { return Locale.Code; }
        }

        public bool LocaleIsRtl
        {
            get { return Locale.IsRtl; }
        }

        /// <summary>
        /// Only tokens created after this is set receive the new pluralizer.
        /// </summary>
        public IPluralizer Pluralizer
        {
            get { return _pluralizer; }
            set { _pluralizer = value; }
        }

        public StringPackage Strings
        {
            get { return _stringPackage; }
        }

        /// <summary>
        /// Possessive forms in GetString are skipped while no substituter is set.
        /// </summary>
        public ISubstituter Substituter
        {
            get { return _substituter; }
            set { _substituter = value; }
        }

        #endregion

    }
}
