/*
 * One row of the CHARGER_GED_DOCUMENT_PHOTOS procedure; DbManager.CreateObject fills each property
 * from the column with the matching name, ignoring case.
 */
namespace DrawLogo.Data
{
    public class CHARGER_GED_DOCUMENT_PHOTOS_Data
    {
        public int? IdVO { get; set; }
        public string Immat { get; set; }
        public string CNT_ID { get; set; }
        public int? CNT_SEQ { get; set; }
        public string Nom { get; set; }
        public bool Direct { get; set; }
        public int? IdSousType { get; set; }
    }
}
