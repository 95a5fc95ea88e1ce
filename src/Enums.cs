namespace DG.OBSARIX.Enums
{
    public enum MusicType
    {
        None,
        Melancholic,
        Ambient,
        Chamber
    }

    public enum SceneType
    {
        Menu,
        Dialogue,
        Ending
    }

    public enum SceneState
    {
        Loading,
        Playing
    }

    /// <summary>
    /// Tween ids, so a whole group of tweens can be killed at once.
    /// </summary>
    public enum Tweens
    {
        balloons,
        choices
    }
}
