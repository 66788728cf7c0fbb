namespace MinoVan.Client.App
{
    /// <summary>
    /// App-wide constants. The licence keys are placeholders, not keys: no key is kept in code, so
    /// the Syncfusion and PDFTron licence checks stay in force.
    /// </summary>
    public static class Constants
    {
        public const string SyncfusionLicenseKey = "<syncfusion-license-key>";

        public const string PdfTronLicenseKey = "<pdftron-license-key>";

        /// <summary>
        /// Namespace of the XFDF that PDFTron exports (root element &lt;xfdf&gt;).
        /// </summary>
        public const string PdfTronXfdfNamespace = "http://ns.adobe.com/xfdf/";
    }
}
