namespace MayonakaMayoiga
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Run blocks until the game exits; using then frees its resources.
            using (var mmm = new Game1())
                mmm.Run();
        }
    }
}
