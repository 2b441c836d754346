namespace PokayokeToolsSettings.Product
{
    /// <summary>
    /// 
    /// </summary>
    public enum ProductType
    {
        /// <summary>
        /// 
        /// </summary>
        NotDefined = -1,
        /// <summary>
        /// 
        /// </summary>
        None,
        /// <summary>
        /// 
        /// </summary>
        TW870REXL,
        /// <summary>
        /// 
        /// </summary>
        TW870R,
        /// <summary>
        /// 
        /// </summary>
        TW870REXP
    }
}
