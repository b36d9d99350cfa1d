// Namespaces that the writer's files import and take nothing from.
namespace TORTEZA.SysFile { }
namespace TORTEZA.Writer.IWriter { }
namespace TORTEZA.Writer.SysMessagingItems { }
