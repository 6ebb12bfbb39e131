// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage, which MonoGame 3.8.3 no longer has.
// Only the members the game calls: the selected device is this machine's own disk, always there.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return new StorageDevice();
        }
    }
}
