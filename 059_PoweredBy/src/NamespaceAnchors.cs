// The engine declares these namespaces empty (e.g. MelveVia.Grpc/Namespaces.cs) so that `using` lines
// of callers compile inside the engine; an empty namespace is not written into the engine assembly, so
// in this separate web assembly the same `using` lines of 059 would fail (CS0234). Each gets one
// internal, unused type here, which puts the namespace into this assembly.

namespace MelveVia.Grpc.Clients.ExportInterface.Api.VolumeSizeValidatorApiClient { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Clients.Extensions { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Converter { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Enums { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Exceptions { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Extensions { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Helpers { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Messaging.Extensions { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.MessagingModels { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Models.Admin { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Models.Comparers { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Models.Extensions { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Models.Microsoft { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Models.Migration.Progress { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Models.Reports { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Common.Models.Toolbox.MigrationCsvProcessor { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.DataAccess.PoweredByProtos { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Interfaces { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Services.AutoResolve { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Services.Configuration { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Services.Notification { internal static class WebNamespaceAnchor { } }
namespace MelveVia.Grpc.Services.Plugins.SettingsProto.V1 { internal static class WebNamespaceAnchor { } }
namespace PoweredBy.Common.Constants { internal static class WebNamespaceAnchor { } }
namespace PoweredBy.Common.Migration { internal static class WebNamespaceAnchor { } }
namespace mireza.Common.Utils { internal static class WebNamespaceAnchor { } }
