/*
 * Supports the test sequences of a test station. It loads tolerance, re-adjustment and parameter
 * lines from config files chosen by the selected article's module type, judges measured values
 * against them and adds coloured result rows to two ListViews through Invoke. IO-Link writes
 * mostly go through write_io_link, which keeps at least 500 ms between successful writes via
 * last_write and reconnects the master after a failure. reset_device writes to the master directly
 * instead. Matrix crosspoint helpers switch relays and supply lines. After set_modultype, the new
 * type's files are only loaded once reinit_pruefung runs.
 */
using DeviceLib;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Pruefsystem.Global;

namespace Pruefsystem
{
    class pruefungen_allg
    {
        /// <summary>
        /// Holds the single test results. Each row that einzelpruefung_add adds in YellowGreen or
        /// Red also appends an entry to Hauptfenster.lst_ok_nio, so both lists are kept
        /// index-aligned.
        /// </summary>
        private ListView lst_pruefung;
        private ListView lst_gruppe;

        /// <summary>
        /// Lines of the tolerance file for the current module type. get_toleranz indexes it by test
        /// number, so the line order in the file is the numbering.
        /// </summary>
        private string[] toleranzen;
        private string[] parameter;
        /// <summary>
        /// Lines of the re-adjustment file. Only the input, output and switching branches of
        /// lade_toleranzen load one; the RTD and TH branches leave this field as it was.
        /// </summary>
        private string[] re_abgleich;
        /// <summary>
        /// When false, FindePraefix prints the raw number directly followed by the unit, with no
        /// scaling, no space and no rounding.
        /// </summary>
        private bool praefix;

        /// <summary>
        /// Time of the last successful IO-Link write. It starts at DateTime's default value, so the
        /// very first write never waits for the 500 ms spacing.
        /// </summary>
        private DateTime last_write;

        private frm_pruefsystem Hauptfenster;
        private Editoren.artikel.str_artikel artikel_gewaehlt;
        private str_geraete_schrank gerate;

        //--------------------------------------------------------------------------
        //--> Init
        //--------------------------------------------------------------------------
        public pruefungen_allg(frm_pruefsystem Hauptfenster, ListView lst_gruppe, ListView lst_pruefung, str_geraete_schrank gerate, bool praefix, Editoren.artikel.str_artikel artikel_gewaehlt)
        {
            // The references are stored before the files are loaded, because lade_toleranzen reads
            // artikel_gewaehlt.modul_type and Hauptfenster.config_dir.
            this.Hauptfenster = Hauptfenster;
            this.gerate = gerate;

            this.lst_pruefung = lst_pruefung;
            this.lst_gruppe = lst_gruppe;
            this.praefix = praefix;
            this.artikel_gewaehlt = artikel_gewaehlt;

            lade_toleranzen();
            lade_paramter();

            //--> reinit das listview damit neu geschrieben wird
            lst_gruppe.Invoke(new MethodInvoker(() => { lst_gruppe.Items.Clear(); }));
            // When Hauptfenster.only_testmodus_test is set, the existing result rows are kept.
            // reinit_pruefung, by contrast, always clears both lists. Invoke blocks until the UI
            // thread has run the clear.
            lst_pruefung.Invoke(new MethodInvoker(() => { if (!Hauptfenster.only_testmodus_test) lst_pruefung.Items.Clear(); }));

            //--> last write init
            last_write = new DateTime();
        }

        //--------------------------------------------------------------------------
        //--> Steurung Kontrolll-Tabs
        //--------------------------------------------------------------------------
        #region "-->> Steurung Kontrolll-Tabs" 
        public void set_modultype(int modultyp)
        {
            // Only the stored type changes here. The tolerance files are picked from modul_type
            // inside lade_toleranzen, so they follow the new type only after reinit_pruefung runs.
            // schreibe_moduldaten_allg also reads this type to decide on the TH and RTD adjustment
            // writes.
            Hauptfenster.add_debug_log("Stelle Modultype um: \t" + modultyp.ToString());
            artikel_gewaehlt.modul_type = modultyp;
        }

        public void einzelpruefung_add(ListViewItem item)
        {
            // Marshals onto the UI thread that owns lst_pruefung. Invoke waits, so the row exists
            // when this returns. lst_ok_nio gets "1" for a YellowGreen row and "0" for a Red one.
            // A row in any other colour adds nothing there, and that would shift the index match
            // that einzelpruefung_remove depends on.
            lst_pruefung.Invoke(new MethodInvoker(() =>
            {
                lst_pruefung.Items.Add(item);
                lst_pruefung.EnsureVisible(lst_pruefung.Items.Count - 1);

                if (item.BackColor == Color.YellowGreen)
                    Hauptfenster.lst_ok_nio.Items.Add("1");

                if (item.BackColor == Color.Red)
                    Hauptfenster.lst_ok_nio.Items.Add("0");
            }));
        }

        /// <summary>
        /// Subitems 1 and 2 (min and max) change only while debug_infos is on, but subitem 3 is
        /// always written. The item must therefore already hold three subitems besides its text.
        /// </summary>
        public void einzelpruefung_update(ListViewItem item, String text, String SubItems_1, String SubItems_2, String SubItems_3)
        {
            lst_pruefung.Invoke(new MethodInvoker(() =>
            {
                item.Text = text;

                if (Hauptfenster.debug_infos)
                {
                    item.SubItems[1].Text = SubItems_1;
                    item.SubItems[2].Text = SubItems_2;
                }

                item.SubItems[3].Text = SubItems_3;
            }));
        }

        /// <summary>
        /// Adds a row with literal texts and a given verdict, for steps such as data writes that
        /// have no tolerance line. true gives a YellowGreen row, false a Red one, and both feed
        /// lst_ok_nio.
        /// </summary>
        public void add_pruefergebnis(String text, String min, String max, String ist, bool status)
        {
            Hauptfenster.add_debug_log("Add Pruefergebniss: \t" + text + " - Min: " + min + " - Max: " + max + " - Ist: " + ist + " - Bewertung: " + status.ToString());

            ListViewItem item = new ListViewItem();
            item.Text = text;
            item.SubItems.Add(min);
            item.SubItems.Add(max);
            item.SubItems.Add(ist);

            if (status)
                item.BackColor = Color.YellowGreen;
            else
                item.BackColor = Color.Red;

            einzelpruefung_add(item);
        }

        public void pruefgruppe_add(ListViewItem item)
        {
            // Group rows have no counterpart in lst_ok_nio. The list scrolls so that the new row
            // is visible.
            lst_gruppe.Invoke(new MethodInvoker(() =>
            {
                lst_gruppe.Items.Add(item);
                lst_gruppe.EnsureVisible(lst_gruppe.Items.Count - 1);
            }));
        }

        private void einzelpruefung_remove(ListViewItem item)
        {
            lst_pruefung.Invoke(new MethodInvoker(() =>
              {
                  // The row's position in lst_pruefung is used to remove the entry at the same
                  // position in lst_ok_nio. This only matches while every row was added through
                  // einzelpruefung_add as YellowGreen or Red. A row in another colour leaves
                  // lst_ok_nio untouched.
                  int idx = lst_pruefung.Items.IndexOf(item);

                  if (item.BackColor == Color.YellowGreen)
                      Hauptfenster.lst_ok_nio.Items.RemoveAt(idx);

                  if (item.BackColor == Color.Red)
                      Hauptfenster.lst_ok_nio.Items.RemoveAt(idx);

                  lst_pruefung.Items.Remove(item);
              }));
        }

        public void pruefgruppe_remove(ListViewItem item)
        {
            lst_gruppe.Invoke(new MethodInvoker(() =>
            {
                lst_gruppe.Items.Remove(item);
            }));
        }

        /// <summary>
        /// A boolean is judged as 1 or 0 against the tolerance line. A line with min 1 and max 1
        /// passes only true; a line with min 0 and max 1 passes either value.
        /// </summary>
        public bool add_pruefergebnis(int tol_nr, bool ist, String praefix)
        {
            int wert = 0;

            if (ist)
                wert = 1;

            return add_pruefergebnis(tol_nr, wert, praefix);
        }

        /// <summary>
        /// Re-adjustment number 0 means the re-adjustment window is not checked at all.
        /// </summary>
        public bool add_pruefergebnis(int tol_nr, double ist, String praefix)
        {
            return add_pruefergebnis(tol_nr, ist, praefix, 0);
        }

        /// <summary>
        /// Returns true when ist lies inside the tolerance line's range, bounds included. It also
        /// returns true when Hauptfenster.ignore_error is set, although a Red row is still added in
        /// that case.
        /// </summary>
        public bool add_pruefergebnis(int tol_nr, double ist, String praefix, int re_abgleich_nr)
        {
            Tuple<String, double, double, int> toleranz = get_toleranz(tol_nr);

            ListViewItem item = new ListViewItem();
            double min = toleranz.Item2;
            double max = toleranz.Item3;

            item.Text = toleranz.Item1;

            // The praefix argument is handed to FindePraefix as the unit text, so min, max and the
            // measured value all appear with the same unit and their own SI prefix.
            item.SubItems.Add(FindePraefix(min, praefix).ToString());
            item.SubItems.Add(FindePraefix(max, praefix).ToString());
            item.SubItems.Add(FindePraefix(ist, praefix).ToString());

            Hauptfenster.add_debug_log("RAW-Werte: \tText: " + item.Text + "Min: " + min.ToString() + " Max: " + max.ToString() + " Ist: " + ist.ToString());
            Hauptfenster.add_debug_log("FindePraefix Runde für Eintrag in Liste:\t Min: " + FindePraefix(min, praefix).ToString() + " Max: " + FindePraefix(max, praefix).ToString() + " Ist: " + FindePraefix(ist, praefix).ToString());
            // hold_pruef runs before the verdict. In single-step mode the dialog therefore shows
            // the value while its result row is not yet listed.
            hold_pruef(item.Text, FindePraefix(ist, praefix).ToString());

            bool re_abgleich_erforderlich = false;

            //--> starte reabgleich prüfung wenn 
            if (re_abgleich_nr != 0)
            {
                Tuple<String, double, double, int> reabgleich = get_reabgleich(re_abgleich_nr);

                Hauptfenster.add_debug_log("Abgleich RAW-Werte: \t Min: " + reabgleich.Item2.ToString() + " Max: " + reabgleich.Item3.ToString() + " Ist: " + ist.ToString());

                // The re-adjustment line defines a second window, bounds included. Example:
                // tolerance 4.9 to 5.1, re-adjustment 4.5 to 4.9 and ist 4.7 give a Red row, set
                // Hauptfenster.re_abgleich and return false.
                if (ist >= reabgleich.Item2 && ist <= reabgleich.Item3)
                {
                    Hauptfenster.add_debug_log("Abgleich angefordert!");
                    re_abgleich_erforderlich = true;
                }
            }

            //-> ergebnisauswertung (Wert mit min,max vergleichen)
            if (ist >= min && ist <= max)
            {
                item.BackColor = Color.YellowGreen;
                einzelpruefung_add(item);
                return true;
            }
            else
            {
                item.BackColor = Color.Red;
                einzelpruefung_add(item);

                // Hauptfenster.re_abgleich is only set for a failed value while ignore_error is
                // off, and it is never cleared here. A passing value inside the re-adjustment
                // window returns earlier and does not set it.
                if (!Hauptfenster.ignore_error)
                {
                    if (re_abgleich_erforderlich)
                        Hauptfenster.re_abgleich = true;

                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        #endregion

        #region "-->> Reinit der prüfseite"
        /// <summary>
        /// Reloads both files, choosing the tolerances by the current modul_type, then clears the
        /// group and result lists on the UI thread. Unlike the constructor it ignores
        /// only_testmodus_test. lst_ok_nio is not cleared here.
        /// </summary>
        public void reinit_pruefung()
        {
            lade_toleranzen();
            lade_paramter();

            lst_gruppe.Invoke(new MethodInvoker(() => { lst_gruppe.Items.Clear(); }));
            lst_pruefung.Invoke(new MethodInvoker(() => { lst_pruefung.Items.Clear(); }));
        }
        #endregion

        //--------------------------------------------------------------------------
        //--> HOLD
        //--------------------------------------------------------------------------
        #region "-->> Hold-ON Einzelprüfungen"
        private void hold_pruef(String beschreibung, String ist_wert)
        {
            // MessageBox.Show blocks the calling test thread until the operator answers. OK pauses
            // again at the next judged value. Cancel switches hold_on off, so the rest of the run
            // continues without stops.
            if (Hauptfenster.hold_on)
            {
                DialogResult result = System.Windows.Forms.MessageBox.Show("Prüfung wird angehaltet. Zum Fortsetzen mit OK bestätigen \n\n" + beschreibung + "\n Aktueller Messwert: " + ist_wert + "\n\n(Im Einzelschrittmodus kann der Ist-Wert unter Umständen (Timings) nicht korrekt sein)", "Einzelschritt", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);

                if (result == DialogResult.Cancel)
                {
                    MessageBox.Show("Prüfung wird nun ohne Unterbrechung fortgesetzt", "Einzelschritt", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Hauptfenster.hold_on = false;
                }
            }
        }
        #endregion

        //--------------------------------------------------------------------------
        //--> Konfigurationsdateien Laden
        //--------------------------------------------------------------------------
        #region "-->> Toleranzen und Parameter laden"
        private void lade_toleranzen()
        {
            // The range checks rely on the numeric order of typ. Every value from FT_Input_Multi
            // to FT_Input_4_20 inclusive uses the input files, and the outputs are checked the
            // same way. A type that matches no branch keeps the previously loaded arrays. These
            // files are read with the system default encoding.
            if (artikel_gewaehlt.modul_type == (byte)typ.HFT_Input_AIN || (artikel_gewaehlt.modul_type >= (byte)typ.FT_Input_Multi && artikel_gewaehlt.modul_type <= (byte)typ.FT_Input_4_20))
            {
                toleranzen = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_in.shsw", Encoding.Default);
                re_abgleich = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_abgleich.shsw", Encoding.Default);
            }
            else if (artikel_gewaehlt.modul_type == (byte)typ.HFT_Output_AIN || (artikel_gewaehlt.modul_type >= (byte)typ.FT_Output_Multi && artikel_gewaehlt.modul_type <= (byte)typ.FT_Output_4_20))
            {
                toleranzen = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_out.shsw", Encoding.Default);
                re_abgleich = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_abgleich.shsw", Encoding.Default);
            }
            else if (artikel_gewaehlt.modul_type == (byte)typ.HFT_Input_Multi_SW_Brarivik || artikel_gewaehlt.modul_type == (byte)typ.HFT_Input_Multi_SW_Valdalio || artikel_gewaehlt.modul_type == (byte)typ.FT_Input_Multi_SW_Brarivik || artikel_gewaehlt.modul_type == (byte)typ.FT_Input_Multi_SW_Valdalio)
            {
                toleranzen = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_in_sw.shsw", Encoding.Default);
                re_abgleich = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_abgleich_sw.shsw", Encoding.Default);
            }
            else if (artikel_gewaehlt.modul_type == (byte)typ.HFT_Output_Multi_SW || artikel_gewaehlt.modul_type == (byte)typ.FT_Output_Multi_SW_Brarivik)
            {
                toleranzen = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_out_sw.shsw", Encoding.Default);
                re_abgleich = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_abgleich_sw.shsw", Encoding.Default);
            }
            else if (artikel_gewaehlt.modul_type == (byte)typ.HFT_RTD || artikel_gewaehlt.modul_type == (byte)typ.FT_RTD)
            {
                // RTD and TH types load only a tolerance file, so re_abgleich keeps whatever it
                // held before.
                toleranzen = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_rtd.shsw", Encoding.Default);
            }
            else if (artikel_gewaehlt.modul_type == (byte)typ.HFT_TH || artikel_gewaehlt.modul_type == (byte)typ.FT_TH)
            {
                toleranzen = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_io_link_th.shsw", Encoding.Default);
            }
        }
        #endregion

        #region "-->> Paramter"

        #region "-->- Paramter laden"
        private void lade_paramter()
        {
            // This file is read with the default encoding detection of File.ReadAllLines, unlike
            // the tolerance files. The same parameter file serves every module type.
            parameter = File.ReadAllLines(Hauptfenster.config_dir + "pruef_config_parameter.shsw");
        }
        #endregion

        /// <summary>
        /// nr is the zero-based line index in the tolerance file. Fields are split on ';'. Field 0
        /// is not read, 1 is the text, 2 and 3 are min and max, and 4 is a wait time in ms that the
        /// LED checks sleep. Example: the line "12;Strom;3.9;4.1;200" gives ("Strom", 3.9, 4.1,
        /// 200).
        /// </summary>
        public Tuple<String, double, double, int> get_toleranz(int nr)
        {
            String[] werte = toleranzen[nr].Split(';');

            double min, max;

            String name = werte[1];

            // Dots become commas before parsing with the current culture. A value written as 3.9
            // therefore reads as 3.9 where the culture's decimal separator is a comma. A missing
            // or malformed field throws.
            min = double.Parse(werte[2].Replace('.', ','), System.Globalization.NumberStyles.Any);
            max = double.Parse(werte[3].Replace('.', ','), System.Globalization.NumberStyles.Any);
            int wzeit = Convert.ToInt32(werte[4]);

            Hauptfenster.add_debug_log("Values \t: Nr:" + nr.ToString() + " - Beschreibung: " + name + " - Min: " + min.ToString() + " - Max: " + max.ToString() + " - Zeit: " + wzeit.ToString());

            Tuple<String, double, double, int> buff = new Tuple<String, double, double, int>(name, min, max, wzeit);
            return buff;
        }

        public Tuple<String, double, double, int> get_reabgleich(int nr)
        {
            double min = 0, max = 0;
            String name = "Keine Konfig";
            int wzeit = 0;

            Hauptfenster.add_debug_log("get_reabgleich: " + nr.ToString());

            // An empty re-adjustment file yields the placeholder ("Keine Konfig", 0, 0, 0) instead
            // of an index error.
            if (re_abgleich.Length == 0)
            {
                Hauptfenster.add_debug_log("get_reabgleich \t: " + nr.ToString() + " Reabgleichkonfiguration nicht geladen.");
                Tuple<String, double, double, int> buff = new Tuple<String, double, double, int>(name, min, max, wzeit);
                return buff;
            }

            // The fields follow the tolerance layout: text in 1, min and max in 2 and 3, time in
            // 4. An nr past the last line throws.
            String[] werte = re_abgleich[nr].Split(';');

            Hauptfenster.add_debug_log("get_reabgleich Werte\t: " + werte.Length.ToString());
            Hauptfenster.add_debug_log("get_reabgleich Werte\t: " + werte.ToString());


            name = werte[1];

            min = double.Parse(werte[2].Replace('.', ','), System.Globalization.NumberStyles.Any);
            max = double.Parse(werte[3].Replace('.', ','), System.Globalization.NumberStyles.Any);
            wzeit = Convert.ToInt32(werte[4]);


            Tuple<String, double, double, int> buff1 = new Tuple<String, double, double, int>(name, min, max, wzeit);
            return buff1;
        }

        public double get_paramter(int nr)
        {
            String[] werte = parameter[nr].Split(';');

            double wert = double.Parse(werte[1].Replace('.', ','), System.Globalization.NumberStyles.Any);

            Hauptfenster.add_debug_log("Werte \t[" + nr.ToString() + "]: " + wert.ToString());

            return wert;
        }
        #endregion

        //--------------------------------------------------------------------------
        //--> Delay
        //--------------------------------------------------------------------------
        #region "-->> Delay"
        public void warten(int ms)
        {
            warten(ms, "");
        }

        public void warten(int ms, String infotext)
        {
            // Blocks the calling thread for the full time. The log line records the delay and its
            // reason.
            Hauptfenster.add_debug_log("Warten: \t" + ms.ToString() + "ms, " + infotext);
            Thread.Sleep(ms);
        }
        #endregion

        //--------------------------------------------------------------------------
        //--> Reset der Geräte bei Fehlermeldung
        //--------------------------------------------------------------------------
        #region "-->> Reset der Geräte bei Fehlermeldung"
        public void pruefung_reset()
        {
            // The steps run in a set order, and the first exception skips all later ones. For
            // example, a failing multimeter reset leaves the matrix and the IO-Link master
            // untouched. Errors are logged and shown in a blocking dialog instead of being thrown.
            try
            {
                Hauptfenster.add_debug_log("pruefung_reset");
                Hauptfenster.add_debug_log("Netzteil reset");
                gerate.dev_netzteil.Reset();

                Hauptfenster.add_debug_log("Multimerter reset");
                gerate.dev_multimerter.Reset();

                Hauptfenster.add_debug_log("EyeVision reset");
                gerate.dev_led.eyeVision_disconnect();

                Hauptfenster.add_debug_log("Matrix reset");
                gerate.dev_matrix.Reset();

                Hauptfenster.add_debug_log("IoLinkmaster reset");
                gerate.dev_IOlink.Disconnect();
                // The master gets one second between disconnect and reconnect.
                Thread.Sleep(1000);
                gerate.dev_IOlink.Connect();
            }
            catch (Exception error)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion \t: " + error.Message);
                MessageBox.Show("Fehler in Funktion: pruefung_reset Meldung: \n" + error.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        #endregion

        //--------------------------------------------------------------------------
        //--> Prefix Berechnung
        //--------------------------------------------------------------------------
        #region "-->> Prefix Berechnung"
        public String FindePraefix(double wert, String einheit)
        {
            // With praefix off, a value of 0.5 and the unit "V" give "0.5V" in the current
            // culture's number format.
            if (!praefix)
                return wert.ToString() + einheit;

            int exponent = 0;

            // Zero would never leave the scaling loops, so it stays at exponent 0 and gives "0 " +
            // unit.
            if (wert == 0)
            {
            }
            else
            {
                // Positive values are scaled into the range from 1 to below 1000, one exponent
                // step per factor of 1000. Example: 0.0047 becomes 4.7 with exponent -1, giving
                // "4.7 mV" for "V". 12500 becomes 12.5 with exponent 1, giving "12.5 kV".
                if (wert > 0)
                {
                    while (wert < 1)
                    {
                        wert *= 1000;
                        exponent--;
                    }

                    while (wert >= 1000)
                    {
                        wert *= 0.001;
                        exponent++;
                    }
                }
                else
                {
                    // Negative values mirror the positive case: -0.002 -> -2, exponent -1 ->
                    // "-2 m" + unit.
                    while (wert > -1)
                    {
                        wert *= 1000;
                        exponent--;
                    }

                    while (wert <= -1000)
                    {
                        wert *= 0.001;
                        exponent++;
                    }
                }
            }

            String vorsatz;

            // Exponents -8 to 8 map to the SI prefixes from yocto to yotta. Beyond that range the
            // default gives no prefix, although the value has still been scaled.
            switch (exponent)
            {
                case -8:
                    vorsatz = "y";
                    break;

                case -7:
                    vorsatz = "z";
                    break;

                case -6:
                    vorsatz = "a";
                    break;

                case -5:
                    vorsatz = "f";
                    break;

                case -4:
                    vorsatz = "p";
                    break;

                case -3:
                    vorsatz = "n";
                    break;

                case -2:
                    vorsatz = "µ";
                    break;

                case -1:
                    vorsatz = "m";
                    break;

                case 0:
                    vorsatz = "";
                    break;

                case 1:
                    vorsatz = "k";
                    break;

                case 2:
                    vorsatz = "M";
                    break;

                case 3:
                    vorsatz = "G";
                    break;

                case 4:
                    vorsatz = "T";
                    break;

                case 5:
                    vorsatz = "P";
                    break;

                case 6:
                    vorsatz = "E";
                    break;

                case 7:
                    vorsatz = "Z";
                    break;

                case 8:
                    vorsatz = "Y";
                    break;

                default:
                    vorsatz = "";
                    break;
            }

            // Rounds to Hauptfenster.einheiten_komma_stellen digits. Math.Round throws for a digit
            // count outside 0 to 15, and then 3 digits are used instead.
            try { wert = Math.Round(wert, Hauptfenster.einheiten_komma_stellen); }
            catch { wert = Math.Round(wert, 3); }

            return (wert.ToString() + " " + vorsatz + einheit);
        }
        #endregion

        //--------------------------------------------------------------------------
        //--> ValideStrings
        //--------------------------------------------------------------------------
        #region "-->> Strings vergleichen"
        public bool vergleiche_string(String soll, String ist)
        {
            // Strings of different length never match. Each position must match exactly unless
            // soll holds 'X' or 'x' there. Example: soll "A1X3" matches ist "A1Z3" but not "A2Z3".
            // An 'X' in ist has no wildcard meaning.
            if (ist.Length != soll.Length)
                return false;

            for (int i = 0; ist.Length > i; i++)
            {
                if (ist[i] != soll[i])
                {
                    //--> Wenn in der Soll-Tabelle ein X steht, ignorieren.
                    if (soll[i] == 'X' || soll[i] == 'x')
                        continue;

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the code as: last year digit, Werk code, first week digit, Halle code, second
        /// week digit, then '-' and the hardware revision, then '-' and the firmware revision.
        /// Example: week 07, Werk "A", Halle "B", hardware "HW03" and firmware "FW 012" give
        /// yA0B7-3-12, where y is the last digit of the year.
        /// </summary>
        public String get_modul_MEProductionCode()
        {
            string moduleMEProductionCode = "";

            string year = DateTime.Now.Year.ToString();

            CultureInfo ci = new CultureInfo("de-DE");
            System.Globalization.Calendar cal = ci.Calendar;

            CalendarWeekRule cwr = ci.DateTimeFormat.CalendarWeekRule;
            DayOfWeek fdow = ci.DateTimeFormat.FirstDayOfWeek;

            // The week number comes from the de-DE calendar with that culture's week rule and
            // first weekday. It is padded to two digits, so kw[0] and kw[1] always exist.
            string kw = cal.GetWeekOfYear(DateTime.Now, cwr, fdow).ToString("D2");

            // now add the data together
            Hauptfenster.add_debug_log("get_modul_MEProductionCode Year: \t" + year);
            Hauptfenster.add_debug_log("get_modul_MEProductionCode KW: \t" + kw);
            Hauptfenster.add_debug_log("get_modul_MEProductionCode Werk: \t" + Hauptfenster._infos_Werk_MEProductionCode);
            Hauptfenster.add_debug_log("get_modul_MEProductionCode Halle: \t" + Hauptfenster._infos_Halle_MEProductionCode);

            // year[3] expects a four-digit year and takes its last digit.
            moduleMEProductionCode += year[3];
            moduleMEProductionCode += Hauptfenster._infos_Werk_MEProductionCode;
            moduleMEProductionCode += kw[0];
            moduleMEProductionCode += Hauptfenster._infos_Halle_MEProductionCode;
            moduleMEProductionCode += kw[1];


            // The article's hardware revision is used first. Only when it is empty does the
            // module's value Hauptfenster.modul_infos_HardwareRevision go in, without any
            // stripping.
            if (artikel_gewaehlt.modul_HardwareRevision != "")
            {
                Hauptfenster.add_debug_log("ArtikelDaten:\t HardwareRevision: " + artikel_gewaehlt.modul_HardwareRevision.Replace("HW", ""));
                String buff = "";  //--> HW11 -> 11

                Hauptfenster.add_debug_log("Lösche 'HW' in HardwareRevision");
                buff += artikel_gewaehlt.modul_HardwareRevision.Replace("HW", "");
                Hauptfenster.add_debug_log("Lösche leerzeichen in HardwareRevision");
                buff = buff.Trim();

                // Only one leading zero is removed, so "HW003" gives "03". The stripped text must
                // not be empty, or reading its first character throws.
                if (buff[0] == '0')
                {
                    Hauptfenster.add_debug_log("Lösche 1. Null in HardwareRevision");
                    buff = buff.Substring(1);
                }

                moduleMEProductionCode += "-" + buff;
            }
            else
            {
                Hauptfenster.add_debug_log("ModulDaten: \tHardwareRevision: " + Hauptfenster.modul_infos_HardwareRevision);
                moduleMEProductionCode += "-" + Hauptfenster.modul_infos_HardwareRevision;
            }

            Hauptfenster.add_debug_log("ModulDaten: \t FirmwareRevision: " + Hauptfenster.modul_infos_FirmwareRevision.Replace("FW", ""));
            String buff1 = "";  //--> FW11 -> 11)

            Hauptfenster.add_debug_log("Lösche 'FW' in FirmwareRevision");
            buff1 += Hauptfenster.modul_infos_FirmwareRevision.Replace("FW", "");
            Hauptfenster.add_debug_log("Lösche leerzeichen in FirmwareRevision");
            buff1 = buff1.Trim();
            // The firmware revision always comes from the module data and is stripped the same
            // way: "FW 012" becomes "12".
            if (buff1[0] == '0')
            {
                Hauptfenster.add_debug_log("Lösche 1. Null in FirmwareRevision");
                buff1 = buff1.Substring(1);
            }

            moduleMEProductionCode += "-" + buff1;

            Hauptfenster.add_debug_log("get_modul_MEProductionCode: \t" + moduleMEProductionCode);
            return moduleMEProductionCode;
        }
        #endregion

        //--------------------------------------------------------------------------
        //--> IO-LINK
        //--------------------------------------------------------------------------
        #region "-->> IO Link"

        public bool write_io_link(int index, int subindex, byte[] daten)
        {
            // Makes up to four attempts. Each attempt first waits until 500 ms have passed since
            // last_write, which only successful writes update. The method returns true on success
            // and otherwise throws; it never returns false.
            int retrys = 4;
            int sendRetrys = 0;
            String error = "";

            while (retrys > 0)
            {
                Hauptfenster.add_debug_log("Allg. Write_io_link() Daten;:\t Retrys: \"" + sendRetrys.ToString() + "\" Index: \"" + index.ToString() + "\" Subindex: \"" + subindex.ToString() + "\" Daten: \"" + BitConverter.ToString(daten) + "\"");

                try
                {
                    // Polls in 100 ms steps, so the actual gap between writes lies between 500 ms
                    // and about 600 ms.
                    while ((DateTime.Now - last_write).TotalMilliseconds < 500)
                    {
                        Hauptfenster.add_debug_log("Allg. Write_io_link() - > Warten vor erneutem Schreiben, mindestabstand noch nicht eingehalten");
                        Thread.Sleep(100);
                    }

                    gerate.dev_IOlink.WriteDeviceData(index, subindex, daten);

                    sendRetrys++;

                    Hauptfenster.add_debug_log("Allg. Write_io_link() - > Daten erfolgreich gesendet");

                    last_write = DateTime.Now;
                    return true;
                }

                catch (Exception ex)
                {
                    error = ex.ToString();

                    Hauptfenster.add_debug_log("Allg. Write_io_link() FEHLER - Disconnect Master");
                    gerate.dev_IOlink.Disconnect();
                    Hauptfenster.add_debug_log("Allg. Write_io_link() FEHLER - Warten.....");
                    Thread.Sleep(1000);
                    Hauptfenster.add_debug_log("Allg. Write_io_link() FEHLER - Connect Master");
                    gerate.dev_IOlink.Connect();

                    //---------------------
                    //--> Warte auf Bereitschaft nach einem Neustart Iolink, Vor Schreiben von Daten.
                    Hauptfenster.add_debug_log("Allg. Write_io_link() FEHLER - Warte auf Bereitschaft......");
                    gerate.dev_IOlink.waitReady(3000);

                    try
                    {
                        if (!this.wait_IO_Link_ready(Convert.ToUInt16(this.get_paramter(97))))
                        {
                            Hauptfenster.add_debug_log("Allg. Write_io_link() ..... Modul wurde nicht in der Zeit bereit");
                            // A module that is not ready only ends the attempts on the last one
                            // (retrys 1). On earlier attempts the loop goes on and retries the
                            // write.
                            if (retrys == 1) throw new Exception("Allg. Write_io_link() Modul nicht bereit.");
                        }

                        Hauptfenster.add_debug_log("Allg. Write_io_link() FEHLER - ..... Warte auf Bereitschaft - Fertig");
                    }
                    catch (Exception ex1)
                    {
                        Hauptfenster.add_debug_log("Allg. Write_io_link() ..... " + ex1.Message + "Retry: " + retrys.ToString());

                        if (retrys == 1)
                            throw new Exception(ex1.Message);
                    }

                }

                retrys--;
            }

            // Reached when the last write failed but the module came back ready. The thrown
            // message is the full text of the last write exception.
            throw new Exception(error);

        }

        /// <summary>
        /// The order of writes is fixed: identification strings 0x80..0x87, then binary fields,
        /// then calibration defaults. Each step is listed as "ok" once its write is done. A failed
        /// write throws and stops the whole sequence.
        /// </summary>
        public void schreibe_moduldaten_allg()
        {
            Hauptfenster.add_debug_log("Schreibe VendorName 0x80 RAW: \t" + artikel_gewaehlt.modul_VendorName);
            // Text fields such as 0x80 to 0x87 and 0x18 go through write_moduldaten, so they may
            // be cut or zero-padded to the module's field length. The binary fields from 0x88 on
            // are written through write_io_link at exactly their given length.
            write_moduldaten(0x80, artikel_gewaehlt.modul_VendorName);
            add_pruefergebnis("Schreibe VendorName 0x80: " + artikel_gewaehlt.modul_VendorName, "", "", "ok", true);

            Hauptfenster.add_debug_log("Schreibe VendorText 0x81 RAW: \t" + artikel_gewaehlt.modul_VendorText);
            write_moduldaten(0x81, artikel_gewaehlt.modul_VendorText);
            add_pruefergebnis("Schreibe VendorText 0x81: " + artikel_gewaehlt.modul_VendorText, "", "", "ok", true);

            Hauptfenster.add_debug_log("Schreibe Produktname 0x82 RAW: \t" + artikel_gewaehlt.modul_ProduktName);
            write_moduldaten(0x82, artikel_gewaehlt.modul_ProduktName);
            add_pruefergebnis("Schreibe Produktname 0x82: " + artikel_gewaehlt.modul_ProduktName, "", "", "ok", true);

            Hauptfenster.add_debug_log("Schreibe ProduktID 0x83 RAW: \t" + artikel_gewaehlt.modul_ProduktID);
            write_moduldaten(0x83, artikel_gewaehlt.modul_ProduktID);
            add_pruefergebnis("Schreibe ProduktID 0x83: " + artikel_gewaehlt.modul_ProduktID, "", "", "ok", true);

            Hauptfenster.add_debug_log("Schreibe ProduktText 0x84 RAW: \t" + artikel_gewaehlt.modul_ProduktText);
            write_moduldaten(0x84, artikel_gewaehlt.modul_ProduktText);
            add_pruefergebnis("Schreibe ProduktText 0x84: " + artikel_gewaehlt.modul_ProduktText, "", "", "ok", true);

            Hauptfenster.add_debug_log("Schreibe SerialNumber 0x85 RAW: \t" + Hauptfenster.modul_Serial);
            write_moduldaten(0x85, Hauptfenster.modul_Serial);
            add_pruefergebnis("Schreibe SerialNumber 0x85: " + Hauptfenster.modul_Serial, "", "", "ok", true);

            // The hardware revision is only written when the article defines one.
            // get_modul_MEProductionCode uses the same test to choose where its revision comes
            // from.
            if (artikel_gewaehlt.modul_HardwareRevision != "")
            {
                Hauptfenster.add_debug_log("Schreibe HardwareRevision 0x86 RAW: \t" + artikel_gewaehlt.modul_HardwareRevision);
                write_moduldaten(0x86, artikel_gewaehlt.modul_HardwareRevision);
                add_pruefergebnis("Schreibe HardwareRevision 0x86: " + artikel_gewaehlt.modul_HardwareRevision, "", "", "ok", true);
            }

            // The production code is computed and stored in Hauptfenster.modul_MEProductionCode
            // before it is written, so other code sees the same value that the module receives.
            Hauptfenster.modul_MEProductionCode = get_modul_MEProductionCode();
            Hauptfenster.add_debug_log("Schreibe MEProductionCode 0x87: \t" + Hauptfenster.modul_MEProductionCode);
            write_moduldaten(0x87, Hauptfenster.modul_MEProductionCode);
            add_pruefergebnis("Schreibe MEProductionCode 0x87: " + Hauptfenster.modul_MEProductionCode, "", "", "ok", true);

            Hauptfenster.add_debug_log("schreibe deviceid 0x88: \t" + BitConverter.ToString(artikel_gewaehlt.modul_DeviceID));
            write_io_link(0x88, 0, artikel_gewaehlt.modul_DeviceID);
            add_pruefergebnis("Schreibe DeviceId 0x88: " + BitConverter.ToString(artikel_gewaehlt.modul_DeviceID), "", "", "ok", true);

            Hauptfenster.add_debug_log("Schreibe MESerialNumber 0x89: \t" + Hauptfenster.modul_ME_Serial);
            // The ME serial number is sent as the raw ASCII bytes of its text, with no
            // field-length fitting.
            byte[] buff = System.Text.Encoding.ASCII.GetBytes(Hauptfenster.modul_ME_Serial);
            write_io_link(0x89, 0, buff);
            add_pruefergebnis("Schreibe MESerialNumber 0x89: " + Hauptfenster.modul_ME_Serial, "", "", "ok", true);

            // VendorID 0x8A is only written when the article's modul_wrt_VendorID flag is set.
            // Otherwise only a log line remains and no result row is added.
            if (artikel_gewaehlt.modul_wrt_VendorID)
            {
                Hauptfenster.add_debug_log("Schreibe VendorID 0x8A: \t" + BitConverter.ToString(artikel_gewaehlt.modul_VendorID));
                write_io_link(0x8A, 0, artikel_gewaehlt.modul_VendorID);
                add_pruefergebnis("Schreibe VendorID 0x8A: " + BitConverter.ToString(artikel_gewaehlt.modul_VendorID), "", "", "ok", true);
            }
            else
            {

                Hauptfenster.add_debug_log("ÜBERSPRINGE Schreibe VendorID 0x8A");
            }

            Hauptfenster.add_debug_log("Schreibe DeviceType 0x68: \t" + BitConverter.ToString(artikel_gewaehlt.modul_DeviceType));
            write_io_link(0x68, 0, artikel_gewaehlt.modul_DeviceType);
            add_pruefergebnis("Schreibe DeviceType 0x68: " + BitConverter.ToString(artikel_gewaehlt.modul_DeviceType), "", "", "ok", true);

            //--> Schreibe modul Specivicitaion tag 0x18
            if (artikel_gewaehlt.modul_SpecificTag != "")
            {
                Hauptfenster.add_debug_log("Schreibe modul_SpecificTag RAW: \t" + artikel_gewaehlt.modul_SpecificTag);
                write_moduldaten(0x18, artikel_gewaehlt.modul_SpecificTag);     //--> INDEX 24(dez) = 18(hex) Specificitions Tag
                add_pruefergebnis("Schreibe modul_SpecificTag 0x18: " + artikel_gewaehlt.modul_SpecificTag, "", "", "ok", true);
            }

            //--> Schreibe Offset und Gain Abgleich
            if (artikel_gewaehlt.modul_type == (byte)typ.HFT_TH || artikel_gewaehlt.modul_type == (byte)typ.FT_TH) //--> TH-3 RM und New GEN
            {
                //--> einfache Abgleichswerte ins Gerät schreiben, IST 0, soll 100%
                byte[] OffsAdjs_TH = new byte[6];
                // For TH types the offset field 0x63 gets six zero bytes and the gain field 0x66
                // the constant pattern below. RTD types get twelve-byte versions of both at 0x64
                // and 0x67.
                Hauptfenster.add_debug_log("Schreibe OffsetAdjustValue_TH 0x63: \t" + BitConverter.ToString(OffsAdjs_TH));
                write_io_link(0x63, 0, OffsAdjs_TH);
                add_pruefergebnis("Schreibe OffsetAdjustValue_TH 0x63: " + BitConverter.ToString(OffsAdjs_TH), "", "", "ok", true);

                byte[] GainAdjs_TH = new byte[] { 0x80, 0x0, 0x80, 0x0, 0x80, 0x0 };
                Hauptfenster.add_debug_log("Schreibe GainAdjustValue_TH 0x66: \t" + BitConverter.ToString(GainAdjs_TH));
                write_io_link(0x66, 0, GainAdjs_TH);
                add_pruefergebnis("Schreibe GainAdjustValue_TH 0x66: " + BitConverter.ToString(GainAdjs_TH), "", "", "ok", true);
            }

            if (artikel_gewaehlt.modul_type == (byte)typ.HFT_RTD || artikel_gewaehlt.modul_type == (byte)typ.FT_RTD) //--> RTD -3 RM und New Gen
            {
                //--> einfache Abgleichswerte ins Gerät schreiben, IST 0, soll 100%
                byte[] OffsAdjs_RTD = new byte[12];
                Hauptfenster.add_debug_log("Schreibe OffsetAdjustValue_RTD 0x64: \t" + BitConverter.ToString(OffsAdjs_RTD));
                write_io_link(0x64, 0, OffsAdjs_RTD);
                add_pruefergebnis("Schreibe OffsetAdjustValue_RTD 0x64: " + BitConverter.ToString(OffsAdjs_RTD), "", "", "ok", true);

                byte[] GainAdjs_RTD = new byte[] { 0x80, 0x0, 0x80, 0x0, 0x80, 0x0, 0x80, 0x0, 0x80, 0x0, 0x80, 0x0 };
                Hauptfenster.add_debug_log("Schreibe GainAdjustValue_RTD 0x67: \t" + BitConverter.ToString(GainAdjs_RTD));
                write_io_link(0x67, 0, GainAdjs_RTD);
                add_pruefergebnis("Schreibe GainAdjustValue_RTD 0x67: " + BitConverter.ToString(GainAdjs_RTD), "", "", "ok", true);
            }

            // The LED adjust value 0x69 is written for every module type, after any TH or RTD
            // values.
            byte[] LEDAdjs_RTD = new byte[] { 0xB4, 0x50, 0xB4 };
            Hauptfenster.add_debug_log("Schreibe LEDAdjustValue 0x69: \t" + BitConverter.ToString(LEDAdjs_RTD));
            write_io_link(0x69, 0, LEDAdjs_RTD);
            add_pruefergebnis("Schreibe LEDAdjustValue 0x69: " + BitConverter.ToString(LEDAdjs_RTD), "", "", "ok", true);
        }

        public bool write_moduldata_SpecificTag()
        {
            Hauptfenster.add_debug_log("Start");

            // An empty tag returns true without touching the module. Otherwise an open factory
            // mode is closed before index 0x18 is written and reopened afterwards through the
            // private factorymode_open, so a successful write leaves the factory-mode state as it
            // was on entry.
            if (artikel_gewaehlt.modul_SpecificTag != "")
            {
                try
                {
                    Hauptfenster.add_debug_log("Ausführen");

                    cls_ValdalioIOLinkDevice mrrf_fm = new cls_ValdalioIOLinkDevice();
                    Hauptfenster.add_debug_log(" Prüfe FactoryMode");
                    bool fm = mrrf_fm.istEntriegelt(gerate.dev_IOlink);
                    Hauptfenster.add_debug_log(" Prüfe FactoryMode: \t" + fm.ToString());

                    if (fm)
                        factorymode_close();

                    //--> Schreibe modul Specivicitaion tag 0x18
                    Hauptfenster.add_debug_log("Schreibe modul_SpecificTag RAW: \t" + artikel_gewaehlt.modul_SpecificTag);
                    write_moduldaten(0x18, artikel_gewaehlt.modul_SpecificTag);
                    add_pruefergebnis("Schreibe modul_SpecificTag 0x18: \t" + artikel_gewaehlt.modul_SpecificTag, "", "", "ok", true);

                    if (fm)
                        factorymode_open();

                    Hauptfenster.add_debug_log("Ende");
                    return true;
                }
                catch (Exception error)
                {
                    // Any failure, whether in the factory-mode check, the close or the write, adds
                    // a Red row and returns false instead of throwing.
                    add_pruefergebnis("Schreibe modul_SpecificTag 0x18: \t" + artikel_gewaehlt.modul_SpecificTag, "", "", "fail", false);
                    Hauptfenster.add_debug_log("Fehler: \t" + error.Message.ToString());
                    return false;
                }
            }
            else
            {
                Hauptfenster.add_debug_log("Fertig, wurde nicht ausgeführt");
                return true;
            }
        }

        /// <summary>Waits with the timeout of parameter line 97.</summary>
        public bool wait_IO_Link_ready()
        {
            // Convert.ToUInt16 rounds the parameter to the nearest whole number and throws outside
            // 0 to 65535. That throw happens before the overload's try, so it reaches the caller.
            return wait_IO_Link_ready(Convert.ToUInt16(get_paramter(97)));
        }

        public bool wait_IO_Link_ready(uint timeout)
        {
            try
            {
                // The fixed pauses of 200 ms before and 500 ms after waitReady add 700 ms to every
                // call. An exception inside this block becomes a false result.
                Thread.Sleep(200);
                Hauptfenster.add_debug_log("Warte auf Bereitschaft IO-LINK. Max zeit [ms]: \t" + timeout.ToString());
                gerate.dev_IOlink.waitReady(timeout);
                Thread.Sleep(500);
            }
            catch (Exception error)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: wait_IO_Link_ready Meldung: \t" + error.Message);
                return false;
            }

            Hauptfenster.add_debug_log("Ist Bereit");
            return true;
        }

        public bool factorymode_close()
        {
            // The four zero bytes for index 0x60 go through write_io_link, so they keep its 500 ms
            // spacing and retries. Only the exception left after those retries turns into false.
            byte[] data = { 0, 0, 0, 0 };

            try
            {
                Hauptfenster.add_debug_log("factorymode_close() allg");
                write_io_link(0x60, 0x00, data);
            }
            catch (Exception error)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: factorymode_close Meldung: \t" + error.Message);
                return false;
            }

            return true;
        }

        public bool factorymode_open(int pause)
        {
            Hauptfenster.add_debug_log("allg.factorymode() prüfen, öffnen");
            cls_ValdalioIOLinkDevice mrrf = new cls_ValdalioIOLinkDevice();

            // Init errors are ignored. The unlock state is read before and after the opening
            // attempt, and the method returns the state read afterwards, not the result of
            // factorymode_open.
            try { mrrf.Init(gerate.dev_IOlink); }
            catch { }

            if (!mrrf.istEntriegelt(gerate.dev_IOlink))
            {
                Hauptfenster.add_debug_log("allg.factorymode() wird geöffnet.....");
                this.factorymode_open();
                // pause gives the module time before its state is read again.
                Thread.Sleep(pause);

            }
            else
                Hauptfenster.add_debug_log("allg.factorymode() bereits geöffnet");

            return mrrf.istEntriegelt(gerate.dev_IOlink);
        }

        private bool factorymode_open()
        {
            Hauptfenster.add_debug_log("allg.factorymode_open() ");
            cls_ValdalioIOLinkDevice mrrf = new cls_ValdalioIOLinkDevice();

            try { mrrf.Init(gerate.dev_IOlink); }
            catch { }

            // Returns false when setting factory mode or reading the state back throws. The
            // read-back answer is only logged, not checked, so true means only that both calls ran
            // without an error.
            try { mrrf.setFactoryMode(gerate.dev_IOlink, this.Hauptfenster); }
            catch (Exception error)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: allg factorymode_open.setFactoryMode Meldung: \t" + error.Message);
                return false;
            }

            try
            {
                String daten = "";
                mrrf.istEntriegelt(gerate.dev_IOlink, ref daten);
                Hauptfenster.add_debug_log("allg factorymode_open.istEntriegelt() ModulAntwort: \t" + daten);
            }
            catch (Exception error)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: allg factorymode_open.istEntriegelt Meldung: \t" + error.Message);
                return false;
            }

            Thread.Sleep(50);

            Hauptfenster.add_debug_log("allg.factorymode_open() Fertig: OK");
            return true;
        }

        public bool write_moduldaten(int index, String raw_daten)
        {
            // Encoding.ASCII turns each non-ASCII character into '?', so the module receives
            // exactly one byte per character.
            return write_moduldaten(index, System.Text.Encoding.ASCII.GetBytes(raw_daten));
        }

        /// <summary>
        /// With fixed length on, the data is fitted to the size the module reports for that index.
        /// Longer data is cut, shorter data is padded with zero bytes. Example: field 16 bytes,
        /// "ABC" -&gt; ABC + 13 zeros. A failed read or write is logged and thrown on.
        /// </summary>
        public bool write_moduldaten(int index, byte[] raw_daten)
        {
            if (Hauptfenster.fix_lenght_modulinfos)
            {
                try
                {
                    Hauptfenster.add_debug_log("\"write_moduldaten\" Lese index: " + index.ToString() + " aus um Feld länge zu ermittel");
                    // The two-byte array is only a start buffer passed by ref. Its length after
                    // ReadDeviceData is taken as the field length, so a read that leaves it
                    // unchanged counts the field as two bytes.
                    byte[] buff = new byte[2];
                    gerate.dev_IOlink.ReadDeviceData(index, 0, ref buff);
                    Hauptfenster.add_debug_log("\"write_moduldaten\" Lese index: " + index.ToString() + " Feldlänge: " + buff.Length.ToString());

                    // The 500 ms pause separates the read from the write. write_io_link's own
                    // spacing only counts earlier writes, not reads.
                    warten(500, "write_moduldaten \t Wartezeit zwischen Read und Write");

                    Hauptfenster.add_debug_log("\"write_moduldaten\"  RAW: " + System.Text.Encoding.ASCII.GetString(raw_daten));

                    byte[] data = new byte[buff.Length];

                    // Copies the smaller of the two lengths. The rest of data stays zero from its
                    // allocation.
                    if (buff.Length < raw_daten.Length)
                        Buffer.BlockCopy(raw_daten, 0, data, 0, data.Length);
                    else
                        Buffer.BlockCopy(raw_daten, 0, data, 0, raw_daten.Length);

                    write_io_link(index, 0, data);
                    Hauptfenster.add_debug_log("\"write_moduldaten\": " + System.Text.Encoding.ASCII.GetString(data));

                    return true;
                }
                catch (Exception error)
                {
                    Hauptfenster.add_debug_log("write_moduldaten FEHLER: \n" + error.Message);
                    throw;
                }
            }
            else
            {
                // Without fixed length the bytes go out exactly as given, so the module receives
                // whatever length the caller built.
                try
                {
                    Hauptfenster.add_debug_log("\"write_moduldaten\" Achtung Daten werden ohne Längenprüfung geschrieben! \nOption wurde in den allg. Einstellungen deaktivert!");
                    Hauptfenster.add_debug_log("\"write_moduldaten\"  RAW: " + System.Text.Encoding.ASCII.GetString(raw_daten));
                    write_io_link(index, 0, raw_daten);
                    Hauptfenster.add_debug_log("\"write_moduldaten\": " + System.Text.Encoding.ASCII.GetString(raw_daten));

                    return true;
                }
                catch (Exception error)
                {
                    Hauptfenster.add_debug_log("write_moduldaten ohne Längenprüfung FEHLER: \n" + error.Message);
                    throw;
                }
            }
        }
        #endregion
        //--------------------------------------------------------------------------
        //--> Matrix & Relais
        //--------------------------------------------------------------------------
        #region "-->> Matrix & Relais"
        public void set_relais_2_4(bool close)
        {
            // Sets crosspoints (1, 91) and (2, 96). (1, 91) is shared by all five relay helpers
            // here, so opening any of the others also opens it for this path.
            Hauptfenster.add_debug_log("set_relais_2_4() \t Schalte Relais Pin2 und Pin4: " + close.ToString());
            Hauptfenster.add_debug_log("set_relais_2_4() \t Verbinde=" + close.ToString() + "  Relais 3 + und - mit y 1 und y 2");

            gerate.dev_matrix.Set_Corsspoint(1, 91, close);
            gerate.dev_matrix.Set_Corsspoint(2, 96, close);
        }

        /// <summary>
        /// Uses the same shared crosspoint (1, 91), with row 2 on column 92. Unlike the resistor
        /// helpers it does not open any other relay first.
        /// </summary>
        public void set_relais_1_2(bool close)
        {
            Hauptfenster.add_debug_log("set_relais_1_() \tSchalte Relais Pin1 und Pin2: " + close.ToString());
            Hauptfenster.add_debug_log("set_relais_1_2() \tVerbinde=" + close.ToString() + "  Relais 1 + und - mit y 1 und y 2");

            gerate.dev_matrix.Set_Corsspoint(1, 91, close);
            gerate.dev_matrix.Set_Corsspoint(2, 92, close);
        }

        public void set_relais_100Ohm(bool close)
        {
            // Closing first opens the 1300 ohm and 120 ohm paths. This must come before this
            // relay's own crosspoints are set, because each of those calls also opens the shared
            // (1, 91); if it came afterwards, it would cut this path again. The nested calls pass
            // false, so they only open and do not recurse further.
            if (close)
            {
                set_relais_1300Ohm(false);
                set_relais_120Ohm(false);
            }

            Hauptfenster.add_debug_log("Schalte Relais \t 100Ohm: " + close.ToString());
            Hauptfenster.add_debug_log("\tVerbinde=" + close.ToString() + "  Relais 2 + und - mit y 1 und y 2");

            gerate.dev_matrix.Set_Corsspoint(1, 91, close);
            gerate.dev_matrix.Set_Corsspoint(2, 93, close);
        }

        public void set_relais_120Ohm(bool close)
        {
            // Same exclusion as set_relais_100Ohm, with column 94 for this relay.
            if (close)
            {
                set_relais_1300Ohm(false);
                set_relais_100Ohm(false);
            }

            Hauptfenster.add_debug_log("Schalte Relais \t 120Ohm: " + close.ToString());
            Hauptfenster.add_debug_log("\tVerbinde=" + close.ToString() + "  Relais 4 + und - mit y 1 und y 2");

            gerate.dev_matrix.Set_Corsspoint(1, 91, close);
            gerate.dev_matrix.Set_Corsspoint(2, 94, close);
        }

        public void set_relais_1300Ohm(bool close)
        {
            // Same exclusion, with column 95. Opening with close false touches only this relay's
            // crosspoints, including the shared (1, 91).
            if (close)
            {
                set_relais_120Ohm(false);
                set_relais_100Ohm(false);
            }

            Hauptfenster.add_debug_log("Schalte Relais \t 1300Ohm: " + close.ToString());
            Hauptfenster.add_debug_log("\tVerbinde=" + close.ToString() + "  Relais 5 + und - mit y 1 und y 2");

            gerate.dev_matrix.Set_Corsspoint(1, 91, close);
            gerate.dev_matrix.Set_Corsspoint(2, 95, close);
        }
        #endregion

        #region "---------------------------------------------------------------------------------------"
        public bool werkseinstellungen()
        {
            try
            {
                // Unlike reset_device, this writes through write_io_link, so it gets the 500 ms
                // spacing and the reconnect retries. Any exception becomes false, and the 2 s
                // pause follows only a successful write.
                Hauptfenster.add_debug_log("Werkseinstellungen -> Schreibe 0x82 in Register 0x02");

                byte[] daten = new byte[1];
                daten[0] = 0x82;
                write_io_link(0x02, 0x00, daten);

                Thread.Sleep(2000);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Factory reset with the RTD wiring (y1 = 2, y2 = 4), as the TH sequences call
        /// reset_device(false, false, true) at the same places.
        /// </summary>
        public void reset_device()
        {
            reset_device(false, false, true, 2, 4);
        }

        public void reset_device(bool hard, bool soft, bool werkseinstellungen, int y1 = 2, int y2 = -1)
        {
            // Runs the chosen steps in the order factory defaults, software reset, hardware reset,
            // then waits for readiness. If the module is not ready, the master is reconnected and
            // the pass repeats with only a hardware reset, at most twice, so there are up to three
            // passes. Failures end in pruefung_reset and a log line.
            int retrys = 2;
            bool hws = hard;
            bool sfw = soft;

            while (true)
            {
                Hauptfenster.add_debug_log("reset_device() Restversuche: \t" + retrys.ToString());
                try
                {
                    if (werkseinstellungen)
                    {
                        Hauptfenster.add_debug_log("reset_device() Werkseinstellungen -> Schreibe 0x82 in Register 0x02");

                        Thread.Sleep(1000);
                        byte[] data1 = new byte[1] { 0x82 };
                        // Factory defaults and the software reset write straight to the master and
                        // bypass write_io_link. They get no 500 ms spacing and no retry, and
                        // last_write is not updated. A throw here goes to the outer catch, which
                        // does not retry.
                        gerate.dev_IOlink.WriteDeviceData(0x02, 0x00, data1);
                        Thread.Sleep(500);

                        Hauptfenster.add_debug_log("Werkseinstellungen -> fertig");
                    }

                    //--> Softwarereset
                    if (sfw)
                    {
                        Hauptfenster.add_debug_log("reset_device() Software Reset -> Schreibe 0x80 in Register 0x02");
                        Thread.Sleep(1700);
                        byte[] data2 = new byte[1] { 0x80 };
                        gerate.dev_IOlink.WriteDeviceData(0x02, 0x00, data2);
                        Thread.Sleep(Convert.ToInt16(this.get_paramter(96)));

                        Hauptfenster.add_debug_log("reset_device() Software Reset -> fertig");
                    }

                    //--> Hardwarereset
                    if (hws)
                    {
                        Hauptfenster.add_debug_log("reset_device() Hardware Reset -> Schalte Spannung Prüefling aus");
                        Hauptfenster.add_debug_log("reset_device() Reset Master");

                        // Disconnect failures are swallowed so that the power-off steps still run.
                        try { gerate.dev_IOlink.Disconnect(); }
                        catch { }

                        try { gerate.dev_IOlink.Disconnect(); }
                        catch { }

                        // Supply channel 0 is switched off before the matrix opens the supply path
                        // to the module. On the way back, the matrix is closed before channel 0 is
                        // switched on again.
                        gerate.dev_netzteil.PowerOff(0);
                        this.set_power_master_pruefling(y1, y2, false);

                        try { gerate.dev_IOlink.Disconnect(); }
                        catch { }
                        Thread.Sleep(2000);
                        gerate.dev_IOlink.Connect();
                        Thread.Sleep(2500);

                        Thread.Sleep(Convert.ToInt16(this.get_paramter(95)));

                        Hauptfenster.add_debug_log("reset_device() Schalte Spannung Prüefling an");
                        this.set_power_master_pruefling(y1, y2, true);
                        gerate.dev_netzteil.PowerOn(0);
                        Thread.Sleep(5000);
                    }

                    try
                    {
                        Hauptfenster.add_debug_log("reset_device() Warte auf Bereitschaft......");
                        Thread.Sleep(500);
                        // This readiness wait also runs when none of the three reset steps was
                        // chosen.
                        if (!this.wait_IO_Link_ready(Convert.ToUInt16(this.get_paramter(97))))
                        {
                            Hauptfenster.add_debug_log("reset_device() ..... Modul wurde nicht in der Zeit bereit");
                            throw new Exception("reset_device() Modul nicht bereit.");
                        }

                        Hauptfenster.add_debug_log("reset_device() ..... Warte auf Bereitschaft fertig");
                        Thread.Sleep(500);

                        break;
                    }
                    catch (Exception ex1)
                    {
                        try
                        {
                            Hauptfenster.add_debug_log("reset_device() Disconnect Master");
                            try { gerate.dev_IOlink.Disconnect(); }
                            catch { }
                            Thread.Sleep(5000);

                            Hauptfenster.add_debug_log("reset_device() Connect Master");
                            gerate.dev_IOlink.Connect();

                            // retrys starts at 2. Each retry clears the factory-default and
                            // software flags and sets the hardware flag, and the y1 and y2 of the
                            // call are reused for the power cycle. Example: reset_device() that is
                            // not ready three times gives factory defaults, then two hardware
                            // passes on y1 2 and y2 4, then pruefung_reset.
                            if (retrys > 0)
                            {
                                retrys--;
                                werkseinstellungen = false;
                                sfw = false;
                                hws = true;

                                continue;
                            }

                            // When the retries are used up, this throw is caught by the catch just
                            // below, not by the outer one. Both catches run pruefung_reset and
                            // log, and the break that follows ends the loop.
                            throw new Exception(ex1.Message);
                        }
                        catch (Exception ex)
                        {
                            pruefung_reset();
                            Hauptfenster.add_debug_log("Fehler in Funktion: \t" + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + ex.Message + ": \n");
                        }
                    }
                }
                catch (Exception er)
                {
                    pruefung_reset();
                    Hauptfenster.add_debug_log("Fehler in Funktion: \t" + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + er.Message + ": \n");
                }
                // Reached after any caught failure, so only the continue above repeats the loop.
                break;
            }
            Hauptfenster.add_debug_log("reset_device() Fertig");
        }

        private void set_power_master_pruefling(int y1, int y2, bool set)
        {
            Hauptfenster.add_debug_log("set_power_master_pruefling() -> \t Y1=" + y1.ToString() + ", Y2=" + y2.ToString() + ", Set=" + set.ToString());

            // With a second rail y2, y1's crosspoints to 188 and 190 are opened first, whatever
            // set says. Then y1 joins 125 and 190 as set says, and y2 joins 189 and 191. With y2
            // set to -1, only the y1 supply crosspoints change.
            if (y2 != -1)
            {
                Hauptfenster.add_debug_log("set_power_master_pruefling() ->\t Verbinde=" + set.ToString() + " IOMaster(Out1),188 mit Pruefling(InPin1),190 ");
                gerate.dev_matrix.Set_Corsspoint(y1, 188, false);
                gerate.dev_matrix.Set_Corsspoint(y1, 190, false);
            }

            Hauptfenster.add_debug_log("set_power_master_pruefling() ->\t Verbinde=" + set.ToString() + " Netzteil(+),125 mit Pruefling(InPin1),190 ");
            gerate.dev_matrix.Set_Corsspoint(y1, 125, set);
            gerate.dev_matrix.Set_Corsspoint(y1, 190, set);

            if (y2 != -1)
            {
                Hauptfenster.add_debug_log("set_power_master_pruefling() ->\t Verbinde=" + set.ToString() + " IOMaster(Out2),189 mit Pruefling(InPin2),191 ");
                gerate.dev_matrix.Set_Corsspoint(y2, 189, set);
                gerate.dev_matrix.Set_Corsspoint(y2, 191, set);
            }
        }

        public void set_ext_power_master(int y_gnd, int y_vcc, bool set)
        {
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(-),126 mit IOMaster(-),187 über Schine: " + y_gnd.ToString());
            // Connects supply minus (126) to master minus (187) on rail y_gnd, and supply plus
            // (125) to master plus (186) on rail y_vcc. Passing false opens the same four
            // crosspoints.
            gerate.dev_matrix.Set_Corsspoint(y_gnd, 126, set);
            gerate.dev_matrix.Set_Corsspoint(y_gnd, 187, set);

            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(+),125 mit IOMaster(+),186 über Schine: " + y_vcc.ToString());
            gerate.dev_matrix.Set_Corsspoint(y_vcc, 125, set);
            gerate.dev_matrix.Set_Corsspoint(y_vcc, 186, set);
        }

        public double switch_mode(byte[] DeviceType_mode, int sleep, int trys = 3)
        {
            // 99 stays the result when no read back succeeds.
            double ist_mode = 99;

            // Only the first byte of DeviceType_mode is used as the wanted mode.
            double soll_mode = DeviceType_mode[0];
            Hauptfenster.add_debug_log("allg.switch_mode() Soll Modus: \t" + soll_mode.ToString());

            do
            {
                try
                {
                    // trys counts down at the start of each pass, and the loop runs while the mode
                    // differs and trys is above 0. The default of 3 gives up to three
                    // write-and-read passes; 0 or less still gives one pass.
                    trys--;
                    Hauptfenster.add_debug_log("allg.switch_mode() Soll Modus: \t" + soll_mode.ToString());

                    // The mode is sent twice in a row to parameter 0x4400. Then the code waits
                    // sleep ms and reads back the first byte of index 0x44.
                    Hauptfenster.setParameterServer_DeviceMode(gerate.dev_IOlink, 0x4400, (byte)soll_mode);
                    Hauptfenster.setParameterServer_DeviceMode(gerate.dev_IOlink, 0x4400, (byte)soll_mode);

                    warten(sleep, "allg.switch_mode() Warten nach Schreibvorgang. \t" + sleep.ToString());

                    byte[] ist_mode_buff = new byte[2];

                    gerate.dev_IOlink.ReadDeviceData(0x44, 0x00, ref ist_mode_buff);
                    ist_mode = ist_mode_buff[0];
                    Hauptfenster.add_debug_log("allg.switch_mode() Ist Modus 1: \t" + ist_mode.ToString());

                    if (ist_mode == soll_mode)
                        return ist_mode;

                    Hauptfenster.add_debug_log("allg.switch_mode() Neuer Versuch. Modus wechsel fehlgeschlagen. Warte 500ms .....");

                    Thread.Sleep(500);
                }
                catch { Thread.Sleep(2500); }

                // After a mismatch this adds to the 500 ms above, 1 s in all. After an exception,
                // which is swallowed with 2.5 s, it makes 3 s. No exception is passed on.
                Thread.Sleep(500);

            } while (ist_mode != soll_mode && trys > 0);

            return ist_mode;
        }

        public bool init_verbindung_led_tester()
        {
            Hauptfenster.add_debug_log("init_verbindung_led_tester()");

            // With LED checking ignored or done manually, no tester connection is needed, so this
            // returns true at once.
            if (Hauptfenster.TSM_IgnorLED.Checked || Hauptfenster.TSM_manuelLED.Checked)
            {
                Hauptfenster.add_debug_log("init_verbindung_led_tester() Nicht verbinden, ignor!");
                return true;
            }

            try
            {
                Hauptfenster.add_debug_log("LED Socket Close");
                // The LED tester is always disconnected and reconnected, with 500 ms pauses around
                // the connect. A false from connect shows a blocking dialog and returns false.
                gerate.dev_led.eyeVision_disconnect();
                Hauptfenster.add_debug_log("LED Warte");
                Thread.Sleep(500);
                Hauptfenster.add_debug_log("LED Reconnect");
                bool res = gerate.dev_led.eyeVision_connect();

                Thread.Sleep(500);

                if (!res)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_connect() Antwort: " + res.ToString(), "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            catch (Exception error)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + error.Message);
                // An exception resets all devices through pruefung_reset, which also disconnects
                // the LED tester, before the blocking dialog appears.
                pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + error.Message + "\n\nEyevision absturz", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        public bool led_prüfung(int idx_toleranz, byte[] LED_value, String LED_farbe, String eyevision_LED_confi_xml, bool pruefen)
        {
            // Ignored LED checks return true without switching any LED or adding a row. Ignore is
            // tested before manual, so it wins when both are checked.
            if (Hauptfenster.TSM_IgnorLED.Checked)
            {
                return true;
            }


            if (Hauptfenster.TSM_manuelLED.Checked)
                return led_prüfung_manuel(idx_toleranz, LED_value, LED_farbe, pruefen);
            else
                return led_prüfung_auto(idx_toleranz, LED_value, LED_farbe, eyevision_LED_confi_xml, pruefen);
        }

        private bool led_prüfung_auto(int idx_toleranz, byte[] LED_value, String LED_farbe, String eyevision_LED_confi_xml, bool pruefen)
        {
            Hauptfenster.add_debug_log("led_prüfung_auto() LED Auswertung Auto: " + LED_farbe);
            bool res = false;

            // LED_value goes to index 0x6a. Then the wait time of the tolerance line (field 4)
            // passes before any evaluation.
            write_io_link(0x6a, 0x00, LED_value);

            Thread.Sleep(this.get_toleranz(idx_toleranz).Item4);


            // After this pause, pruefen false returns true with the LEDs left as written and no
            // row added. led_prüfung_manuel, by contrast, adds a passing row in that case.
            Thread.Sleep(100);

            //--> Prüfung nicht durchführm -> true rückgeben
            if (!pruefen)
                return true;

            //--> empfang eyevision Ergebnissdatei xml
            if (Hauptfenster.FT)
                if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + eyevision_LED_confi_xml))
                {
                    // Reached when FT is set and the XML evaluation fails. When HFT is also set,
                    // the same evaluation runs a second time below. A failure returns false before
                    // the LEDs are switched back.
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir " + eyevision_LED_confi_xml, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

            //--> empfang eyevision Ergebnissdatei xml
            if (Hauptfenster.HFT)
                if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + eyevision_LED_confi_xml))
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir " + eyevision_LED_confi_xml, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }


            // The verdict is the LED device's erg_all, fed through the bool overload. The
            // tolerance line must therefore accept 1 as a pass and reject 0 as a fail.
            if (!gerate.dev_led.erg_all)
            {
                add_pruefergebnis(idx_toleranz, false, "");
            }
            else
            {
                res = gerate.dev_led.erg_all;
                add_pruefergebnis(idx_toleranz, res, "");
            }

            //--> Alle LEDs aus ystem Betrieb 
            byte[] leds_off2 = new byte[] { 0x04 };
            write_io_link(0x6a, 0x00, leds_off2);

            Thread.Sleep(100);

            Hauptfenster.add_debug_log("led_prüfung_manuel() LED Auswertung Manuel Fertig, Ergebnis: " + res.ToString());
            return res;
        }

        private bool led_prüfung_manuel(int idx_toleranz, byte[] LED_value, String LED_farbe, bool pruefen)
        {
            Hauptfenster.add_debug_log("led_prüfung_manuel() LED Auswertung Manuel " + LED_farbe);
            bool res = false;

            // Manual mode uses the same write to 0x6a and the same tolerance wait as the automatic
            // check.
            write_io_link(0x6a, 0x00, LED_value);

            Thread.Sleep(this.get_toleranz(idx_toleranz).Item4);
            Thread.Sleep(100);

            //--> Prüfung nicht durchführm -> true rückgeben
            if (!pruefen)
            {
                // Without a check, the step is still booked as passed through the tolerance line,
                // so the list shows a row for it.
                add_pruefergebnis(idx_toleranz, true, "");
                return true;
            }

            // The dialog blocks the test thread. Any answer other than Yes fails the step.
            DialogResult dres = MessageBox.Show("Bitte LEDs am Prüfling anschauen.\n\nLeuchtet die LED in der Farbe: " + LED_farbe + "?", "Manuelle LED prüfung", MessageBoxButtons.YesNo, MessageBoxIcon.Question);


            if (dres != DialogResult.Yes)
            {
                add_pruefergebnis(idx_toleranz, false, "");
            }
            else
            {
                add_pruefergebnis(idx_toleranz, true, "");
                res = true;
            }

            //--> Alle LEDs aus ystem Betrieb 
            byte[] leds_off = new byte[] { 0x04 };
            write_io_link(0x6a, 0x00, leds_off);

            Thread.Sleep(100);

            Hauptfenster.add_debug_log("led_prüfung_manuel() LED Auswertung Manuel Fertig, Ergebnis: " + res.ToString());
            return res;
        }
        #endregion
    }
}
