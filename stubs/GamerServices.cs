// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices, which MonoGame 3.8.3 no longer has.
// Only the members the game calls. Guide.IsTrialMode stands in for the store's purchase state: it
// answers trial (unpaid), and only a test's own call may change that.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("MegaRunner.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        public static bool IsTrialMode { get; internal set; } = true;

        public static bool IsVisible
        {
            get { return false; }
        }

        // Shows the message the plainest way, on the console, and completes at once.
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text + " [" + string.Join(", ", buttons) + "]");
            IAsyncResult result = Task.FromResult<object>(state);
            if (callback != null)
                callback(result);
            return result;
        }
    }
}
