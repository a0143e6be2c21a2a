// Stand-ins for outside libraries that the game names only in using lines (Lidgren's networking,
// TexturePolygonLib, XNA's GamerServices and Video, .NET Framework's web script serializer): each
// is an empty declaration, with TexturePolygon as the one type a field uses.
namespace Lidgren.Network
{
}

namespace TexturePolygonLib
{
    public class TexturePolygon
    {
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
}

namespace Microsoft.Xna.Framework.Video
{
}

namespace System.Web.Script.Serialization
{
}
