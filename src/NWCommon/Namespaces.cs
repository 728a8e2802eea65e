// Namespaces the game imports but takes nothing from. C# only knows a namespace that holds a
// type, so each gets one empty internal placeholder.
namespace NWCommon.Utils { internal static class NamespacePlaceholder { } }
namespace NWCommon.DiagnosticsUtilities { internal static class NamespacePlaceholder { } }
namespace NWCommon.Forms { internal static class NamespacePlaceholder { } }
namespace NWCommon.BlockTerrainTypes { internal static class NamespacePlaceholder { } }
namespace NWCommon.TreeTypes { internal static class NamespacePlaceholder { } }
namespace NWCommon.Blocks { internal static class NamespacePlaceholder { } }
namespace NWCommon.Raycasts { internal static class NamespacePlaceholder { } }
namespace NWCommon.Lighting { internal static class NamespacePlaceholder { } }
namespace NWCommon.Model { internal static class NamespacePlaceholder { } }
namespace NWCommon.Exception { internal static class NamespacePlaceholder { } }
namespace NWIOCommon { internal static class NamespacePlaceholder { } }
namespace SollaRio.Container { internal static class NamespacePlaceholder { } }
