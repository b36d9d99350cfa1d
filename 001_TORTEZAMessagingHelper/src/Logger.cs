// MetaDataReader.cs imports the namespace Logger (its ExceptionLogger belongs to part 003) and takes nothing from it.
namespace Logger
{
}
