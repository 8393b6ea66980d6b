namespace Game.Screens
{
    /// <summary>
    /// Scene names of the screens that take their SceneName from this enum.
    /// </summary>
    public enum Scenes
    {
        Scr_LoadSaveScene,
        Scr_MailOffice
    }
}
