// Stands in for the namespaces of plug-ins the game imports but uses nothing from: Simple Waypoint System (SWS),
// Cloud, and the A* Pathfinding Project's JsonFx (Pathfinding.Serialization.JsonFx). Written for this project; a
// namespace exists in an assembly through a type.
namespace SWS { class Namespace { } }
namespace Cloud { class Namespace { } }
namespace Pathfinding.Serialization.JsonFx { class Namespace { } }
