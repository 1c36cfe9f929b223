// Namespaces that using lines name and that hold nothing the joined scripts use.
namespace CYRINO.Dravalin.Notifications { }
namespace CYRINO.DRAVALIN.DataTypes { }
namespace CYRINO.Dravalin.DapiExtension { }
