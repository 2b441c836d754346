/*
 * Holds a device's identity (type enum, type string, serial number and version), set once through
 * three constructors that all lead into the four-argument one. The type string is held two ways:
 * BaseProductTypeString is fixed at construction, while ProductTypeString is virtual, so a
 * subclass can report its own text and the base value stays readable. IsSame compares identity,
 * and ToString shows both strings side by side.
 */
using System;

namespace PokayokeToolsSettings.Product
{
    /// <summary>
    /// デバイスの基本情報
    /// </summary>
    public class ProductBase : IProduct
    {
        #region "Properties"

        /// <summary>
        /// 製品種類(enum)
        /// </summary>
        public ProductType ProductType { get; private set; }

        /// <summary>
        /// 製品種類を表す文字列
        /// </summary>
        public virtual string ProductTypeString
        {
            get
            {
                // Without an override the two type strings are identical, so ToString then prints
                // the same text twice.
                return BaseProductTypeString;
            }
        }

        /// <summary>
        /// 製品種類を表す文字列（継承クラスの情報を使用しない）
        /// </summary>
        public string BaseProductTypeString { get; private set; }

        /// <summary>
        /// シリアル番号
        /// </summary>
        public string SerialNo { get; private set; }

        /// <summary>
        /// バージョン
        /// </summary>
        public string Version { get; protected set; }
        #endregion

        #region "Constructor"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProductBase() : this(ProductType.NotDefined, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="productType">製品種類（enum）</param>
        /// <param name="baseProductTypeString">検査機/治具を表す文字列（継承クラスの情報を使用しない）</param>
        /// <param name="serialNo">シリアル番号</param>
        /// <param name="version">バージョン</param>
        public ProductBase(ProductType productType, string baseProductTypeString, string serialNo, string version)
        {
            this.ProductType = productType;
            this.BaseProductTypeString = baseProductTypeString;
            this.SerialNo = serialNo;
            // Only Version has a protected setter, so subclasses can change it after construction;
            // the other three keep the values given here.
            this.Version = version;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="product">デバイス情報</param>
        public ProductBase(IProduct product) : this(product.ProductType, product.BaseProductTypeString, product.SerialNo, product.Version)
        {
        }

        #endregion

        #region "Public method"

        /// <summary>
        /// 所持している情報が引数と同じかどうかを取得する
        /// </summary>
        /// <param name="product">比較対象</param>
        /// <returns>
        /// true 所持している情報と一致する場合<br/>
        /// false  所持している情報と異なる場合
        /// </returns>
        public virtual bool IsSame(IProduct product)
        {
            // Neither type string is compared, so products with equal type enum, serial and
            // version count as the same even when their type texts differ; strings compare by
            // value.
            return (this.ProductType == product.ProductType &&
                this.SerialNo == product.SerialNo &&
                this.Version == product.Version);
        }

        /// <summary>
        /// 製品情報を表す文字列
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Gives the form "Type[base](current) / serial / version", with the enum printed by
            // its name.
            return $"{this.ProductType}[{BaseProductTypeString}]({ProductTypeString}) / {SerialNo} / {Version}";
        }
        #endregion
    }
}
