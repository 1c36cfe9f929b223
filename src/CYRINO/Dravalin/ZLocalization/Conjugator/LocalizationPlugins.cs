/*
 * Declares the localization plugin contracts, each in its own namespace: conjugation formatting,
 * plural type from a count, string package serialization and possessive forms.
 */
using System.Collections.Generic;

namespace CYRINO.Dravalin.ZLocalization.Conjugator {
  public interface IConjugator {
    string Format(string antecedent, string replacement, bool useSpace);
  }

  public interface IConjugatorPlugin {
    string Conjugate(object conjugation, string value);

    Dictionary<string, Dictionary<string, object>> Conjugations { get; }
  }
}

namespace CYRINO.Dravalin.ZLocalization.Pluralizer {
  public interface IPluralizer {
    /// <summary>
    /// The count is a double, so fractional counts can be passed.
    /// </summary>
    string DeterminePluralType(double count);
  }
}

namespace CYRINO.Dravalin.ZLocalization.Serializer {
  public interface IStringPackageSerializer {
    StringPackage Deserialize(object input);
    object Serialize(string inputPackage);
  }
}

namespace CYRINO.Dravalin.ZLocalization.Substituter {
  public interface ISubstituter {
    string MakePossessive(string input);
  }
}
