// Stand-in for Pixelplacement's UI namespace (Surge): the game imports Pixelplacement.UI but calls none
// of it, so only the namespace exists here.
namespace Pixelplacement.UI
{
    public static class Namespace { }
}
