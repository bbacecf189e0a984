/*
 * Collects article number, order number and quantity for a test order, then checks them before
 * writing them into the main window. The module type is the index of the first article list in the
 * main window that contains the number. The article data comes from artikel.shsw, which is read
 * again on each confirm. The required adapter follows from the module type and is compared with
 * the upper adapter and, unless ignored, the lower adapter. Only when every check passes does
 * uebernehmen change the main window; otherwise it returns a message and the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pruefsystem.Editoren.artikel;

namespace Pruefsystem
{
    /// <summary>
    /// Auftragserfassung: Artikelnummer, Auftragsnummer und Menge, wie die Konfiguration es
    /// vorgibt. Der Modultyp kommt aus den Artikelnummer-Listen der config.shsw (Zeilen 24-46),
    /// die Artikeldaten aus artikel.shsw. Ein unbekannter Artikel oder einer, der nicht zum
    /// Adapter passt (27 HFT, 28 FT), wird abgewiesen, außer der Adapter wird ignoriert.
    /// </summary>
    public class frm_erfassung : Form
    {
        /// <summary>
        /// The file name is appended to config_dir without a separator, so config_dir must already
        /// end with one.
        /// </summary>
        public const string artikel_datei = "artikel.shsw";
        // Modultypen, die im HFT-Adapter (27) geprüft werden; alle anderen im FT-Adapter (28).
        static readonly int[] hft_typen = { 0, 1, 15, 16, 17, 18, 20 };

        private readonly frm_pruefsystem frm;
        private readonly int adapter_OT;
        private readonly int adapter_UT;
        private ComboBox cmb_artikel;
        private TextBox txt_auftrag;
        private TextBox txt_menge;

        public frm_erfassung(frm_pruefsystem frm, int adapter_OT, int adapter_UT)
        {
            this.frm = frm;
            this.adapter_OT = adapter_OT;
            this.adapter_UT = adapter_UT;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Label lbl_artikel = new Label { Text = "Artikelnummer:", Location = new Point(12, 18), AutoSize = true };
            cmb_artikel = new ComboBox { Location = new Point(130, 15), Width = 240, DropDownStyle = frm.artikelnummer ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList };
            Label lbl_auftrag = new Label { Text = "Auftragsnummer:", Location = new Point(12, 53), AutoSize = true, Visible = frm.auftragsnummer };
            txt_auftrag = new TextBox { Location = new Point(130, 50), Width = 240, Visible = frm.auftragsnummer };
            Label lbl_menge = new Label { Text = "Menge:", Location = new Point(12, 88), AutoSize = true, Visible = frm.mengen_eingabe };
            txt_menge = new TextBox { Location = new Point(130, 85), Width = 100, Visible = frm.mengen_eingabe };
            Button btn_ok = new Button { Text = "OK", Location = new Point(204, 125) };
            Button btn_abbrechen = new Button { Text = "Abbrechen", Location = new Point(285, 125), DialogResult = DialogResult.Cancel };
            btn_ok.Click += btn_ok_Click;
            if (frm.artikelnummer_auto) cmb_artikel.KeyDown += scan_weiter;
            if (frm.auftragsnummer_auto) txt_auftrag.KeyDown += scan_weiter;
            Controls.AddRange(new Control[] { lbl_artikel, cmb_artikel, lbl_auftrag, txt_auftrag, lbl_menge, txt_menge, btn_ok, btn_abbrechen });
            Text = "Auftrag erfassen";
            ClientSize = new Size(384, 165);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            AcceptButton = btn_ok;
            CancelButton = btn_abbrechen;
            try { cmb_artikel.Items.AddRange(lade_artikel(frm.config_dir).Keys.ToArray()); }
            catch (IOException) { }
        }

        /// <summary>Scanner-Betrieb: Enter springt ins nächste Feld statt den Dialog zu bestätigen.</summary>
        private void scan_weiter(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            // Enter moves from the article number to the order number if it is visible, otherwise
            // to the quantity. From the order number it moves to the quantity. With no visible
            // target the key is left unhandled.
            Control naechstes = sender == cmb_artikel && txt_auftrag.Visible ? txt_auftrag : (Control)(txt_menge.Visible ? txt_menge : null);
            if (naechstes == null || naechstes == sender) return;
            e.SuppressKeyPress = true;
            e.Handled = true;
            naechstes.Focus();
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Hidden fields get defaults: a yyyyMMdd_HHmmss timestamp as order number and 9999 as
            // quantity. btn_ok has no DialogResult, so the dialog closes only when uebernehmen
            // returns null.
            string fehler = uebernehmen(cmb_artikel.Text.Trim(), txt_auftrag.Visible ? txt_auftrag.Text.Trim() : DateTime.Now.ToString("yyyyMMdd_HHmmss"), txt_menge.Visible ? txt_menge.Text.Trim() : "9999");
            if (fehler != null)
            {
                MessageBox.Show(fehler, "Auftrag erfassen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>Prüft die Eingaben und trägt den Auftrag ins Hauptfenster ein; sonst die Fehlermeldung.</summary>
        public string uebernehmen(string artikelnummer, string auftragsnummer, string menge)
        {
            int anzahl;
            if (artikelnummer == "") return "Bitte eine Artikelnummer eingeben.";
            if (auftragsnummer == "") return "Bitte eine Auftragsnummer eingeben.";
            // The quantity must parse and lie from 1 to 32767. For example, "0", "40000" and "abc"
            // are all rejected.
            if (!int.TryParse(menge, out anzahl) || anzahl < 1 || anzahl > short.MaxValue) return "Bitte eine gültige Menge eingeben.";
            // The module type is resolved before the file is read, so an article missing from
            // every list is rejected without touching the file.
            int modul_typ = modul_typ_von_artikel(frm, artikelnummer);
            if (modul_typ < 0) return "Artikel " + artikelnummer + " ist keinem Modultyp zugeordnet.";
            str_artikel artikel;
            Dictionary<string, str_artikel> alle;
            // Any failure while loading the file becomes a message, including parse errors from
            // hex or lines with too few fields.
            try { alle = lade_artikel(frm.config_dir); }
            catch (Exception ex) { return "Artikeldatei kann nicht gelesen werden: " + ex.Message; }
            if (!alle.TryGetValue(artikelnummer, out artikel)) return "Artikel " + artikelnummer + " ist nicht in der Artikeldatei.";
            if (!frm.artikelnummer_ignor_adapter)
            {
                // Example: an article found only in list_ft_aout_multi has index 2, which is not
                // an HFT type, so soll is 28. With adapter_OT 27 the article is rejected and the
                // user is asked for the FT adapter.
                int soll = hft_typen.Contains(modul_typ) ? 27 : 28;
                if (adapter_OT != soll || (!frm.ignor_Adapter_UT && adapter_UT != soll))
                    return "Artikel " + artikelnummer + " (" + frm.get_modul_name(modul_typ) + ") passt nicht zum Prüfadapter.\nBitte den " + (soll == 27 ? "HFT" : "FT") + "-Adapter einsetzen.";
            }
            // The main window is written only after every check has passed, so a rejected input
            // leaves its order fields unchanged.
            artikel.modul_type = modul_typ;
            frm.artikelgewaehlt = artikel;
            frm.modul_typ = modul_typ;
            frm.lbl_Artikelnummer.Text = artikelnummer;
            frm.lbl_Auftragsnummer.Text = auftragsnummer;
            frm.lbl_menge.Text = anzahl.ToString();
            return null;
        }

        /// <summary>Modultyp (Global.typ) eines Artikels aus den Listen der config.shsw, -1 wenn unbekannt.</summary>
        public static int modul_typ_von_artikel(frm_pruefsystem frm, string artikelnummer)
        {
            // The position in this array is the module type, so reordering the lists changes every
            // type number. An article in several lists takes the lowest index.
            List<string>[] listen =
            {
                frm.lst_hft_ain_multi, frm.lst_hft_aout_multi,
                frm.list_ft_aout_multi, frm.list_ft_aout_0_10, frm.list_ft_aout_10_10, frm.list_ft_aout_0_20, frm.list_ft_aout_4_20,
                frm.list_ft_ain_multi, frm.list_ft_ain_0_10, frm.list_ft_ain_10_10, frm.list_ft_ain_0_20, frm.list_ft_ain_4_20,
                frm.list_ft_aout_multi_SCIL, frm.list_ft_ain_multi_SCIL, frm.list_ft_ain_multi_sw,
                frm.list_hft_aout_multi_SCIL, frm.list_hft_ain_multi_SCIL, frm.list_hft_ain_multi_sw,
                frm.list_hft_ain_rdt, frm.list_ft_ain_rdt, frm.list_hft_ain_th, frm.list_ft_ain_th
            };
            for (int i = 0; i < listen.Length; i++)
                if (listen[i].Contains(artikelnummer)) return i;
            return -1;
        }

        /// <summary>
        /// artikel.shsw: Kopfzeile, dann je Artikel
        /// Artikelnummer;DeviceType;DeviceID;VendorID;VendorID schreiben;VendorName;VendorText;
        /// ProduktName;ProduktID;ProduktText;HardwareRevision;SpecificTag (Bytes hex, mit '-' getrennt).
        /// </summary>
        public static Dictionary<string, str_artikel> lade_artikel(string config_dir)
        {
            Dictionary<string, str_artikel> alle = new Dictionary<string, str_artikel>();
            // The first line is the header and is skipped, as are blank lines. If an article
            // number appears twice, the later line overwrites the earlier one.
            foreach (string zeile in File.ReadAllLines(config_dir + artikel_datei).Skip(1))
            {
                if (zeile.Trim() == "") continue;
                // Each line needs at least twelve semicolon-separated fields. Only "true" in field
                // 4 sets modul_wrt_VendorID.
                string[] s = zeile.Split(';');
                alle[s[0]] = new str_artikel
                {
                    modul_DeviceType = hex(s[1]),
                    modul_DeviceID = hex(s[2]),
                    modul_VendorID = hex(s[3]),
                    modul_wrt_VendorID = s[4] == "true",
                    modul_VendorName = s[5],
                    modul_VendorText = s[6],
                    modul_ProduktName = s[7],
                    modul_ProduktID = s[8],
                    modul_ProduktText = s[9],
                    modul_HardwareRevision = s[10],
                    modul_SpecificTag = s[11]
                };
            }
            return alle;
        }

        public static byte[] hex(string text)
        {
            // Splits on '-' or space and parses each part as base 16. For example, "0A-1B" gives
            // {0x0A, 0x1B}. An empty field gives an empty array, and a non-hex part throws
            // FormatException.
            return text.Split(new[] { '-', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray();
        }
    }
}
