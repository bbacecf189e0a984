/*
 * Lets an operator drive each cabinet device by hand through the same str_geraete_schrank objects
 * the test runs use. The constructor builds one group per device from named text fields and
 * buttons. Each button's lambda reads its inputs by control name and returns a text answer.
 * ausfuehren runs that lambda, rejects parse errors with a message box, and writes every other
 * answer or exception to the debug log and the list.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Pruefsystem.Dialoge
{
    /// <summary>
    /// Testgeräte: jedes Gerät des Schranks von Hand bedienen, über dieselben Objekte, die die
    /// Prüfabläufe benutzen. Jede Antwort und jeder Gerätefehler erscheint in der Liste; eine
    /// Eingabe, die keine Zahl ist, wird mit einer Meldung abgewiesen.
    /// </summary>
    public class frm_test_devices : Form
    {
        private readonly frm_pruefsystem frm;
        /// <summary>
        /// Shared device cabinet, so every action here changes the real state of the same devices a
        /// running test uses.
        /// </summary>
        private readonly str_geraete_schrank geraete;
        private FlowLayoutPanel gruppen;
        private ListBox lst_antworten;

        public frm_test_devices(frm_pruefsystem frm, str_geraete_schrank geraete)
        {
            this.frm = frm;
            this.geraete = geraete;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            gruppen = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 560, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            lst_antworten = new ListBox { Name = "lst_antworten", Dock = DockStyle.Fill, HorizontalScrollbar = true };

            gruppe("Netzteil", feld("netzteil_kanal", "Kanal", "0"), feld("netzteil_spannung", "U [V]", "24"), feld("netzteil_strom", "I [A]", "0.5"),
                knopf("netzteil_setzen", "Setzen", () => { geraete.dev_netzteil.setSpannung(zahl("netzteil_spannung"), kanal()); geraete.dev_netzteil.setStrom(zahl("netzteil_strom"), kanal()); return "gesetzt"; }),
                knopf("netzteil_ein", "Ein", () => { geraete.dev_netzteil.PowerOn(kanal()); return "ein"; }),
                knopf("netzteil_aus", "Aus", () => { geraete.dev_netzteil.PowerOff(kanal()); return "aus"; }),
                knopf("netzteil_messen", "Strom messen", () => geraete.dev_netzteil.getStromGemessen(kanal()) + " A"));
            gruppe("Matrix", feld("matrix_y", "Y", "0"), feld("matrix_x", "X", "0"),
                knopf("matrix_schliessen", "Schließen", () => { geraete.dev_matrix.Set_Corsspoint(ganz("matrix_y"), ganz("matrix_x"), true); return "geschlossen"; }),
                knopf("matrix_oeffnen", "Öffnen", () => { geraete.dev_matrix.Set_Corsspoint(ganz("matrix_y"), ganz("matrix_x"), false); return "geöffnet"; }),
                knopf("matrix_reset", "Reset", () => { geraete.dev_matrix.Reset(); return "zurückgesetzt"; }));
            gruppe("Cube", feld("cube_eingang", "Eingang", "1"), knopf("cube_lesen", "Lesen", () => geraete.dev_cube.get_bit(ganz("cube_eingang")) ? "1" : "0"),
                feld("cube_ausgang", "Ausgang", "0"),
                knopf("cube_setzen", "Setzen", () => { geraete.dev_cube.Set_Bit(ganz("cube_ausgang"), true); return "gesetzt"; }),
                knopf("cube_loeschen", "Löschen", () => { geraete.dev_cube.Set_Bit(ganz("cube_ausgang"), false); return "gelöscht"; }));
            gruppe("Multimeter", knopf("multimeter_spannung", "Spannung messen", () => geraete.dev_multimerter.getSpannung() + " V"),
                knopf("multimeter_strom", "Strom messen", () => geraete.dev_multimerter.getStrom() + " A"));
            gruppe("Kalibrator", feld("kalibrator_wert", "Wert", "100"),
                knopf("kalibrator_ohm", "Ohm", () => { geraete.dev_kalibrator.setOhmAusgang(zahl("kalibrator_wert")); return "Ohm-Ausgang gesetzt"; }),
                knopf("kalibrator_volt", "Volt", () => { geraete.dev_kalibrator.setSpannungAusgang(zahl("kalibrator_wert")); return "Spannungsausgang gesetzt"; }),
                knopf("kalibrator_ein", "Ein", () => { geraete.dev_kalibrator.setOutputEnable(); return "Ausgang ein"; }),
                knopf("kalibrator_aus", "Aus", () => { geraete.dev_kalibrator.setOutputDisable(); return "Ausgang aus"; }));
            gruppe("IO-Link", feld("iolink_index", "Index (hex)", "10"), feld("iolink_subindex", "Sub", "0"), feld("iolink_daten", "Daten (hex)", ""),
                knopf("iolink_lesen", "Lesen", () =>
                {
                    byte[] daten = new byte[0];
                    geraete.dev_IOlink.ReadDeviceData(index(), ganz("iolink_subindex"), ref daten);
                    return BitConverter.ToString(daten);
                }),
                knopf("iolink_schreiben", "Schreiben", () => { geraete.dev_IOlink.WriteDeviceData(index(), ganz("iolink_subindex"), daten()); return "geschrieben"; }),
                knopf("iolink_prozessdaten", "Prozessdaten", () =>
                {
                    byte[] eingang = new byte[0];
                    geraete.dev_IOlink.ProcessData(wert("iolink_daten") == "" ? null : daten(), ref eingang);
                    return "Eingang " + BitConverter.ToString(eingang);
                }));
            gruppe("Kamera", feld("kamera_xml", "XML", frm.config_dir + "Led_aus_hft.xml", 380),
                knopf("kamera_pruefen", "Prüfen", () => geraete.dev_led.eyeVision_pruefung_xml(wert("kamera_xml")) ? (geraete.dev_led.erg_all ? "i.O." : "n.i.O.") : "Prüfung nicht ausgeführt"));

            Button btn_schliessen = new Button { Text = "Schließen", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { lst_antworten, gruppen, btn_schliessen });
            CancelButton = btn_schliessen;
            Text = "Testgeräte";
            ClientSize = new Size(980, 660);
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Wraps the controls in a 530x88 GroupBox with a flowing row. The box title later prefixes
        /// every answer from its buttons, for example "Netzteil Ein".
        /// </summary>
        private void gruppe(string titel, params Control[] inhalt)
        {
            GroupBox box = new GroupBox { Text = titel, Width = 530, Height = 88 };
            FlowLayoutPanel zeile = new FlowLayoutPanel { Dock = DockStyle.Fill };
            zeile.Controls.AddRange(inhalt);
            box.Controls.Add(zeile);
            gruppen.Controls.Add(box);
        }

        /// <summary>
        /// Returns a label and text box pair. The text box gets the given name, which wert later
        /// finds with Controls.Find, so names must be unique across the form.
        /// </summary>
        private Control feld(string name, string beschriftung, string vorgabe, int breite = 50)
        {
            FlowLayoutPanel paar = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0) };
            paar.Controls.Add(new Label { Text = beschriftung, AutoSize = true, Margin = new Padding(3, 7, 0, 0) });
            paar.Controls.Add(new TextBox { Name = name, Text = vorgabe, Width = breite });
            return paar;
        }

        private Button knopf(string name, string text, Func<string> aktion)
        {
            Button b = new Button { Name = "btn_" + name, Text = text, AutoSize = true };
            // b.Parent.Parent is resolved at click time. The button sits in gruppe's row panel
            // inside the GroupBox, so a knopf works only after being placed through gruppe.
            b.Click += (s, e) => ausfuehren(((GroupBox)b.Parent.Parent).Text + " " + text, aktion);
            return b;
        }

        /// <summary>Führt eine Geräteaktion aus und zeigt ihre Antwort oder den Fehler des Geräts.</summary>
        private void ausfuehren(string was, Func<string> aktion)
        {
            string antwort;
            try
            {
                // Format and overflow errors come from the input helpers and count as bad user
                // input. They produce only a message box, with no log or list entry.
                antwort = aktion();
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show("Ungültige Eingabe für \"" + was + "\": bitte Zahlen eingeben (IO-Link-Index und Daten hexadezimal).", "Testgeräte", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            catch (Exception ex)
            {
                // Any other exception, for example from a device, becomes the answer text so it is
                // logged and listed like a result.
                antwort = "Fehler: " + ex.Message;
            }
            frm.add_debug_log("Testgeräte: " + was + " -> " + antwort);
            lst_antworten.Items.Add(was + ": " + antwort);
            // Selecting the newest entry scrolls the list down to it.
            lst_antworten.SelectedIndex = lst_antworten.Items.Count - 1;
        }

        private string wert(string name)
        {
            // Searches all nested controls by name and takes the first match. An unknown name
            // throws IndexOutOfRangeException, which ausfuehren lists as "Fehler".
            return Controls.Find(name, true)[0].Text.Trim();
        }

        /// <summary>Eine Zahl, wie get_toleranz/get_paramter sie lesen ('.' wird zu ',').</summary>
        private double zahl(string name)
        {
            // Dots become commas before parsing with the current culture; for example "0.5"
            // becomes "0,5", which a German culture reads as 0.5.
            return double.Parse(wert(name).Replace('.', ','), NumberStyles.Any);
        }

        private int ganz(string name)
        {
            return int.Parse(wert(name));
        }

        private int kanal() { return ganz("netzteil_kanal"); }

        /// <summary>
        /// Parses hex, with an optional 0x prefix stripped; for example "10" gives 16 and "0x1A"
        /// gives 26.
        /// </summary>
        private int index() { return Convert.ToInt32(wert("iolink_index").Replace("0x", ""), 16); }

        private byte[] daten()
        {
            byte[] daten = frm_erfassung.hex(wert("iolink_daten"));
            // An empty field gives an empty array, which is turned into FormatException so
            // ausfuehren shows the input message. The process-data button passes null instead when
            // the field is empty.
            if (daten.Length == 0) throw new FormatException("keine Daten");
            return daten;
        }
    }
}
