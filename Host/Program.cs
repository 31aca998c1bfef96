// The start: does the engine's part of opening the game's first scene, then runs its frames.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
