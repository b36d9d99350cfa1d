// Namespaces this part's files import but take nothing from.
namespace MessagingHelper
{
}

namespace MessagingHelper.CrossCutting
{
}

namespace TORTEZA.MessagingHelper
{
}
