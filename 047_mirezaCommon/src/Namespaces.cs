// Namespaces of this area that callers import (`using` lines) while taking nothing from them yet.
namespace mireza.Common.Utils { }
namespace mireza.Common.Configuration { }
namespace mireza.Common.Http { }
namespace mireza.Common.Services.Google { }
namespace PoweredBy.Common.Json { }
namespace mireza.Common.Logging { }
namespace mireza.Common.Security { }
namespace mireza.Common.XmlHelpers { }
namespace mireza.Common.Serialization.Enums { }
namespace mireza.Common.Common { }
