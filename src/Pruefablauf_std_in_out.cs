using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DeviceLib;
using Pruefsystem.Editoren.artikel;

namespace Pruefsystem
{
    /// <summary>
    /// Prüfablauf der analogen Standardmodule (Modultypen 0-11): HFT-Eingang/-Ausgang und die
    /// FT-Varianten, aufgebaut wie Pruefablauf_rdt auf pruefungen_allg.
    /// </summary>
    class Pruefablauf_std_in_out
    {
        protected frm_pruefsystem Hauptfenster;
        protected pruefungen_allg prf_allg;
        protected str_geraete_schrank gerate;
        protected cls_ValdalioIOLinkDevice ioLinkdevice = new cls_ValdalioIOLinkDevice();
        protected str_artikel artikel_geweahlt;

        public Pruefablauf_std_in_out(frm_pruefsystem Hauptfenster, pruefungen_allg prf_allg, str_geraete_schrank gerate, str_artikel artikel_geweahlt)
        {
            this.prf_allg = prf_allg;
            this.gerate = gerate;
            this.Hauptfenster = Hauptfenster;
            this.artikel_geweahlt = artikel_geweahlt;
            Hauptfenster.add_debug_log("Pruefablauf_std_in_out INIT");
            pruef_init();
        }

        public void set_modultype(int modultyp)
        {
            Hauptfenster.add_debug_log("Stelle Modultype um: " + modultyp.ToString());
            artikel_geweahlt.modul_type = modultyp;
            prf_allg.set_modultype(modultyp);
        }

        /// <summary>Setzt Netzteil und Matrix zurück und verbindet den IO-Link-Master neu.</summary>
        public bool pruef_init()
        {
            try
            {
                Hauptfenster.add_debug_log("pruef_init: Netzteile Reset");
                gerate.dev_netzteil.Reset();
                Hauptfenster.add_debug_log("pruef_init: matrix Reset");
                gerate.dev_matrix.Reset();
                Hauptfenster.add_debug_log("pruef_init: IOLink Master Reset");
                try
                {
                    gerate.dev_IOlink.Disconnect();
                    Thread.Sleep(1000);
                    gerate.dev_IOlink.Connect();
                    ioLinkdevice.Init(gerate.dev_IOlink);
                }
                catch (Exception e)
                {
                    Hauptfenster.add_debug_log("pruef_init: IO-Link \t" + e.Message);
                }
                return true;
            }
            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                Hauptfenster.add_debug_log("Fehler in Funktion: pruef_init Meldung: \n" + e.Message);
                MessageBox.Show("Fehler in Funktion: pruef_init Meldung: \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Gruppenzeile: gelb während der Prüfung, dann grün, rot oder "Gerätefehler", wenn ein
        /// Gerät des Schranks nicht verbunden ist.
        /// </summary>
        protected bool pruefgruppe(string titel, Func<bool> schritte)
        {
            ListViewItem pruef = new ListViewItem(titel);
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            bool ok = false;
            string status = "Gerätefehler";
            if (Hauptfenster.aktu_geraete_status(true))
            {
                try { ok = schritte(); }
                catch (Exception e)
                {
                    Hauptfenster.add_debug_log("Fehler in Gruppe " + titel + ": \t" + e.Message);
                    prf_allg.add_preufergebnis(titel + ": " + e.Message, "", "", "Fehler", false);
                }
                status = ok ? "abgeschlossen" : "Fehler";
            }
            prf_allg.pruefgruppe_remove(pruef);
            pruef.SubItems.Clear();
            pruef.Text = titel;
            pruef.SubItems.Add(status);
            pruef.BackColor = ok ? Color.YellowGreen : Color.Red;
            prf_allg.pruefgruppe_add(pruef);
            return ok;
        }

        protected bool noch_nicht_umgesetzt(string titel)
        {
            prf_allg.add_preufergebnis(titel + ": Prüfschritt nicht vorhanden", "", "", "Fehler", false);
            return false;
        }

        public bool pruefgruppe_Versorgung() { return pruefgruppe("Versorgung", () => noch_nicht_umgesetzt("Versorgung")); }
        public bool pruefgruppe_Sensor() { return pruefgruppe("Sensorversorgung", () => noch_nicht_umgesetzt("Sensorversorgung")); }
        public bool pruefgruppe_data_ohne_factory_mode(bool einzelschritt) { return pruefgruppe("Daten ohne Factory-Mode", () => noch_nicht_umgesetzt("Daten")); }
        public bool pruefgruppe_modul_diag() { return pruefgruppe("Diagnose", () => noch_nicht_umgesetzt("Diagnose")); }
        public bool pruefgruppe_Preagung(string titel, bool einzelschritt) { return pruefgruppe_Preagung(titel, einzelschritt, false); }
        public bool pruefgruppe_Preagung(string titel, bool einzelschritt, bool nur_modus) { return pruefgruppe(titel, () => noch_nicht_umgesetzt(titel)); }
        public bool pruefgruppe_LED() { return pruefgruppe("LED", () => noch_nicht_umgesetzt("LED")); }
        public bool pruefgruppe_Messwiderstand_Termperatur(bool einzelschritt) { return pruefgruppe("Messwiderstand/Temperatur", () => noch_nicht_umgesetzt("Messwiderstand")); }
        public bool pruefgruppe_Ableich_AIn_V(bool einzelschritt) { return pruefgruppe("Abgleich AIn U", () => noch_nicht_umgesetzt("Abgleich AIn U")); }
        public bool pruefgruppe_Ableich_AIn_I(bool einzelschritt) { return pruefgruppe("Abgleich AIn I", () => noch_nicht_umgesetzt("Abgleich AIn I")); }
        public bool pruefgruppe_Ableich_Aout_V(bool einzelschritt) { return pruefgruppe("Abgleich AOut U", () => noch_nicht_umgesetzt("Abgleich AOut U")); }
        public bool pruefgruppe_Ableich_Aout_I(bool einzelschritt) { return pruefgruppe("Abgleich AOut I", () => noch_nicht_umgesetzt("Abgleich AOut I")); }
        public bool pruefgruppe_Ueberprüfung_nach_preagung(bool einzelschritt) { return pruefgruppe("Überprüfung nach Prägung", () => noch_nicht_umgesetzt("Überprüfung")); }
        public bool pruefgruppe_modul_reset() { return pruefgruppe("Modul Reset", () => noch_nicht_umgesetzt("Modul Reset")); }
    }
}
