/*
 * Runs the module test sequences for the single-wire input/output, TH and RTD module families,
 * then records the outcome. Each sequence method builds a pruefungen_allg over the form's lists
 * and devices, hands it to a family-specific sequence object, and chains that object's test groups
 * so the first failing group ends the run. The sequence then bumps the gut or schlecht counter,
 * sets geprüft_ok and switches the pass/fail labels. Pruefung_save reads geprüft_ok and the rows
 * in lst_pruefung to write a text file, a signature printout, a database record and a Valdalio
 * database record, each behind its own flag. SHA1 helpers hash files or byte arrays as lowercase
 * hex strings.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.Odbc;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Drawing;

using Pruefsystem.Global;

namespace Pruefsystem
{
    public partial class frm_pruefsystem : Form
    {
        #region Shared

        /// <summary>
        /// Tests a single-wire analog module according to modul_typ and reabgleich_erlauben. A
        /// modul_typ that fits none of the branches changes no counter or label and leaves
        /// geprüft_ok false, though pruefung_reset still runs.
        /// </summary>
        private void only_pruefung_SW_in_out()
        {
            add_debug_log("Modultyp: \t" + modul_typ.ToString());
            geprüft_ok = false;
            // pruef_alle gets the form's list views, hardware devices, units and selected article,
            // and is passed on to ablauf, so both work on the same test state until pruefung_reset
            // at the end.
            var pruef_alle = new pruefungen_allg(this, lst_gruppe, lst_pruefung, hwd_schrank_geraete,einheiten,artikelgewaehlt);
            var ablauf = new Pruefablauf_SW_in_out(this, pruef_alle, hwd_schrank_geraete, artikelgewaehlt);

            // HFT input modules of both variants share one sequence: supply, sensor, data,
            // diagnosis, embossing of module data, LED, then temperature resistor and voltage and
            // current calibration of the analog input.
            if (modul_typ == (byte)typ.HFT_Input_Multi_SW_Brarivik || modul_typ == (byte)typ.HFT_Input_Multi_SW_Valdalio) //HFT-Input-Multi-SW
            {
                // && short-circuits, so a failing group skips every later group and the else
                // branch counts the module as bad. The trailing "true" only lets each group line
                // end with &&.
                if (ablauf.pruefgruppe_Versorgung() &&  //Stromaufnahme
                    ablauf.pruefgruppe_Sensor() &&  //Sensor
                    ablauf.pruefgruppe_data_ohne_factory_mode(false) &&  //Datenprüfung
                    ablauf.pruefgruppe_modul_diag() && //Diagnose
                    ablauf.pruefgruppe_Praegung("Modul Daten", false) &&
                    ablauf.pruefgruppe_LED() &&  //LED
                    ablauf.pruefgruppe_Messwiderstand_Termperatur(false) && //Messwiderstand Temperatur
                    ablauf.pruefgruppe_Ableich_AIn_V(false) && //Abgleich Multi V
                    ablauf.pruefgruppe_Ableich_AIn_I(false) && //Abgleich Multi I
                    true)
                {
                    // gut, schlecht and geprüft_ok are form state; Pruefung_save later reads
                    // geprüft_ok to decide OK or NIO.
                    gut++;
                    geprüft_ok = true;
                    // Invoke runs the label changes on the thread that owns the form, so exactly
                    // one of pass, fail and work stays visible.
                    Invoke(new MethodInvoker(delegate { lbl_pass.Visible = true; lbl_work.Visible = false; lbl_fail.Visible = false; }));
                }
                else
                {
                    schlecht++;
                    geprüft_ok = false;
                    Invoke(new MethodInvoker(delegate { lbl_fail.Visible = true; lbl_work.Visible = false; lbl_pass.Visible = false; }));
                }
            }
            else if (modul_typ == (byte)typ.HFT_Output_Multi_SW)
            {
                // The HFT output sequence matches the input one except that it has no temperature
                // resistor group and calibrates the analog outputs instead of the inputs.
                if (ablauf.pruefgruppe_Versorgung() &&  //Stromaufnahme
                     ablauf.pruefgruppe_Sensor() &&  //Sensor
                     ablauf.pruefgruppe_data_ohne_factory_mode(false) &&  //Datenprüfung
                     ablauf.pruefgruppe_modul_diag() && //Diagnose
                     ablauf.pruefgruppe_Praegung("Modul Daten", false) &&
                     ablauf.pruefgruppe_LED() &&  //LED
                    ablauf.pruefgruppe_Ableich_Aout_V(false) && //Abgleich Multi V
                     ablauf.pruefgruppe_Ableich_Aout_I(false) && //Abgleich Multi I
                     true)
                {
                    gut++;
                    geprüft_ok = true;
                    Invoke(new MethodInvoker(delegate { lbl_pass.Visible = true; lbl_work.Visible = false; lbl_fail.Visible = false; }));
                }
                else
                {
                    schlecht++;
                    geprüft_ok = false;
                    Invoke(new MethodInvoker(delegate { lbl_fail.Visible = true; lbl_work.Visible = false; lbl_pass.Visible = false; }));
                }
            }
            else if ((modul_typ >= (byte)typ.FT_Output_Multi_SW_Brarivik && modul_typ <= (byte)typ.FT_Input_Multi_SW_Valdalio) && (reabgleich_erlauben == true))
            {
                // Reached for any modul_typ from FT_Output_Multi_SW_Brarivik to
                // FT_Input_Multi_SW_Valdalio in the typ ordering when a re-calibration is allowed.
                // Only fertig_gut decides the final pass/fail below.
                add_debug_log("FT Prüfungn mit erlaubten abgleich");
                // fertig_hft_in records whether the temporary HFT re-calibration succeeded, and
                // fertig_gut whether the module ends up good overall. Both start false, so any
                // early failure counts as bad.
                bool fertig_hft_in = false;
                bool fertig_gut = false;
                // The first stage also switches the module to multi mode through an embossing
                // step. If any group here fails, neither flag is set and the module is counted bad
                // without embossing.
                if (ablauf.pruefgruppe_Versorgung() && //Stromaufnahme
                   ablauf.pruefgruppe_Sensor() && //Sensor
                   ablauf.pruefgruppe_data_ohne_factory_mode(false) && //Datenprüfung
                   ablauf.pruefgruppe_modul_diag() &&
                   ablauf.pruefgruppe_LED() &&
                   ablauf.pruefgruppe_Praegung("Modul auf Multi-Mode stellen", false, true) &&
                   ablauf.pruefgruppe_Messwiderstand_Termperatur(false) //Messwiderstand Temperatur
                    )
                {
                    // The module is finished right away only when embossing and its check pass and
                    // re_abgleich is still false. With re_abgleich true the reset is skipped by
                    // short-circuiting and control goes to the else branch.
                    if (ablauf.pruefgruppe_Praegung("Prägung", false) &&
                        ablauf.pruefgruppe_Ueberprüfung_nach_praegung(false) &&
                        re_abgleich == false &&
                        ablauf.pruefgruppe_modul_reset() &&
                        true)
                    {
                        add_debug_log("FT geprägt ohne weitern abgleich. Fertig. Alles gut.");
                        fertig_gut = true;
                    }
                    else
                    {
                        // Re-calibration runs whenever re_abgleich is true, whether the embossing,
                        // its check or the flag made the condition above fail.
                        if (re_abgleich == true)
                        {
                            add_debug_log("FT neuer Abgleich");
                            add_debug_log("Sichern des alten Modultyps");
                            // The FT type and device-type bytes are saved so they can be put back
                            // after the HFT calibration groups have run under the HFT identity.
                            int modultyp_alt = modul_typ;
                            byte[] modulType_alt = artikelgewaehlt.modul_DeviceType;
                            // reset_modul_abgleich stays true only while the re-calibration groups
                            // run and is cleared again further down.
                            reset_modul_abgleich = true;

                            add_debug_log("Schreibe Text in PrüflisteListe");
                            pruef_alle.add_pruefergebnis("only_pruefung() \t Re-Abgleich erforderlich. Starten....", "1", "1", "1", true);
                            // The output FT variant is calibrated as an HFT output module; for any
                            // other type in the FT range the chain below falls through to the
                            // error branch.
                            if (modul_typ == (byte)typ.FT_Output_Multi_SW_Brarivik)  //FT Modul -> AOUT
                            {
                                add_debug_log("FT neuer Abgleich setzte modultyp auf modultyp=15 -> HFT Single Wire Output AOUT");
                                ablauf.set_modultype((byte)typ.HFT_Output_Multi_SW);//HFT Modul -> AOUT

                                // The device-type array is replaced for the duration of the
                                // re-calibration and restored from modulType_alt afterwards.
                                artikelgewaehlt.modul_DeviceType = new byte[] { 0x0a};//HFT Modul -> AOUT
                                // A re-calibration counts as done only if the data embossing, both
                                // output calibrations and the module reset all pass, in that
                                // order.
                                if (ablauf.pruefgruppe_Praegung("Modul Daten Re-Abgleich", false, true) &&
                                   ablauf.pruefgruppe_Ableich_Aout_V(false) && //Abgleich Multi V
                                   ablauf.pruefgruppe_Ableich_Aout_I(false) && //Abgleich Multi I
                                   ablauf.pruefgruppe_modul_reset() &&
                               true)
                                {
                                    add_debug_log("FT-AOUT neuer Abgleich FERTIG Alles GUT");
                                    fertig_hft_in = true;
                                }
                            }
                            else if ((modul_typ == (byte)typ.FT_Input_Multi_SW_Brarivik) || (modul_typ == (byte)typ.FT_Input_Multi_SW_Valdalio))
                            {
                                // Both FT input variants are re-calibrated as the Brarivik HFT
                                // input type; the Valdalio HFT input type is not used here.
                                add_debug_log("FT neuer Abgleich setzte modultyp auf modultyp=16 -> HFT Single Wire Input AIN");
                                ablauf.set_modultype((byte)typ.HFT_Input_Multi_SW_Brarivik);//HFT Modul -> AIN

                                artikelgewaehlt.modul_DeviceType = new byte[] { 0x05 };//HFT Modul -> AIN

                                if (ablauf.pruefgruppe_Praegung("Modul Daten Re-Abgleich", false, true) &&
                                   ablauf.pruefgruppe_Ableich_AIn_V(false) && //Abgleich Multi V
                                   ablauf.pruefgruppe_Ableich_AIn_I(false) && //Abgleich Multi I
                                   ablauf.pruefgruppe_modul_reset() &&
                               true)
                                {
                                    add_debug_log("FT-AIN neuer Abgleich FERTIG Alles GUT");
                                    fertig_hft_in = true;
                                }
                            }
                            else
                            {
                                // A type that lies inside the FT range but is neither the output
                                // nor an input variant cannot be re-calibrated and ends as a
                                // failed run.
                                add_debug_log("ERROR FT neuer Abgleich kein richtiger Modultyp.");
                                fertig_hft_in = false;
                            }
                            // The flags and the saved identity are restored on every path through
                            // the re-calibration, whether it succeeded or not, before the second
                            // embossing attempt.
                            reset_modul_abgleich = false;
                            re_abgleich = false;
                            add_debug_log("Wiederherstellung des modultyps: \t" + modultyp_alt.ToString());
                            ablauf.set_modultype((byte)modultyp_alt);
                            add_debug_log("Wiederherstellung des modultyps BYTE: \t" + modulType_alt?.ToString());
                            artikelgewaehlt.modul_DeviceType = modulType_alt;
                            // Only after a successful re-calibration is the module embossed and
                            // checked again under its restored FT identity. Failing that,
                            // fertig_gut stays false.
                            if (fertig_hft_in == true)
                            {
                                pruef_alle.add_pruefergebnis("only_pruefung() \t Re-Abgleich abgeschlossen.", "1", "1", "1", true);
                                if (ablauf.pruefgruppe_Praegung("Prägung", false) && ablauf.pruefgruppe_Ueberprüfung_nach_praegung(false) &&
                                     ablauf.pruefgruppe_modul_reset() &&
                                    true)
                                {
                                    add_debug_log("Erneute Prägung und Prüfung FERTIG Alles GUT");
                                    fertig_gut = true;
                                }
                            }
                            else
                            {
                                // This result row carries "0" in its fourth argument where the
                                // success row above carries "1", marking the re-calibration as
                                // failed in the result list.
                                pruef_alle.add_pruefergebnis("Re-Abgleich abgeschlossen.", "1", "1", "0", true);
                                add_debug_log("Erneute Prägung fehlerhaft!");
                            }
                        }
                        else
                        {
                            // Embossing, its check or the reset failed while no re-calibration was
                            // requested, so fertig_gut stays false.
                            add_debug_log("Prüfling bei Prägung oder Überprüfung der Prägung feherhaft. Re-Abgleich nicht ausgeführt");
                        }
                    }
                }
                // The counters and labels are updated once for the whole FT flow, after any
                // re-calibration has finished.
                if (fertig_gut == true)
                {
                    gut++;
                    geprüft_ok = true;
                    Invoke(new MethodInvoker(delegate { lbl_pass.Visible = true; lbl_work.Visible = false; lbl_fail.Visible = false; }));
                }
                else
                {
                    schlecht++;
                    geprüft_ok = false;
                    Invoke(new MethodInvoker(delegate { lbl_fail.Visible = true; lbl_work.Visible = false; lbl_pass.Visible = false; }));
                }
            }
            else if ((modul_typ >= (byte)typ.FT_Output_Multi_SW_Brarivik && modul_typ <= (byte)typ.FT_Input_Multi_SW_Valdalio) && (reabgleich_erlauben == false))
            {
                // Without re-calibration the FT module gets one straight chain ending in
                // embossing, its check and a module reset. Any failure counts it as bad, with no
                // second attempt.
                if (ablauf.pruefgruppe_Versorgung() && //Stromaufnahme
                    ablauf.pruefgruppe_Sensor() && //Sensor
                    ablauf.pruefgruppe_data_ohne_factory_mode(false) && //Datenprüfung
                    ablauf.pruefgruppe_modul_diag() &&
                    ablauf.pruefgruppe_LED() &&
                    ablauf.pruefgruppe_Messwiderstand_Termperatur(false) && //Messwiderstand Temperatur
                    ablauf.pruefgruppe_Praegung("Prägung", false) &&
                    ablauf.pruefgruppe_Ueberprüfung_nach_praegung(false) &&
                    ablauf.pruefgruppe_modul_reset() &&
                    true)
                {
                    gut++;
                    geprüft_ok = true;
                    Invoke(new MethodInvoker(delegate { lbl_pass.Visible = true; lbl_work.Visible = false; lbl_fail.Visible = false; }));
                }
                else
                {
                    schlecht++;
                    geprüft_ok = false;
                    Invoke(new MethodInvoker(delegate { lbl_fail.Visible = true; lbl_work.Visible = false; lbl_pass.Visible = false; }));
                }
            }
            // pruefung_reset runs after every branch, including when modul_typ matched none of
            // them.
            pruef_alle.pruefung_reset();
        }

        /// <summary>
        /// Tests a TH module. The HFT and FT types are checked by two separate if statements, which
        /// never both match since modul_typ holds one value; any other type leaves counters and
        /// labels untouched.
        /// </summary>
        private void only_pruefung_TH()
        {
            add_debug_log("INIT-Start Modultyp: \t" + modul_typ.ToString());
            geprüft_ok = false;
            var pruef_alle = new pruefungen_allg(this, lst_gruppe, lst_pruefung, hwd_schrank_geraete, einheiten, artikelgewaehlt);
            var ablauf = new Pruefablauf_th(this, pruef_alle, hwd_schrank_geraete, artikelgewaehlt);
            // The HFT sequence embosses TH production data and then checks temperature
            // measurement, LED, voltage monitoring and the bootloader.
            if (modul_typ == (byte)typ.HFT_TH)
            {
                if (ablauf.pruefgruppe_Versorgung() &&  //Stromaufnahme
                     ablauf.pruefgruppe_data_ohne_factory_mode(false) &&  //Datenprüfung
                     ablauf.pruefgruppe_modul_diag() && //Diagnose
                     ablauf.pruefgruppe_Praegung("TH Fertigungsdaten", false) &&
                     ablauf.pruefgruppe_Temperatur("Temperaturmessung", false) && //Temperaturmessung
                     ablauf.pruefgruppe_LED() &&  //LED
                     ablauf.pruefgruppe_Spannungsüberwachung("Spannungsdiagnose", false) && //Spannungsüberwachung
                    ablauf.pruefgruppe_Bootloader("Bootloader", false) &&
                     true)
                {
                    gut++;
                    geprüft_ok = true;
                    Invoke(new MethodInvoker(delegate { lbl_pass.Visible = true; lbl_work.Visible = false; lbl_fail.Visible = false; }));
                }
                else
                {
                    schlecht++;
                    geprüft_ok = false;
                    Invoke(new MethodInvoker(delegate { lbl_fail.Visible = true; lbl_work.Visible = false; lbl_pass.Visible = false; }));
                }
            }
            if (modul_typ == (byte)typ.FT_TH)
            {
                // The FT sequence runs no data check or embossing. It calibrates, verifies the
                // calibration and ends with a module reset.
                if (
                     ablauf.pruefgruppe_Versorgung() &&  //Stromaufnahme
                     ablauf.pruefgruppe_modul_diag() && //Diagnose
                     ablauf.pruefgruppe_Kalibrierung("Kalibrierung",false) &&
                     ablauf.pruefgruppe_Check_Kalibrierung("Überprüfung",false) &&
                     ablauf.pruefgruppe_LED() &&  //LED
                     ablauf.pruefgruppe_modul_reset() &&
                     true)
                {
                    gut++;
                    geprüft_ok = true;
                    Invoke(new MethodInvoker(delegate { lbl_pass.Visible = true; lbl_work.Visible = false; lbl_fail.Visible = false; }));
                }
                else
                {
                    schlecht++;
                    geprüft_ok = false;
                    Invoke(new MethodInvoker(delegate { lbl_fail.Visible = true; lbl_work.Visible = false; lbl_pass.Visible = false; }));
                }
            }
            // Clears the shared test state whether or not a branch ran.
            pruef_alle.pruefung_reset();
        }

        /// <summary>
        /// Tests an RTD module with the same layout as the TH sequence, but through Pruefablauf_rdt
        /// and with RTD production data.
        /// </summary>
        private void only_pruefung_RTD()
        {
            add_debug_log("INIT-Start Modultyp: \t" + modul_typ.ToString());
            geprüft_ok = false;
            var pruef_alle = new pruefungen_allg(this, lst_gruppe, lst_pruefung, hwd_schrank_geraete, einheiten, artikelgewaehlt);
            var ablauf = new Pruefablauf_rdt(this, pruef_alle, hwd_schrank_geraete, artikelgewaehlt);
            // Group order matters: a failing group stops the chain, so the bootloader is reached
            // only when all earlier groups pass.
            if (modul_typ == (byte)typ.HFT_RTD)
            {
                if (ablauf.pruefgruppe_Versorgung() &&  //Stromaufnahme
                    ablauf.pruefgruppe_data_ohne_factory_mode(false) &&  //Datenprüfung
                     ablauf.pruefgruppe_modul_diag() && //Diagnose
                     ablauf.pruefgruppe_Praegung("RTD Fertigungsdaten", false) &&
                     ablauf.pruefgruppe_Temperatur("Temperaturmessung", false) && //Temperatur
                     ablauf.pruefgruppe_LED() &&  //LED
                     ablauf.pruefgruppe_Spannungsüberwachung("Spannungsdiagnose", false) && //Spannungsüberwachung
                    ablauf.pruefgruppe_Bootloader("Bootloader", false) &&
                     true)
                {
                    gut++;
                    geprüft_ok = true;
                    Invoke(new MethodInvoker(delegate { lbl_pass.Visible = true; lbl_work.Visible = false; lbl_fail.Visible = false; }));
                }
                else
                {
                    schlecht++;
                    geprüft_ok = false;
                    Invoke(new MethodInvoker(delegate { lbl_fail.Visible = true; lbl_work.Visible = false; lbl_pass.Visible = false; }));
                }
            }
            // As in the TH sequence, the FT type is tested with calibration and its verification
            // instead of embossing.
            if (modul_typ == (byte)typ.FT_RTD)
            {
                if (
                     ablauf.pruefgruppe_Versorgung() &&  //Stromaufnahme
                     ablauf.pruefgruppe_modul_diag() && //Diagnose
                     ablauf.pruefgruppe_Kalibrierung("Kalibrierung", false) &&
                     ablauf.pruefgruppe_Check_Kalibrierung("Überprüfung", false) &&
                     ablauf.pruefgruppe_LED() &&  //LED
                     ablauf.pruefgruppe_modul_reset() &&
                     true)
                {
                    gut++;
                    geprüft_ok = true;
                    Invoke(new MethodInvoker(delegate { lbl_pass.Visible = true; lbl_work.Visible = false; lbl_fail.Visible = false; }));
                }
                else
                {
                    schlecht++;
                    geprüft_ok = false;
                    Invoke(new MethodInvoker(delegate { lbl_fail.Visible = true; lbl_work.Visible = false; lbl_pass.Visible = false; }));
                }

            }
            // Runs whether or not a branch ran, as in the other sequences.
            pruef_alle.pruefung_reset();
        }


        /// <summary>
        /// Saves the finished run from lst_pruefung to every output whose flag is set: text file,
        /// signature printout, general database and Valdalio database, in that order. Each output
        /// handles its own errors, so a failure in one does not stop the next.
        /// </summary>
        private void Pruefung_save()
        {
            // With an empty result list nothing is saved, an internal-database error is shown and
            // only the final log entry is written.
            if (lst_pruefung.Items.Count > 0)
            {
                add_debug_log("START");

                // The four parallel arrays hold name, min, max and actual value per row, taken
                // from the item text and subitems 1 to 3. Only the general database output below
                // uses them.
                string[] file_name = new string[lst_pruefung.Items.Count];
                string[] file_min = new string[lst_pruefung.Items.Count];
                string[] file_max = new string[lst_pruefung.Items.Count];
                string[] file_ist = new string[lst_pruefung.Items.Count];

                for (int i = 0; i < lst_pruefung.Items.Count; i++)
                {
                    file_name[i] = lst_pruefung.Items[i].Text;
                    file_min[i] = lst_pruefung.Items[i].SubItems[1].Text;
                    file_max[i] = lst_pruefung.Items[i].SubItems[2].Text;
                    file_ist[i] = lst_pruefung.Items[i].SubItems[3].Text;
                }
                // The file gets 16 header lines, one tab-separated line per result, a blank line
                // and a final status line.
                if (ausgabe_File) //erstellt eine Textdatei mit den Namen der SerNr als Dateinamen im Überwachungsordner
                {
                    add_debug_log("ausgabe_File");
                    // Length is rows plus 18. With 3 rows the array has 21 entries: header at
                    // 0–15, rows at 16–18, blank at 19 and status at 20.
                    string[] data = new string[lst_pruefung.Items.Count + 18];
                    // The same start time is written three ways: the "s" format gives a sortable
                    // date-time, "d" a short date and "T" a long time in the current culture.
                    data[0] = "Date_Time: \t" + String.Format("{0:s}", StartDateTime);
                    data[1] = "Datum: \t" + String.Format("{0:d}", StartDateTime);
                    data[2] = "Uhrzeit: \t" + String.Format("{0:T}", StartDateTime);
                    data[3] = "Gut_geprüft \t" + geprüft_ok.ToString();
                    data[4] = "Serial \t" + lbl_serial.Text.ToString();
                    data[5] = "Auftragsnummer \t" + lbl_Auftragsnummer.Text.ToString();
                    data[6] = "Artikelnummer \t" + lbl_Artikelnummer.Text.ToString();
                    data[7] = "Anz_Pruefung \t" + lst_pruefung.Items.Count.ToString();
                    data[8] = "Dauer \t" + pruef_sec.ToString();
                    data[9] = "Prüfsoftware-Version \t" + version();
                    data[10] = "Hardware-Version \t" + modul_infos_HardwareRevision;
                    data[11] = "Firmeware-Version \t" + modul_infos_FirmwareRevision;
                    data[12] = "MEProductionCode \t" + modul_MEProductionCode;
                    data[13] = "SerialNumber \t" + modul_Serial;
                    data[14] = "";
                    data[15] = "Name der Prüfung\tmin\tmax\tist";
                    for (int i = 0; i < lst_pruefung.Items.Count; i++)
                    {
                        data[i + 16] = lst_pruefung.Items[i].Text + "\t" + lst_pruefung.Items[i].SubItems[1].Text + "\t" + lst_pruefung.Items[i].SubItems[2].Text + "\t" + lst_pruefung.Items[i].SubItems[3].Text + "\t";
                    }
                    // The last two slots are filled by position from the end, so they stay right
                    // after the result rows for any row count.
                    data[data.Length - 2] = "";
                    // HFT is checked before FT. An empty configured name falls back to the
                    // Station3_HFT or Station3_FT label, and with neither flag set the plain
                    // Station3 label is used, followed by OK or NIO.
                    if (geprüft_ok)
                    {
                        if (HFT)
                            if (ausgabe_file_name_HFT == "") data[data.Length - 1] = "[Station3_HFT]=[OK]"; else data[data.Length - 1] = "[" + ausgabe_file_name_HFT + "]=[OK]";
                        else if (FT)
                            if (ausgabe_file_name_FT == "") data[data.Length - 1] = "[Station3_FT]=[OK]"; else data[data.Length - 1] = "[" + ausgabe_file_name_FT + "]=[OK]";
                        else data[data.Length - 1] = "[Station3]=[OK]";
                    }
                    else
                    {
                        if (HFT)
                            if (ausgabe_file_name_HFT == "") data[data.Length - 1] = "[Station3_HFT]=[NIO]"; else data[data.Length - 1] = "[" + ausgabe_file_name_HFT + "]=[NIO]";
                        else if (FT)
                            if (ausgabe_file_name_FT == "") data[data.Length - 1] = "[Station3_FT]=[NIO]"; else data[data.Length - 1] = "[" + ausgabe_file_name_FT + "]=[NIO]";
                        else data[data.Length - 1] = "[Station3]=[NIO]";
                    }

                    try
                    {
                        // The file is named after the serial shown on the form and lives in
                        // ausgabe_file_speicherort.
                        string dateiname = lbl_serial.Text + ".txt";
                        //prüft ob Datei vorhanden
                        if ((!File.Exists(ausgabe_file_speicherort + "\\" + dateiname)) && (!ausgabe_file_vorhanden))
                        {
                            //schreibe Datei
                            File.WriteAllText(ausgabe_file_speicherort + "\\" + dateiname, "Erstellt von Prüfsystem-IO-Link, Version: " + version() + ", Time: " + DateTime.Now.ToString() + Environment.NewLine);
                        }
                        // The file gets its creation line only when it does not exist yet and
                        // ausgabe_file_vorhanden is false. AppendAllLines then adds this run's
                        // block, creating the file if it is still missing.
                        system_pause(500);
                        File.AppendAllLines(ausgabe_file_speicherort + "\\" + dateiname, data); //erstellt eine Textdatei mit den Namen der SerNr als Dateinamen im Überwachungsordner
                    }
                    catch
                    {
                        // Any exception in writing, for example an unreachable folder, shows this
                        // same message and skips the file output.
                        MessageBox.Show("Konnte Ergebnis nicht an Datei anhängen. Datei nicht vorhanden", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                }
                // The form is built with this window and true, then shown and closed at once, so
                // no window stays open.
                if (ausgabe_Unterschrift) //gibt Prüfergebnisse auf speziellen Druckern aus
                {
                    add_debug_log("Ausgabe_Unterschrift");
                    frm_ausgabe_unterschrift fau = new frm_ausgabe_unterschrift(this, true);
                    fau.Show();
                    fau.Close();
                }
                if (ausgabe_Database) //speichert Ergebnisse auf Datenbank ab
                {
                    add_debug_log("Ausgabe_Database");
                    // db is declared outside the try so the finally block can disconnect whatever
                    // connection was made, even if a later step throws.
                    datenbank db = null;
                    try
                    {
                        string ok_nio = "";

                        // Schema and tables are created before rows are added, and the connection
                        // is opened between those steps, in the order given here.
                        db = new datenbank(ausgabe_data_adress, ausgabe_data_user, ausgabe_data_pass, ausgabe_data_name , config_dir);
                        db.create_schemata();
                        db.connect_to_DB();
                        db.create_produkttable();
                        db.create_ergebnis_table();
                        // ok_nio joins every entry of lst_ok_nio with a trailing comma, for
                        // example "1,0,1," for three rows.
                        for (int i = 0; i < lst_ok_nio.Items.Count; i++)
                        {
                            ok_nio += lst_ok_nio.Items[i].ToString();
                            ok_nio += ",";
                        }
                        // The two trailing text fields are always passed as "nicht definiert", and
                        // the module type goes in as the name from get_modul_name.
                        db.add_product(geprüft_ok, lbl_serial.Text.ToString(), lbl_Auftragsnummer.Text.ToString(), lbl_Artikelnummer.Text.ToString(), get_modul_name(modul_typ), lst_pruefung.Items.Count, pruef_sec, ok_nio, version(),  "nicht definiert", "nicht definiert", StartDateTime);
                        try
                        {
                            // Rows are matched to lst_ok_nio by index. If that list has fewer
                            // entries than lst_pruefung, the indexing throws and the inner catch
                            // shows its message, leaving the product row already written.
                            for (int i = 0; i < file_name.Length; i++)
                            {
                                bool geprueft_i;
                                // A row counts as passed only when its lst_ok_nio entry reads
                                // exactly "1".
                                if (lst_ok_nio.Items[i].ToString() == "1") geprueft_i = true; else geprueft_i = false;
                                db.add_ergebnis(geprueft_i, file_name[i], file_min[i], file_max[i], file_ist[i]);
                            }
                        }
                        catch
                        {
                            MessageBox.Show("Datenbankfehler! Konnte dynamische Values nicht richtig generieren", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    catch (Exception er)
                    {
                        MessageBox.Show("Datenbankfehler: \n" + er.Message.ToString(), "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        // Disconnecting runs after success and after either error message, but
                        // only if the constructor returned an object.
                        if (db != null) db.disconnect_to_DB();
                    }
                }
                // The Valdalio save returns a bool that is not checked here; save_valdalio_db
                // shows its own error messages.
                if (ausgabe_valdalio_db)  //Valdalio Datenbank
                {
                    add_debug_log("Ausgabe_valdalio_db");
                    // In debug mode this shows whether the worker thread is still running when the
                    // save starts.
                    if (debug_infos)
                    {
                        MessageBox.Show("PrüfungsThread - Status: " + worker.IsAlive.ToString());
                    }

                    //Valdalio Datenbank Speichern
                    if (ausgabe_valdalio_db_only_good) { if (geprüft_ok) save_valdalio_db(geprüft_ok); }
                    // With the only-good flag set, failed modules are not written to the Valdalio
                    // database; otherwise every result is written with its pass state.
                    if (!ausgabe_valdalio_db_only_good) { save_valdalio_db(geprüft_ok); }
                }

            }
            else
            {
                MessageBox.Show("Interner Datenbankfehler", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            add_debug_log("FERTIG");
        }

        /// <summary>
        /// This maps a type number to its display name, with "noname" for anything not listed.
        /// HFT_Output_Multi_SW is stored under the name ending in _Brarivik.
        /// </summary>
        public string get_modul_name(int modul_typ)
        {
            // The checks compare against typ values cast to byte, so a number outside byte range
            // matches nothing and returns the default.
            string nn = "noname";
            if (modul_typ == (byte)typ.HFT_Input_AIN) { nn = "HFT_Input_AIN"; } //HFT_INput_AUN
            else if (modul_typ == (byte)typ.HFT_Output_AIN) { nn = "HFT_Output_AIN"; } //HFT_Output_AUN

            else if (modul_typ == (byte)typ.FT_Output_Multi) { nn = "FT_Output_Multi"; } //FT_Output_Multi
            else if (modul_typ == (byte)typ.FT_Output_0_10) { nn = "FT_Output_0_10"; } //FT_Output_0_10
            else if (modul_typ == (byte)typ.FT_Output_10_10) { nn = "FT_Output_10_10"; } //FT_Output_10_10
            else if (modul_typ == (byte)typ.FT_Output_0_20) { nn = "FT_Output_0_20"; } //FT_Output_0_20
            else if (modul_typ == (byte)typ.FT_Output_4_20) { nn = "FT_Output_4_20"; } //FT_Output_4_20

            else if (modul_typ == (byte)typ.FT_Input_Multi) { nn = "FT_Input_Multi"; } //FT_Input_Multi
            else if (modul_typ == (byte)typ.FT_Input_0_10) { nn = "FT_Input_0_10"; } //FT_Input_0_10
            else if (modul_typ == (byte)typ.FT_Input_10_10) { nn = "FT_Input_10_10"; } //FT_Input_10_10
            else if (modul_typ == (byte)typ.FT_Input_0_20) { nn = "FT_Input_0_20"; } //FT_Input_0_20
            else if (modul_typ == (byte)typ.FT_Input_4_20) { nn = "FT_Input_4_20"; } //FT_Input_4_20

            else if (modul_typ == (byte)typ.FT_Output_Multi_SW_Brarivik) { nn = "FT_Output_Multi_SW_Brarivik"; } //FT_Output_Multi_SW_Brarivik
            else if (modul_typ == (byte)typ.FT_Input_Multi_SW_Brarivik) { nn = "FT_Input_Multi_SW_Brarivik"; } //FT_Input_Multi_SW

            else if (modul_typ == (byte)typ.FT_Input_Multi_SW_Valdalio) { nn = "FT_Input_Multi_SW_Valdalio"; } //FT_Input_Multi_SW_Valdalio

            else if (modul_typ == (byte)typ.HFT_Output_Multi_SW) { nn = "HFT_Output_Multi_SW_Brarivik"; } // HFT_Output_Multi_SW_Brarivik
            else if (modul_typ == (byte)typ.HFT_Input_Multi_SW_Brarivik) { nn = "HFT_Input_Multi_SW_Brarivik"; } // HFT_Input_Multi_SW_Brarivik
            else if (modul_typ == (byte)typ.HFT_Input_Multi_SW_Valdalio) { nn = "HFT_Input_Multi_SW_Valdalio"; } // HFT_Input_Multi_SW_Valdalio

            else if (modul_typ == (byte)typ.HFT_RTD) { nn = "HFT_RTD"; } // HFT_RTD
            else if (modul_typ == (byte)typ.FT_RTD) { nn = "FT_RTD"; } // FT_RTD

            else if (modul_typ == (byte)typ.HFT_TH) { nn = "HFT_TH"; } // HFT_TH
            else if (modul_typ == (byte)typ.FT_TH) { nn = "FT_TH"; } // FT_TH

            return nn;
        }
        /// <summary>
        /// Writes one test case and one test step per row of lst_pruefung into the Valdalio record.
        /// It returns true without writing when ausgabe_valdalio_db_enzel is off.
        /// </summary>
        private bool save_valdalio_db_pruefergebnisse(valdalio_db data)
        {
            // The row index plus one is used as the test number, so numbering starts at 1.
            if (ausgabe_valdalio_db_enzel)
            {
                try
                {
                    for (int i = 0; i < lst_pruefung.Items.Count; i++)
                    {
                        Boolean pr_ok = false;
                        string name = lst_pruefung.Items[i].Text;

                        // A row's pass state is read from its background color: only YellowGreen
                        // counts as passed.
                        if (lst_pruefung.Items[i].BackColor == Color.YellowGreen) pr_ok = true;
                        // Min, max and actual texts are split into a number part and a unit part;
                        // only the actual value's unit is stored.
                        Tuple<string, string> extractedValuemin  = ExtractNumbers(lst_pruefung.Items[i].SubItems[1].Text);
                        Tuple<string, string> extractedValuemax = ExtractNumbers(lst_pruefung.Items[i].SubItems[2].Text);
                        Tuple<string, string> extractedValueist = ExtractNumbers(lst_pruefung.Items[i].SubItems[3].Text);
                        // When one limit column is empty, the other limit's text fills in for it,
                        // so both limits share one value.
                        if (lst_pruefung.Items[i].SubItems[1].Text == "") extractedValuemin = ExtractNumbers(lst_pruefung.Items[i].SubItems[2].Text); //min leer, Text beinhaltet nur wort "SUPER-OK!"
                        if (lst_pruefung.Items[i].SubItems[2].Text == "") extractedValuemax = ExtractNumbers(lst_pruefung.Items[i].SubItems[1].Text); //max leer, Text beinhaltet nur wort "SUPER-OK!"
                        // With both limits empty, both take the actual value's text, which usually
                        // leaves a text entry in all three fields.
                        if ((lst_pruefung.Items[i].SubItems[1].Text == "") && (lst_pruefung.Items[i].SubItems[2].Text == ""))//min und max sind leer, Text beinhaltet "Fehler" oder Ähnliches
                        {
                            extractedValuemin = ExtractNumbers(lst_pruefung.Items[i].SubItems[3].Text);
                            extractedValuemax = ExtractNumbers(lst_pruefung.Items[i].SubItems[3].Text);
                        }
                        // A unit of "" becomes "Keine Einheit". A text value yields the unit
                        // "TEXT" from ExtractNumbers.
                        string einheit = extractedValueist.Item2;
                        if (einheit == "") einheit = "Keine Einheit";
                        string min = extractedValuemin.Item1;
                        string max = extractedValuemax.Item1;
                        string ist = extractedValueist.Item1;

                        if (debug_infos)
                            if ((min.Length > 28) || (max.Length > 28) || (ist.Length > 28))
                                MessageBox.Show("Min: " + min + " ---Länge: " + min.Length.ToString() + "\n" + "Max: " + max + " ---Länge: " + max.Length.ToString() + "\n" + "ist: " + ist + " ---Länge: " + ist.Length.ToString(), "info");
                        //kürzen der strings, da die Db nur 28 Zeichen in der Spalte erlaubt
                        if (min.Length > 28) min = min.Substring(0, 28);
                        // Each of min, max and actual is cut to its first 28 characters
                        // independently, so a value of 30 characters keeps 28 and a shorter one is
                        // unchanged.
                        if (max.Length > 28) max = max.Substring(0, 28);
                        if (ist.Length > 28) ist = ist.Substring(0, 28);
                        {
                            // The three writes short-circuit: if the test case fails, neither the
                            // constant nor the step is written for that row.
                            if ((!data.set_TestcaseResult(name, i + 1, pr_ok)) || (!data.set_Constant(einheit)) || (!data.set_TeststepResult(name, einheit, ist, min, max, i + 1)))
                            {
                                if (debug_infos)
                                {
                                    MessageBox.Show("Fehler beim Speicher der Prüfergebnisse");
                                }
                                // The first failing row ends the method, so later rows are not
                                // written and save_valdalio_db treats the whole save as failed.
                                return false;
                            }
                        }
                    }
                    return true;
                }
                catch
                {
                    if (debug_infos)
                    {
                        MessageBox.Show("Catch-Fehler beim Speicher der Prüfergebnisse");
                    }
                    // Any exception during extraction or writing also makes the save fail.
                    return false;
                }
            }
            else return true;
        }
        /// <summary>
        /// Adds a fixed "Laserablauf" test case with step 0 and values "0.0" only when the laser
        /// flag is set, the module passed and HFT is true. Every other combination returns true
        /// without writing, and only a failed write or an exception returns false.
        /// </summary>
        private bool save_valdalio_db_laser(valdalio_db data, bool pruef_ok)
        {
            try
            {
                if (ausgabe_valdalio_db_laser)
                    if (pruef_ok)
                    {
                        if (HFT)
                        {
                            if (debug_infos)
                            {
                                MessageBox.Show("Valdalio Laser eintrag wird ausgeführt");
                            }
                            if ((!data.set_TestcaseResult("Laserablauf", 0)) || (!data.set_Constant("Ohne Einheit")) || (!data.set_TeststepResult("Laserablauf", "Ohne Einheit", "0.0", "0.0", "0.0", 0)))
                                return false;
                            return true;
                        }
                        return true;
                    }
                    else return true;
                return true;
            }
            catch
            {
                return false;
            }
        }
        //HFT = 0, FT = 1
        public bool save_valdalio_db(bool pruef_ok)
        {
            // Opens a Valdalio database session, writes the header data and then the protocol, the
            // laser entry, the per-row results and the product record. Any failure returns false.
            if (debug_infos) MessageBox.Show("Valdalio Datenbank: Speichervorgang gestartet");
            // i counts failed connection attempts for the retry loop below.
            int i = 0;
            //speicher aufrufen
            try
            {
                valdalio_db data = new valdalio_db(Valdalio_DB_UID, Valdalio_DB_PWD, Valdalio_DB_Database, Valdalio_DB_server, Valdalio_DB_pruefgeraet_nr, Valdalio_DB_File_Pfad, provider);
                // Up to 10 connection attempts are made, each failure followed by one second of
                // sleep, so an unreachable server delays about 10 seconds before the link check.
                while ((i < 10) && (!data.Database_verbinde()))
                {
                    i++;
                    Thread.Sleep(1000);
                }

                // The link is checked again after the loop, so success of a connection attempt
                // alone is not taken as proof of a working link.
                if ((data.check_Database_link() != true))
                {
                    if (debug_infos) MessageBox.Show("Valdalio Datenbank Verbidnungsstatus: " + data.check_Database_link().ToString(), "Datenbanklink");
                    MessageBox.Show("Valdalio Datenbankfehler", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // The MAC field is always written as "0".
                string mac = "0";
                if (debug_infos) MessageBox.Show("Valdalio Datenbank S " + lbl_Auftragsnummer.Text + "\nSerienNr:" + lbl_serial.Text + "\nModulMac:" + mac + "\nPruefDauer:" + pruef_sec.ToString() + " \nGUT:" + pruef_ok.ToString(), "Datenbank - Set Data");
                // art stays 99 when neither flag is set. If both HFT and FT are true, FT wins
                // because its assignment comes last.
                int art = 99;
                if (HFT) art = 0;
                if (FT) art = 1;
                data.set_data(lbl_Auftragsnummer.Text, lbl_serial.Text, mac, "", pruef_sec, StartDateTime, art, pruef_ok);

                // Steps run in order and short-circuit. A false result from any step skips the
                // later ones, and the database is closed on both the success and the false path.
                if ((data.set_TestProtocol()) && (save_valdalio_db_laser(data, pruef_ok)) && (save_valdalio_db_pruefergebnisse(data)) && (data.set_Produkt()))
                {
                    data.Database_schließen();
                    return true;
                }
                data.Database_schließen();
                return false;
            }
            catch
            {
                // Exceptions from constructing, connecting or writing end here with a generic
                // message and false.
                MessageBox.Show("Valdalio Datenbankfehler", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        private Tuple<string, string> ExtractNumbers(string strValue)
        {
            // Splits a measured-value text into its number characters and everything else, for
            // example "12.5 mA" gives "12.5" and " mA", with the space kept in the unit.
            string min = string.Empty; //z.b. Zahl
            string einheit = string.Empty; //z.b. Einheit A oder W
            //weil "Nr" in den Prüfungen vorkommt, wird der string als Text übersrungen, der aktuell noch negative Zahl wird dann als Text weitergegeben an den Erweiterten Datenbankeingabe
            if (strValue.Contains("Nr") || strValue.Contains("Fehler")|| strValue.Contains("Error") || strValue.Contains("Bilder")) return Tuple.Create(strValue, "TEXT");
            else
            {
                // Only ASCII digits decide whether the value is numeric. A text with none, such as
                // "SUPER-OK!", comes back whole with the unit "TEXT".
                if (new[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" }.Any(strValue.Contains))
                {
                    foreach (char c in strValue.ToCharArray())
                    {
                        // Characters are sorted one by one, so a minus sign goes into the unit
                        // part: "-3.2V" yields "3.2" and "-V".
                        if (char.IsNumber(c) || c==',' || c=='.') min += c;
                        else einheit += c;
                    }
                    return Tuple.Create(min, einheit);
                }
                else
                {
                   return Tuple.Create(strValue, "TEXT");
                }
            }
        }
        #endregion

        #region globale Funktionen
        /// <summary>
        /// Returns the name of the last row in lst_pruefung and expects at least one row to exist.
        /// </summary>
        public string get_last_error()
        {
            int i = lst_pruefung.Items.Count - 1;
            return lst_pruefung.Items[i].Text;
        }
        #endregion

        #region SHA1 stuff

        #region Hash Generierung
        //filename = pfad+name der Datei
        public bool make_hash(string filename, int modultyp, int firmware)
        {
            // Any exception, such as a missing file or an index outside the hash array, returns
            // false and leaves hash unchanged.
            try
            {
                // SHA1 over the whole file content gives 20 bytes, which become 40 lowercase hex
                // characters.
                SHA1CryptoServiceProvider sSHA1 = new SHA1CryptoServiceProvider();
                byte[] data, result;
                string SHA1Hash = null;
                string hextemp = null;

                data = ReadFile(filename);
                result = sSHA1.ComputeHash(data);
                for (int i = 0; i < result.Length; i++)
                {
                    // Convert.ToString with base 16 gives lowercase hex without a leading zero, so
                    // 0x0a becomes "a" and is padded to "0a" to keep two characters per byte.
                    hextemp = Convert.ToString(result[i], 16);
                    if (hextemp.Length == 1) hextemp = "0" + hextemp;
                    SHA1Hash = SHA1Hash + hextemp;
                }
                // Each module type has three slots in hash: modultyp 2 with firmware 1 is stored
                // at index 7.
                hash[modultyp * 3 + firmware] = SHA1Hash;
                return true;
            }
            catch
            {
                return false;
            }
        }

        //nimmt byte Array um den Hash zu errechnen
        public string make_hash_byt(byte[] arrayData)
        {
            // Returns the same lowercase 40-character hex form as make_hash, or "Fehler" if
            // hashing throws, for example on a null array.
            try
            {
                SHA1CryptoServiceProvider sSHA1 = new SHA1CryptoServiceProvider();
                byte[] result;
                string SHA1Hash = null;
                string hextemp = null;

                result = sSHA1.ComputeHash(arrayData);
                for (int i = 0; i < result.Length; i++)
                {
                    hextemp = Convert.ToString(result[i], 16);
                    if (hextemp.Length == 1) hextemp = "0" + hextemp;
                    SHA1Hash = SHA1Hash + hextemp;
                }
                return SHA1Hash;
            }
            catch
            {
                return "Fehler";
            }
        }

        /// <summary>
        /// Reads the whole file into one buffer sized to its length and closes the stream in
        /// finally, even when reading throws.
        /// </summary>
        private byte[] ReadFile(string filePath)
        {
            byte[] buffer;
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            try
            {
                // Read may return fewer bytes than asked, so the loop keeps reading at offset sum
                // until the buffer is full and Read returns 0.
                int length = (int)fileStream.Length;  // get file length
                buffer = new byte[length];            // create buffer
                int count;                            // actual number of bytes read
                int sum = 0;                          // total number of bytes read

                // read until Read method returns 0 (end of the stream has been reached)
                while ((count = fileStream.Read(buffer, sum, length - sum)) > 0)
                    sum += count;  // sum is a buffer offset for next reading
            }
            finally
            {
                fileStream.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Concatenates the ASCII bytes of each string with no separator between them, so {"AB",
        /// "", "C"} gives the three bytes of "ABC".
        /// </summary>
        public byte[] string_arr_tobyte_arr(string[] data)
        {
            //Umwandlung Array string to byte
            byte[] outData = new byte[0];
            int bytecounter = 0;
            for (int i = 0; i < data.Length; i++)
            {
                // Empty strings add no bytes and are skipped.
                if (data[i] == "")
                {

                    continue;
                }
                // Encoding.ASCII replaces every non-ASCII character with a question mark byte.
                byte[] convert = System.Text.Encoding.ASCII.GetBytes(data[i]);
                // The output array grows by each string's length. bytecounter always equals the
                // old length, so each copy lands right after the previous one.
                Array.Resize<byte>(ref outData, outData.Length + convert.Length);
                System.Buffer.BlockCopy(convert, 0, outData, bytecounter, convert.Length);
                bytecounter = outData.Length;
            }
            return outData;
        }
        #endregion

        #endregion

        private void TSM_Pruefgruppeausw_Click(object sender, EventArgs e)
        {
            // The menu item disables itself on the first click and is not enabled again in this
            // code.
            TSM_Pruefgruppeausw.Enabled = false;
        }

    }
}
