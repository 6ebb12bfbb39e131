// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net namespace, which MonoGame 3.8.3 no longer has.
// The game only names it in using lines and calls none of its members.
namespace Microsoft.Xna.Framework.Net
{
}
