using System;

namespace DialogueSystem
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Any unhandled exception, including one raised in the constructor, ends the game with
            // its full text shown in a message box.
            try {
                using (Game1 game = new Game1(args)) {
                    game.Run();
                }
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }
    }
}
