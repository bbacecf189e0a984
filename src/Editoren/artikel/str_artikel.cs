namespace Pruefsystem.Editoren.artikel
{
    /// <summary>
    /// Daten des gewählten Artikels. Eine Klasse, damit Hauptfenster und Prüfabläufe dieselbe
    /// Instanz teilen (set_modultype ändert den Typ für alle).
    /// </summary>
    public class str_artikel
    {
        public int modul_type = -1;
        public byte[] modul_DeviceType = new byte[1];
        public byte[] modul_DeviceID = new byte[3];
        public byte[] modul_VendorID = new byte[2];
        public bool modul_wrt_VendorID = false;
        public string modul_VendorName = "";
        public string modul_VendorText = "";
        public string modul_ProduktName = "";
        public string modul_ProduktID = "";
        public string modul_ProduktText = "";
        public string modul_HardwareRevision = "";
        public string modul_SpecificTag = "";
    }
}
