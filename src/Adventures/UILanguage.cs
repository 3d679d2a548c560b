namespace Adventures
{
    /// <summary>
    /// Languages that can be used in the game UI
    /// </summary>
    public enum UILanguage
    {
        /// <summary>English interface.</summary>
        English,
    }
}
