/*
 * Runs the test groups for the standard analog IO-Link modules on a cabinet made up of a power
 * supply, a switching matrix, a multimeter, a calibrator and an IO-Link master. Each public
 * pruefgruppe_* method passes its steps to pruefgruppe, which shows a status row, checks the
 * devices and turns an exception into a failed group. Most steps power the module with
 * pruefling_ein, wait for IO-Link and route paths by setting matrix crosspoints. They then measure
 * or read device data and pass each value with a tolerance row number to
 * prf_allg.add_pruefergebnis, combining the bool results. The calibration steps compute gain and
 * offset from two points, write them to the module and check a third point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DeviceLib;
using Pruefsystem.Editoren.artikel;
using Pruefsystem.Global;

namespace Pruefsystem
{
    /// <summary>
    /// Prüfablauf der analogen Standardmodule (Modultypen 0-11): HFT-Eingang/-Ausgang und die
    /// FT-Varianten, aufgebaut wie Pruefablauf_rdt auf pruefungen_allg. Die Toleranzzeilen:
    /// 1-2 Stromaufnahme, 3 Sensorversorgung, 4 Identifikation, 5 Diagnose, 6-9 Prägung,
    /// 10-14 LED, 15-17 Messwiderstand/Temperatur, 18-21 Abgleich AIn U, 22-25 AIn I,
    /// 26-29 AOut U, 30-33 AOut I, 34-39 Überprüfung nach Prägung, 40 Modul-Reset, 41/42 Kontrolle
    /// nach Prägung (Spannung/Strom). Die Abgleichzeilen 1-8 sind die Re-Abgleich-Fenster der
    /// Abgleichwerte, 9/10 die der Kontrolle nach Prägung.
    /// </summary>
    class Pruefablauf_std_in_out
    {
        protected frm_pruefsystem Hauptfenster;
        protected pruefungen_allg prf_allg;
        protected str_geraete_schrank gerate;
        /// <summary>
        /// The IO-Link device helper. pruef_init initialises it on the master, and
        /// pruefung_Praegung uses it to read the lock state after closing factory mode.
        /// </summary>
        protected cls_ValdalioIOLinkDevice ioLinkdevice = new cls_ValdalioIOLinkDevice();
        protected str_artikel artikel_gewaehlt;

        public Pruefablauf_std_in_out(frm_pruefsystem Hauptfenster, pruefungen_allg prf_allg, str_geraete_schrank gerate, str_artikel artikel_gewaehlt)
        {
            this.prf_allg = prf_allg;
            this.gerate = gerate;
            this.Hauptfenster = Hauptfenster;
            this.artikel_gewaehlt = artikel_gewaehlt;
            Hauptfenster.add_debug_log("Pruefablauf_std_in_out INIT");
            // The devices are reset and the master is reconnected as soon as the sequence object
            // is created.
            pruef_init();
        }

        public void set_modultype(int modultyp)
        {
            Hauptfenster.add_debug_log("Stelle Modultype um: " + modultyp.ToString());
            // Both objects get the new type: ist_eingang, ist_strom_typ and ist_4_20 read it from
            // artikel_gewaehlt, while prf_allg keeps its own copy.
            artikel_gewaehlt.modul_type = modultyp;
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
                // The inner try logs a failing IO-Link reconnect and still returns true. Only an
                // exception from the power supply or matrix reset, or from the logging, reaches
                // the outer catch and returns false.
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

        #region Modultyp
        /// <summary>
        /// The input types are 0, 7-11, 13, 14, 16 and 17; every other type is handled as an
        /// output.
        /// </summary>
        bool ist_eingang { get { int t = artikel_gewaehlt.modul_type; return t == 0 || (t >= 7 && t <= 11) || t == 13 || t == 14 || t == 16 || t == 17; } }
        /// <summary>
        /// Only types 5, 6, 10 and 11 count as current types; the multi types are measured as
        /// voltage.
        /// </summary>
        bool ist_strom_typ { get { int t = artikel_gewaehlt.modul_type; return t == 5 || t == 6 || t == 10 || t == 11; } }
        /// <summary>
        /// Selects the 4-20 scaling when kontrollwert converts the process value of a current
        /// input.
        /// </summary>
        bool ist_4_20 { get { int t = artikel_gewaehlt.modul_type; return t == 6 || t == 11; } }
        #endregion

        #region Schaltungen
        /// <summary>Prüfling an Netzteil und Master, Netzteil mit der Spannung und dem Strom aus Parameter 57.</summary>
        private void pruefling_ein(double spannung)
        {
            // Voltage and current limit are set on channel 0 before the matrix connects anything,
            // and the output is switched on last.
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(57), 0);
            // Each pair is (y, x). Row 1 gets crosspoints at 126 and 187, and row 2 gets
            // crosspoints at 125 and 190, as named in the log text.
            verbinde(true, "Netzteil(-),126 mit IOMaster(-),187; Netzteil(+),125 mit Pruefling(InPin1),190", 1, 126, 1, 187, 2, 125, 2, 190);
            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
        }

        /// <summary>Schaltet die Kreuzpunkte (y, x) der Liste.</summary>
        private void verbinde(bool set, string text, params int[] y_x)
        {
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  " + text);
            // y_x is read in pairs. For example, (1, 126, 1, 187) calls Set_Corsspoint(1, 126) and
            // then Set_Corsspoint(1, 187). An odd count throws IndexOutOfRangeException on the
            // last element.
            for (int i = 0; i < y_x.Length; i += 2)
                gerate.dev_matrix.Set_Corsspoint(y_x[i], y_x[i + 1], set);
        }

        private void set_messe_spannung(bool set)
        {
            verbinde(set, "Multimeter(V+),122 / (V-),123 auf Pruefling Pin 4 / Pin 3", 5, 24, 5, 122, 6, 23, 6, 123);
        }

        private void set_messe_strom(bool set)
        {
            verbinde(set, "Multimeter(I+),121 / (I-),124 in den Ausgangskreis Pin 4 / Pin 3", 5, 24, 5, 121, 7, 23, 7, 124);
        }

        private void set_messe_sensor(bool set)
        {
            verbinde(set, "Multimeter(V+),122 / (V-),123 auf Sensorversorgung Pin 1 / Pin 3", 8, 21, 8, 122, 6, 23, 6, 123);
        }

        /// <summary>Kalibrator (U+ 130, U- 131) an den Eingang Pin 4 / Pin 3.</summary>
        private void set_speise_kalibrator(bool set)
        {
            // The calibrator output is disabled before the matrix switches, both on connect and on
            // disconnect. Callers enable it again after setting a value.
            gerate.dev_kalibrator.setOutputDisable();
            Thread.Sleep(100);
            verbinde(set, "Martel(U+),130 / (U-),131 auf Pruefling Pin 4 / Pin 3", 5, 130, 5, 24, 6, 131, 6, 23);
        }

        /// <summary>Kalibrator (R+ 136, R- 137) an den Messwiderstandseingang Pin 1 / Pin 3.</summary>
        private void set_speise_ohm(bool set)
        {
            gerate.dev_kalibrator.setOutputDisable();
            Thread.Sleep(100);
            verbinde(set, "Martel(R+),136 / (R-),137 auf Pruefling Pin 1 / Pin 3", 4, 136, 4, 21, 5, 137, 5, 23);
        }
        #endregion

        #region Gruppen
        /// <summary>
        /// Gruppenzeile: gelb während der Prüfung, dann grün, rot oder "Gerätefehler", wenn ein
        /// Gerät des Schranks nicht verbunden ist. Eine Ausnahme eines Prüfschritts setzt die
        /// Geräte zurück und wird gemeldet.
        /// </summary>
        protected bool pruefgruppe(string titel, Func<bool> schritte)
        {
            // A yellow "Bearbeitung" row is shown before the steps run, so the active group is
            // visible while it works.
            ListViewItem pruef = new ListViewItem(titel);
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            bool ok = false;
            string status = "Gerätefehler";
            // If aktu_geraete_status(true) returns false, no step runs and the row ends red with
            // "Gerätefehler".
            if (Hauptfenster.aktu_geraete_status(true))
            {
                try { ok = schritte(); }
                catch (Exception e)
                {
                    Hauptfenster.add_debug_log("Fehler in Gruppe " + titel + ": \t" + e.Message);
                    // After an exception the devices are reset through prf_allg and the error is
                    // shown. ok stays false, so the row reads "Fehler".
                    prf_allg.pruefung_reset();
                    MessageBox.Show("Fehler in Funktion: " + titel + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                status = ok ? "abgeschlossen" : "Fehler";
            }
            prf_allg.pruefgruppe_remove(pruef);
            // ListViewItem.Text is sub-item 0, so Clear also removes the title, and it is set
            // again before the status is added.
            pruef.SubItems.Clear();
            pruef.Text = titel;
            pruef.SubItems.Add(status);
            pruef.BackColor = ok ? Color.YellowGreen : Color.Red;
            prf_allg.pruefgruppe_add(pruef);
            return ok;
        }

        public bool pruefgruppe_Versorgung()
        {
            // The supply current is checked first at parameter 58 against row 2, then at parameter
            // 60 against row 1. && skips the second measurement if the first one fails.
            return pruefgruppe("Versorgung", () => pruefung_Stromaufnahme(2, prf_allg.get_paramter(58)) && pruefung_Stromaufnahme(1, prf_allg.get_paramter(60)));
        }

        public bool pruefgruppe_Sensor()
        {
            return pruefgruppe("Sensorversorgung", pruefung_Sensorversorgung);
        }

        public bool pruefgruppe_data_ohne_factory_mode(bool einzelschritt)
        {
            return pruefgruppe("Daten ohne Factorymode", pruefung_Daten_lesen);
        }

        public bool pruefgruppe_modul_diag()
        {
            return pruefgruppe("Modul Diagnose", pruefung_Diagnose);
        }

        public bool pruefgruppe_Praegung(string titel, bool einzelschritt)
        {
            return pruefgruppe_Praegung(titel, einzelschritt, false);
        }

        /// <summary>nur_modus: nur die Betriebsart (DeviceType) umstellen, keine Moduldaten schreiben.</summary>
        public bool pruefgruppe_Praegung(string titel, bool einzelschritt, bool nur_modus)
        {
            return pruefgruppe(titel, () => pruefung_Praegung(nur_modus));
        }

        public bool pruefgruppe_LED()
        {
            return pruefgruppe("LED", pruefung_Leds);
        }

        public bool pruefgruppe_Messwiderstand_Termperatur(bool einzelschritt)
        {
            return pruefgruppe("Messwiderstand Temperatur", pruefung_Messwiderstand_Temperatur);
        }

        public bool pruefgruppe_Ableich_AIn_V(bool einzelschritt)
        {
            // The arguments are tolerance rows 18-21, re-calibration windows 1-2, input, voltage,
            // parameters 3 and 4 as calibration points and parameter 5 as the check point. Each
            // following group shifts these by four rows, two windows and three parameters.
            return pruefgruppe("Abgleich AIn Spannung", () => pruefung_Abgleich(18, 1, false, false, 3, 4, 5));
        }

        public bool pruefgruppe_Ableich_AIn_I(bool einzelschritt)
        {
            return pruefgruppe("Abgleich AIn Strom", () => pruefung_Abgleich(22, 3, false, true, 6, 7, 8));
        }

        public bool pruefgruppe_Ableich_Aout_V(bool einzelschritt)
        {
            return pruefgruppe("Abgleich AOut Spannung", () => pruefung_Abgleich(26, 5, true, false, 9, 10, 11));
        }

        public bool pruefgruppe_Ableich_Aout_I(bool einzelschritt)
        {
            return pruefgruppe("Abgleich AOut Strom", () => pruefung_Abgleich(30, 7, true, true, 12, 13, 14));
        }

        public bool pruefgruppe_Ueberprüfung_nach_praegung(bool einzelschritt)
        {
            // The single & runs the post-Prägung check even when the identification check failed,
            // so both results are recorded.
            return pruefgruppe("Überprüfung nach Prägung", () => pruefung_Ueberpruefung() & pruefung_Kontrolle_nach_Praegung());
        }

        public bool pruefgruppe_modul_reset()
        {
            return pruefgruppe("Modul Reset", () => prf_allg.add_pruefergebnis(40, prf_allg.werkseinstellungen(), ""));
        }
        #endregion

        #region Prüfschritte
        /// <summary>Mittelwert von 20 Strommessungen bei der gegebenen Versorgungsspannung.</summary>
        private bool pruefung_Stromaufnahme(int tol_nr, double spannung)
        {
            // A full reset before each reading means both Versorgung measurements start from a
            // switched-off module.
            gerate.dev_netzteil.Reset();
            gerate.dev_matrix.Reset();
            pruefling_ein(spannung);
            // Item4 of the tolerance row is its wait time in ms, which here passes between
            // power-on and sampling.
            Thread.Sleep(prf_allg.get_toleranz(tol_nr).Item4);
            double summe = 0;
            for (int i = 0; i < 20; i++)
                summe += gerate.dev_netzteil.getStromGemessen(0);
            // Twenty readings are averaged; for example, a sum of 0.9 gives 0.045 A.
            return prf_allg.add_pruefergebnis(tol_nr, summe / 20, "A");
        }

        private bool pruefung_Sensorversorgung()
        {
            pruefling_ein(prf_allg.get_paramter(58));
            prf_allg.wait_IO_Link_ready();
            set_messe_sensor(true);
            // The sensor path is closed before the wait and opened again right after the reading.
            prf_allg.warten(prf_allg.get_toleranz(3).Item4);
            double spannung = gerate.dev_multimerter.getSpannung();
            set_messe_sensor(false);
            return prf_allg.add_pruefergebnis(3, spannung, "V");
        }

        static string text(byte[] daten)
        {
            // Trailing NUL bytes are removed, so an all-zero buffer becomes "" and fails the
            // identification check.
            return Encoding.Default.GetString(daten).TrimEnd('\0');
        }

        /// <summary>Identifikation ohne Factory-Mode lesen (modul_infos_*) und den Specific Tag schreiben.</summary>
        private bool pruefung_Daten_lesen()
        {
            pruefling_ein(prf_allg.get_paramter(58));
            prf_allg.wait_IO_Link_ready();
            string[] werte = new string[8];
            for (int i = 0; i < 8; i++)
            {
                // The buffer is passed by ref, so the call can replace it; only what comes back is
                // decoded.
                byte[] daten = new byte[2];
                // Reads indices 0x10 to 0x17 in order into the eight modul_infos_* fields assigned
                // below.
                gerate.dev_IOlink.ReadDeviceData(0x10 + i, 0, ref daten);
                werte[i] = text(daten);
            }
            Hauptfenster.modul_infos_VendorName = werte[0];
            Hauptfenster.modul_infos_VendorText = werte[1];
            Hauptfenster.modul_infos_ProductName = werte[2];
            Hauptfenster.modul_infos_ProductID = werte[3];
            Hauptfenster.modul_infos_ProductText = werte[4];
            Hauptfenster.modul_infos_SerialNumber = werte[5];
            Hauptfenster.modul_infos_HardwareRevision = werte[6];
            Hauptfenster.modul_infos_FirmwareRevision = werte[7];
            // Row 4 passes only if none of the eight strings is empty, and the Specific Tag is
            // written only after that.
            bool gelesen = prf_allg.add_pruefergebnis(4, werte.All(w => w != ""), "");
            return gelesen && prf_allg.write_moduldata_SpecificTag();
        }

        /// <summary>Diagnose 0x45: Byte 3 ohne Fehlerbit.</summary>
        private bool pruefung_Diagnose()
        {
            pruefling_ein(prf_allg.get_paramter(58));
            prf_allg.wait_IO_Link_ready();
            byte[] daten = new byte[4];
            gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref daten);
            Hauptfenster.add_debug_log("Diagnose 0x45: \t" + BitConverter.ToString(daten));
            // The fourth byte is the value checked against row 5, so that row's Min and Max decide
            // which byte values pass.
            return prf_allg.add_pruefergebnis(5, daten[3], "");
        }

        /// <summary>
        /// Factory-Mode öffnen, Moduldaten schreiben (außer nur_modus), Betriebsart aus dem
        /// DeviceType des Artikels, speichern, Factory-Mode schließen und neu starten.
        /// </summary>
        private bool pruefung_Praegung(bool nur_modus)
        {
            pruefling_ein(prf_allg.get_paramter(58));
            prf_allg.wait_IO_Link_ready();
            List<bool> ergebnis = new List<bool>();
            // Results are collected instead of returned early, so a failed step does not stop the
            // later ones, and All decides at the end.
            ergebnis.Add(prf_allg.add_pruefergebnis(6, prf_allg.factorymode_open(prf_allg.get_toleranz(6).Item4), ""));
            if (!nur_modus)
                prf_allg.schreibe_moduldaten_allg();
            double modus = prf_allg.switch_mode(artikel_gewaehlt.modul_DeviceType, prf_allg.get_toleranz(7).Item4);
            // The mode passes when switch_mode returns the article's first DeviceType byte.
            ergebnis.Add(prf_allg.add_pruefergebnis(7, modus == artikel_gewaehlt.modul_DeviceType[0], ""));
            // This is the same store command that pruefung_Abgleich sends after writing gain and
            // offset.
            ergebnis.Add(prf_allg.add_pruefergebnis(8, prf_allg.write_io_link(0x61, 0, new byte[] { 0xA5 }), ""));
            prf_allg.warten(prf_allg.get_toleranz(8).Item4, " bis Speicherung durchgeführt ist.");
            prf_allg.factorymode_close();
            // After factory mode is closed the module must no longer report unlocked; otherwise
            // row 9 fails.
            ergebnis.Add(prf_allg.add_pruefergebnis(9, !ioLinkdevice.istEntriegelt(gerate.dev_IOlink), ""));
            prf_allg.reset_device(true, false, false, 2);
            return ergebnis.All(e => e);
        }

        private bool pruefung_Leds()
        {
            // When TSM_IgnorLED is checked, the group passes without powering the module.
            if (Hauptfenster.TSM_IgnorLED.Checked)
                return true;
            pruefling_ein(prf_allg.get_paramter(58));
            prf_allg.wait_IO_Link_ready();
            if (!prf_allg.init_verbindung_led_tester())
                return false;
            // The reference file depends on the adapter; for example, "Led_aus_ft.xml" is used
            // when FT is set and "Led_aus_hft.xml" otherwise.
            string adapter = Hauptfenster.FT ? "_ft.xml" : "_hft.xml";
            prf_allg.factorymode_open(0);
            bool aus = prf_allg.led_prüfung(10, new byte[] { 4 }, "LEDs aus", "Led_aus" + adapter, true);
            bool gruen = prf_allg.led_prüfung(11, new byte[] { 1 }, "V24 Grün", "Led_V24_Gruen" + adapter, true);
            bool rot = prf_allg.led_prüfung(12, new byte[] { 2 }, "V24 Rot", "Led_V24_Rot" + adapter, true);
            bool gruen26 = prf_allg.led_prüfung(13, new byte[] { 3 }, "V26 Grün", "Led_V26_Gruen" + adapter, true);
            // Wert 0 schaltet die LEDs wieder auf Automatik; nicht Teil des Ergebnisses.
            prf_allg.led_prüfung(14, new byte[] { 0 }, "Automatisch", "", false);
            prf_allg.factorymode_close();
            // ignore_error makes the group pass even when LED steps failed.
            return Hauptfenster.ignore_error || (aus && gruen && rot && gruen26);
        }

        /// <summary>Messwiderstand 100 Ohm und 1300 Ohm (Kalibrator oder Relais) und die Modultemperatur.</summary>
        private bool pruefung_Messwiderstand_Temperatur()
        {
            pruefling_ein(prf_allg.get_paramter(58));
            prf_allg.wait_IO_Link_ready();
            List<bool> ergebnis = new List<bool>();
            ergebnis.Add(messe_widerstand(15, prf_allg.get_paramter(15), prf_allg.set_relais_100Ohm));
            ergebnis.Add(messe_widerstand(16, prf_allg.get_paramter(16), prf_allg.set_relais_1300Ohm));
            byte[] temperatur = new byte[2];
            gerate.dev_IOlink.ReadDeviceData(0x92, 0, ref temperatur);
            // The two bytes become an integer and are scaled by 0.1; for example, 235 gives 23.5
            // °C.
            ergebnis.Add(prf_allg.add_pruefergebnis(17, Pruefablauf_rdt.IntFromArray(temperatur) * 0.1, "°C"));
            return ergebnis.All(e => e);
        }

        private bool messe_widerstand(int tol_nr, double ohm, Action<bool> relais)
        {
            // Either a relay switches in a fixed resistor, or the calibrator simulates the
            // parameter value through the matrix. The same flag selects how the path is undone
            // after the read.
            if (Hauptfenster.use_relais_for_ohm)
                relais(true);
            else
            {
                set_speise_ohm(true);
                gerate.dev_kalibrator.setOhmAusgang(ohm);
                gerate.dev_kalibrator.setOutputEnable();
            }
            prf_allg.warten(prf_allg.get_toleranz(tol_nr).Item4);
            byte[] roh = new byte[4];
            gerate.dev_IOlink.ReadDeviceData(0x93, 2, ref roh);
            // Reversing the bytes lets BitConverter read them most significant byte first on a
            // little-endian machine.
            Array.Reverse(roh);
            double gemessen = BitConverter.ToInt32(roh, 0) * -0.0004792213439941406;
            if (Hauptfenster.use_relais_for_ohm)
                relais(false);
            else
                set_speise_ohm(false);
            return prf_allg.add_pruefergebnis(tol_nr, gemessen, "Ohm");
        }

        /// <summary>
        /// Ein Messpunkt: Eingang: Kalibrator auf soll, Rohwert des Moduls (0x93/1); Ausgang:
        /// Modul gibt soll aus (Prozessdaten), das Multimeter misst. Spannung in V, Strom in mA.
        /// </summary>
        private double messpunkt(bool ausgang, bool strom, double soll)
        {
            // For an input, the calibrator is set and enabled, and 250 ms later the raw value at
            // 0x93 subindex 1 is converted. For an output, the target is sent as process data and
            // the multimeter is read.
            if (!ausgang)
            {
                if (strom) gerate.dev_kalibrator.setStromAusgang(soll);
                else gerate.dev_kalibrator.setSpannungAusgang(soll);
                gerate.dev_kalibrator.setOutputEnable();
                Thread.Sleep(250);
                byte[] roh = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x93, 1, ref roh);
                return strom ? Pruefablauf_rdt.get_AnalogFrom_RAW_I(roh) : Pruefablauf_rdt.get_AnalogFrom_RAW_U(roh);
            }
            // Current targets in mA are scaled by 1382.4, so 10 mA gives 13824; voltages use the
            // bipolar S7 conversion of Pruefablauf_rdt.
            int s7 = strom ? (int)(soll * 1382.4) : Pruefablauf_rdt.get_S7FromAnalog_U_Bi(soll);
            // High byte first; for example, 13824 = 0x3600 becomes { 0x36, 0x00 }.
            byte[] aus = { (byte)(s7 >> 8), (byte)s7 };
            byte[] ein = new byte[0];
            gerate.dev_IOlink.ProcessData(aus, ref ein);
            Thread.Sleep(250);
            // Multimeter current is multiplied by 1000 so the result is in mA, like the target.
            return strom ? gerate.dev_multimerter.getStrom() * 1000 : gerate.dev_multimerter.getSpannung();
        }

        /// <summary>Prozesswert des Moduls (Eingang) bzw. gemessener Ausgang am Kontrollpunkt.</summary>
        private double kontrollwert(bool ausgang, bool strom, double soll)
        {
            // An output is measured exactly as during calibration, while an input returns the
            // scaled process value instead of the raw reading.
            if (ausgang)
                return messpunkt(true, strom, soll);
            if (strom) gerate.dev_kalibrator.setStromAusgang(soll);
            else gerate.dev_kalibrator.setSpannungAusgang(soll);
            gerate.dev_kalibrator.setOutputEnable();
            Thread.Sleep(250);
            byte[] prozess = new byte[0];
            // No output data is sent; the returned process data is converted.
            gerate.dev_IOlink.ProcessData(null, ref prozess);
            if (!strom) return Pruefablauf_rdt.get_AnalogFromS7_U_Bi(prozess);
            // The 4-20 types use a different current scaling than the 0-20 types.
            return ist_4_20 ? Pruefablauf_rdt.get_AnalogFromS7_I_hi(prozess) : Pruefablauf_rdt.get_AnalogFromS7_I_full(prozess);
        }

        private void messkreis(bool ausgang, bool strom, bool set)
        {
            // Inputs are fed by the calibrator; outputs put the multimeter into the current or
            // voltage path.
            if (!ausgang) set_speise_kalibrator(set);
            else if (strom) set_messe_strom(set);
            else set_messe_spannung(set);
        }

        /// <summary>
        /// Zweipunktabgleich an den Parametern p1/p2, Kontrolle an p_kontrolle. Gain und Offset
        /// werden mit ihren Re-Abgleich-Fenstern (re_nr, re_nr + 1) bewertet, als Gain-Schritt
        /// über 0,99 (32768 je 0,01) und Offset in Tausendsteln nach 0x62/0x65 geschrieben
        /// (Subindex 1 AIn U, 2 AIn I, 3 AOut U, 4 AOut I) und mit 0xA5 gespeichert.
        /// </summary>
        private bool pruefung_Abgleich(int tol_nr, int re_nr, bool ausgang, bool strom, int p1, int p2, int p_kontrolle)
        {
            pruefling_ein(prf_allg.get_paramter(58));
            prf_allg.wait_IO_Link_ready();
            // Factory mode is opened with the first row's wait time and closed at the end, whether
            // the results passed or not.
            prf_allg.factorymode_open(prf_allg.get_toleranz(tol_nr).Item4);
            messkreis(ausgang, strom, true);
            double soll1 = prf_allg.get_paramter(p1), soll2 = prf_allg.get_paramter(p2);
            double ist1 = messpunkt(ausgang, strom, soll1);
            double ist2 = messpunkt(ausgang, strom, soll2);
            // For example, soll 0 and 10 with ist 0.02 and 9.97 give gain 10 / 9.95 = 1.005025 and
            // offset 0 - 0.02 × 1.005025 = -0.0201.
            Tuple<double, double> abgleich = berechne_abgleich(soll1, soll2, ist1, ist2);
            Hauptfenster.add_debug_log("Abgleich: \t Ist1: " + ist1 + " Ist2: " + ist2 + " Gain: " + abgleich.Item1 + " Offset: " + abgleich.Item2);
            // Ströme werden in A bewertet und angezeigt.
            double faktor = strom ? 0.001 : 1;
            string einheit = strom ? "A" : "V";
            List<bool> ergebnis = new List<bool>();
            // Gain is checked against row tol_nr with window re_nr, and offset against tol_nr + 1
            // with window re_nr + 1. Gain, offset and the store command are sent only if both
            // pass.
            ergebnis.Add(prf_allg.add_pruefergebnis(tol_nr, abgleich.Item1, "", re_nr));
            ergebnis.Add(prf_allg.add_pruefergebnis(tol_nr + 1, abgleich.Item2 * faktor, einheit, re_nr + 1));
            if (ergebnis.All(e => e))
            {
                int subindex = (ausgang ? 3 : 1) + (strom ? 1 : 0);
                // && stops at the first failed write, so 0xA5 is sent only after both values were
                // accepted.
                bool geschrieben = prf_allg.write_io_link(0x62, subindex, abgleich_bytes(abgleich).Item1)
                    && prf_allg.write_io_link(0x65, subindex, abgleich_bytes(abgleich).Item2)
                    && prf_allg.write_io_link(0x61, 0, new byte[] { 0xA5 });
                ergebnis.Add(prf_allg.add_pruefergebnis(tol_nr + 2, geschrieben, ""));
                prf_allg.warten(prf_allg.get_toleranz(tol_nr + 2).Item4, " bis Speicherung durchgeführt ist.");
                double soll = prf_allg.get_paramter(p_kontrolle);
                // The check-point deviation is recorded on row tol_nr + 3; for example, 5.003 V
                // measured at 5 V gives 0.003 V.
                ergebnis.Add(prf_allg.add_pruefergebnis(tol_nr + 3, (kontrollwert(ausgang, strom, soll) - soll) * faktor, einheit));
            }
            // The calibrator is disabled for outputs as well, and always before the matrix opens
            // the path.
            gerate.dev_kalibrator.setOutputDisable();
            messkreis(ausgang, strom, false);
            prf_allg.factorymode_close();
            return ergebnis.All(e => e);
        }

        /// <summary>Gain und Offset, die die Messpunkte (ist) auf die Sollwerte abbilden.</summary>
        public static Tuple<double, double> berechne_abgleich(double soll1, double soll2, double ist1, double ist2)
        {
            // Equal ist values divide by zero and give an infinite or NaN gain.
            double gain = (soll2 - soll1) / (ist2 - ist1);
            return Tuple.Create(gain, soll1 - ist1 * gain);
        }

        /// <summary>Gain als Schritt über 0,99 (32768 je 0,01, UInt16), Offset in Tausendsteln (Int16), je big-endian.</summary>
        public static Tuple<byte[], byte[]> abgleich_bytes(Tuple<double, double> abgleich)
        {
            // For example, gain 1.005025 gives 0.015025 × 100 × 32768 ≈ 49234 = 0xC0 0x52, and
            // offset -0.0201 gives -20 = 0xFF 0xEC. A gain outside about 0.99 to 1.01, or an
            // offset beyond ±32.767, makes Convert throw OverflowException.
            ushort gain = Convert.ToUInt16((abgleich.Item1 - 0.99) * 100 * 32768);
            short offset = Convert.ToInt16(abgleich.Item2 * 1000);
            return Tuple.Create(new[] { (byte)(gain >> 8), (byte)gain }, new[] { (byte)(offset >> 8), (byte)offset });
        }

        /// <summary>Liest die Identifikation zurück und vergleicht sie mit dem, was geschrieben wurde.</summary>
        private bool pruefung_Ueberpruefung()
        {
            pruefling_ein(prf_allg.get_paramter(58));
            prf_allg.wait_IO_Link_ready();
            // The order matches index below; 0x11 is not in that list, so the vendor text is not
            // compared.
            string[] soll = { artikel_gewaehlt.modul_VendorName, artikel_gewaehlt.modul_ProduktName, artikel_gewaehlt.modul_ProduktID,
                              artikel_gewaehlt.modul_ProduktText, Hauptfenster.modul_Serial, artikel_gewaehlt.modul_HardwareRevision };
            int[] index = { 0x10, 0x12, 0x13, 0x14, 0x15, 0x16 };
            bool ok = true;
            for (int i = 0; i < index.Length; i++)
            {
                byte[] daten = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(index[i], 0, ref daten);
                string ist = text(daten);
                // Eine leere Hardware-Revision im Artikel behält die des Moduls.
                bool gleich = soll[i] == "" && index[i] == 0x16 || prf_allg.vergleiche_string(soll[i], ist);
                Hauptfenster.add_debug_log("Überprüfung 0x" + index[i].ToString("X2") + ": \tSoll: " + soll[i] + " Ist: " + ist);
                // Rows 34 to 39 follow index order, and &= keeps reading after a mismatch.
                ok &= prf_allg.add_pruefergebnis(34 + i, gleich, "");
            }
            return ok;
        }

        /// <summary>
        /// FT: der Messwert am Kontrollpunkt des Modultyps (Spannung: Zeile 41, Strom in A: Zeile
        /// 42) mit seinem Re-Abgleich-Fenster (9, 10); ein Wert im Fenster fordert den Re-Abgleich an.
        /// </summary>
        private bool pruefung_Kontrolle_nach_Praegung()
        {
            // Types 0 and 1 skip this check and pass.
            if (artikel_gewaehlt.modul_type <= (byte)typ.HFT_Output_AIN)
                return true;
            bool ausgang = !ist_eingang, strom = ist_strom_typ;
            messkreis(ausgang, strom, true);
            // Every type, outputs included, uses parameters 5 and 8, the check points of the AIn
            // voltage and AIn current groups.
            double soll = prf_allg.get_paramter(strom ? 8 : 5);
            double abweichung = kontrollwert(ausgang, strom, soll) - soll;
            gerate.dev_kalibrator.setOutputDisable();
            messkreis(ausgang, strom, false);
            // Current deviations in mA are scaled to A; for example, 0.02 mA becomes 0.00002 A on
            // row 42.
            return strom ? prf_allg.add_pruefergebnis(42, abweichung * 0.001, "A", 10) : prf_allg.add_pruefergebnis(41, abweichung, "V", 9);
        }
        #endregion
    }
}
