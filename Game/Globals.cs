/*
 * Names the game's code uses internally, grouped by kind.
 */
public static class Globals
{
    public static class InternalKeys
    {
        public static class SceneNames
        {
            /// <summary>
            /// The scene that builds a custom level from its imported file.
            /// </summary>
            public const string LevelImporter = "LevelImporter";
        }
    }
}
