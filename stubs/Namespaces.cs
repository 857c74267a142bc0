// Stand-in for the suite's framework: the namespaces that the module's files import and that hold
// nothing the module uses. Empty namespaces do not cross assemblies, so the module compiles this file too.
namespace Welririx.Apps.Common { }
namespace Welririx.BusinessFunctions { }
namespace Welririx.BusinessProcess { }
namespace Welririx.BusinessRules.Common { }
namespace Welririx.Core.BusinessRule { }
namespace Welririx.Core.Configuration { }
namespace Welririx.Core.LiveLink { }
namespace Welririx.Core.Log { }
namespace Welririx.Core.Scheduler { }
namespace Welririx.Core.Serialization { }
namespace Welririx.Core.SessionMonitor { }
namespace Welririx.Core.Transaction { }
namespace Welririx.Core.XML.Serialization { }
namespace Welririx.Core.XML.Tools.SchemaGenerator { }
namespace Welririx.Core.XML.Validation { }
namespace Welririx.Interfaces { }
namespace Welririx.Logging { }
namespace Welririx.Resources.Interfaces { }
namespace Welririx.Search { }
namespace Welririx.Security.Authorization { }
namespace Welririx.UI.Web.Commands { }
namespace Welririx.UI.Web.Controls.Menus { }
namespace Welririx.UI.Web.ScreenLayout { }
namespace Welririx.UI.WebForm { }
