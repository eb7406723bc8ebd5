public static class Utilities
{
    // File name under which a sprite is stored in the sprite pool and on disk.
    public static string GetFullSpriteFileName(string spriteName)
    {
        return spriteName + ".png";
    }
}
