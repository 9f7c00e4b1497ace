// Stand-in for host program namespaces that the plug-in imports and takes nothing from; the
// host is not available here. Compiled with the plug-in, this file emits nothing.
namespace Autodesk.AutoCAD.ApplicationServices { }
namespace Autodesk.AutoCAD.DatabaseServices { }
namespace Autodesk.AutoCAD.Runtime { }
namespace Autodesk.AutoCAD.Geometry { }
