/*
 * Shared settings: default GED root and logo paths, the 0 and -1 result codes also used as exit
 * codes, the connection string read from DRAWLOGO_CONNECTION_STRING with a built-in fallback, and
 * default JPEG quality 80.
 */
namespace DrawLogo.Library
{
    public class Constants
    {
        public const string GED = @"\\ged-server.example\j$\ged\";
        public const string LOGO_VO = GED + "logos\\Tatouage-VO.png";
        public const string LOGO_LLD = GED + "logos\\Tatouage-LLD.png";

        public const int ERROR_CODE = -1;
        public const int SUCCES_CODE = 0;

        public static readonly string CONNECTION_STRING = System.Environment.GetEnvironmentVariable("DRAWLOGO_CONNECTION_STRING") ?? "Data Source=db-server.example;Initial Catalog=Documents;User ID=sa;Password=<password>;Persist Security Info = True;MultipleActiveResultSets=True";
        public const int RETOUR_SIZE = 4000;

        public const string LOGFILE = "";

        public const long QUALITE = 80;
    }
}
