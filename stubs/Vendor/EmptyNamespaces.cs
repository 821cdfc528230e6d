// Stand-ins for outside namespaces that the scripts name only in `using` lines (Calm: MapGUIController,
// MapPlayerMarker; Utils: AllowTouchOverride; Storytime: GeneralInitialization). Nothing of theirs is used. A
// namespace with no type is not visible to `using` from another assembly, so each holds a small placeholder.
namespace Calm
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Utils
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Storytime
{
	internal static class NamespacePlaceholder
	{
	}
}
