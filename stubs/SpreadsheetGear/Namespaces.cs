// Stand-in for SpreadsheetGear: not that product; only the members this code base calls.
// The code imports these namespaces but calls nothing in them.
namespace SpreadsheetGear.Collections { internal static class NamespaceMarker { } }
namespace SpreadsheetGear.Data { internal static class NamespaceMarker { } }
namespace SpreadsheetGear.Formatting { internal static class NamespaceMarker { } }
namespace SpreadsheetGear.Shapes { internal static class NamespaceMarker { } }
