namespace Pruefsystem
{
    /// <summary>Zustand des Prüfschranks: Adaptercodierung und Sicherheitskreise.</summary>
    public class str_schrank
    {
        /// <summary>
        /// Each adapter value is held twice, once per side (OT and UT), as a text and as a type
        /// number.
        /// </summary>
        public string adapter_bin_OT;
        public string adapter_bin_UT;
        public int adapter_typ_OT;
        public int adapter_typ_UT;
        public bool check_pruefadapter;
        /// <summary>
        /// These flags hold cabinet states only; nothing in this class derives or combines them.
        /// </summary>
        public bool notaus;
        public bool lichtvorhang_unterbrochen;
        public bool FI_vor_Nothalt;
        public bool F_vor_Nothalt;
        public bool FI_nach_Nothalt;
        public bool F_nach_Nothalt;
        public bool F_24Volt;
        public bool F_Mico;
    }
}
