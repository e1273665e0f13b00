/*
 * Creates the game object, runs it until Run returns, then disposes it.
 */
namespace MayonakaMayoiga
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var game = new Game1())
                game.Run();
        }
    }
}
