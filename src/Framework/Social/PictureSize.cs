namespace Framework.Social
{
    /// <summary>
    /// Profile picture sizes as the picture request names them.
    /// </summary>
    public enum PictureSize
    {
        small,
        normal
    }
}
