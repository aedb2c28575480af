namespace PSTCompress.ToolDetails
{
    public class CToolDetails
    {
        public CToolDetails()
        {
        }

        /// <summary>
        /// ToolTile is the only get-only member; the others are plain public static fields.
        /// </summary>
        public static string ToolTile { get; } = "PelteRio";

        public static int ToolId = 30;

        public static string ToolName = "PelteRio";

        /// <summary>
        /// ModuleId goes both into key activation and into the offline request entry, so both paths
        /// identify the module by this one value.
        /// </summary>
        public static int ModuleId = 30;

        public static string ModuleName = "PelteRio";

        /// <summary>
        /// Copyright
        /// </summary>
        public static string Copyright = "Copyright © 2026 Solrevo Private Limited.";

        /// <summary>
        /// Developer website
        /// </summary>
        public static string HomeLink = "https://solrevo.example";

        /// <summary>
        /// Developer sales email address
        /// </summary>
        public static string SalesLink = "sales@solrevo.example";

        /// <summary>
        /// Developer support email address
        /// </summary>
        public static string SupportLink = "support@solrevo.example";
        /// <summary>
        /// Product Buy now page
        /// </summary>
        public static string BuyNowLink = "https://solrevo.example/products/pst-compress/buy-online";

        /// <summary>
        /// Product page Link
        /// </summary>
        public static string HomeMainLink = "https://solrevo.example/products/pst-compress";

        /// <summary>
        /// Contact Us page
        /// </summary>
        public static string ContactLink = "https://solrevo.example/contactUs";
    }
}
