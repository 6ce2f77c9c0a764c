/*
 * Defines a flat record of one security's lookup fields with no logic or validation; every member
 * is a public auto-property that keeps its type's default until it is set.
 */
namespace RestBL.Common
{
    public class LookupData
    {
        public string sDerivitiveDesc { get; set; }
        public string sSecurityDesc { get; set; }
        public int nRegularLot { get; set; }
        public int nMarketSegmentId { get; set; }
        public int nInstrumentType { get; set; }
        public int nPriceBdAttribute { get; set; }
        /// <summary>
        /// Held as an int, while nExpiryDate1 and nExpiryDate2 further down are strings.
        /// </summary>
        public int nExpiryDate { get; set; }
        public string sInstrumentName { get; set; }
        public string sOptionType { get; set; }
        public string sSymbol { get; set; }
        public int DecimalLocator { get; set; }
        public int nFIILimit { get; set; }
        public int nNRILimit { get; set; }
        public int nPriceTick { get; set; }
        public string sSeries { get; set; }
        /// <summary>
        /// The strike price is held as a string, unlike most n-prefixed members, so callers must
        /// parse it before doing any arithmetic.
        /// </summary>
        public string nStrikePrice { get; set; }
        public int nAssetToken { get; set; }
        public int nToken { get; set; }
        public int nSPOS { get; set; }
        public int nPOS { get; set; }
        public int nSpread { get; set; }
        public string sISINCode { get; set; }
        public string sGlobalNormalFlag { get; set; }
        /// <summary>
        /// This member and nExpiryDate2 are strings too, despite their n prefix.
        /// </summary>
        public string nExpiryDate1 { get; set; }
        public string nStrikePrice1 { get; set; }
        public string nExpiryDate2 { get; set; }
        public int nFIIFlag { get; set; }
        public int nMarginTypeIndicator { get; set; }
        public int nAVMBuyMargin { get; set; }
        public int nAVMSellMargin { get; set; }
        public int nPriceNum { get; set; }
        public int nPriceDen { get; set; }
        public int nIsAsset { get; set; }
        public int nIntrinsicValue { get; set; }
        public int nIsIndex { get; set; }
        public int nFOExists { get; set; }

        public int nCoCode { get; set; }
        public int nSectorCode { get; set; }
        public int nOtherExchToken { get; set; }
        
        public string sSector { get; set; }
        public int nExpiryMonth { get; set; }
        public int nIsSIP { get; set; }
        
    }
}
