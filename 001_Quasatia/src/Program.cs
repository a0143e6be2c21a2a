/*
 * Creates the Start game from the command-line arguments, runs it until it ends, then disposes it.
 */
namespace Quasatia
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (Start game = new Start(args))
                game.Run();
        }
    }
}
