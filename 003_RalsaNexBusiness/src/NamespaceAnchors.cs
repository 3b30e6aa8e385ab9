/*
 * Namespaces that app files import while using nothing from them. An assembly only carries a namespace that
 * holds a type, so each one gets an empty anchor type here; the anchors are never used.
 */
namespace RalsaNexBusiness.Repositories.Extensions { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.DataAccess { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.Models { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.Utilities { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.Exceptions { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.Web.Api { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.Web.Api.Exceptions.Prescription { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.Business { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.Apis { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.Cart { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.FileUpload { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.WebService.DTOs.Response { internal static class NamespaceAnchor { } }
namespace RalsaNexBusiness.WebService.DTOs.Result { internal static class NamespaceAnchor { } }
