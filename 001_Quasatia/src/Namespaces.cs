// The game's own namespaces that its files name only in using lines.
namespace Classes
{
}

namespace CommandConsole
{
}

namespace Particles
{
}

namespace Scripting
{
}

namespace Quasatia.Helpers
{
}

namespace Quasatia.DialogPipeline
{
}

namespace Quasatia.Library
{
}

namespace Quasatia.Network.Data.Character
{
}

namespace Quasatia.Network.Data.Weapon
{
}

namespace Quasatia.Properties
{
}
