// Namespaces that using lines name and that hold nothing the joined scripts use.
namespace CYRINO.Dravalin.Notifications { }
namespace CYRINO.DRAVALIN.DataTypes { }
namespace CYRINO.Dravalin.DapiExtension { }
namespace CYRINO.Dravalin.ZLocalization.Conjugator { }
namespace CYRINO.Dravalin.ZLocalization.Pluralizer { }
namespace CYRINO.Dravalin.ZLocalization.Serializer { }
namespace CYRINO.Dravalin.ZLocalization.Substituter { }
