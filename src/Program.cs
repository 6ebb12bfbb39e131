namespace MegaRunner
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The game is disposed once Run returns.
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
