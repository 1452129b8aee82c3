// Stand-in for the Aga.Controls tree view library: only its namespace Aga.Controls.Tree, which 010 imports
// without using any of its types.
namespace Aga.Controls.Tree
{
    internal static class TreeModel
    {
    }
}
