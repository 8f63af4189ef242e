// Namespaces of this area that callers import (`using` lines) while taking nothing from them yet.
namespace PoweredBy.Common.Functionality { }
namespace PoweredBy.Common.Configuration { }
namespace PoweredBy.Common.Migration { }
namespace PoweredBy.Common.Helper { }
namespace PoweredBy.Common.Constants { }
