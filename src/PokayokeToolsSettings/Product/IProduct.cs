namespace PokayokeToolsSettings.Product
{
    /// <summary>
    /// 
    /// </summary>
    public interface IProduct
    {
        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        ProductType ProductType { get; }
        /// <summary>
        /// 
        /// </summary>
        string ProductTypeString { get; }
        /// <summary>
        /// 
        /// </summary>
        string BaseProductTypeString { get; }
        /// <summary>
        /// 
        /// </summary>
        string SerialNo { get; }
        /// <summary>
        /// 
        /// </summary>
        string Version { get; }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        bool IsSame(IProduct product);
    }
}
