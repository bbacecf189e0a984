/*
 * Runs the order-driven test workflow of the station form. An endless poll in check_cube mirrors
 * whether a test is running onto cube bit 1 and decodes the upper and lower adapter codings from
 * cube inputs. erfasse_auftrag captures an order, and init_prüfung runs the supervisor log and
 * file checks before handing over to pruefung_neu; pruefung_auto runs the same per-unit test
 * without serial entry. For each unit, only_pruefung runs on a worker thread while the UI thread
 * pumps messages. The worker sets gut, schlecht and geprüft_ok, which the loop reads afterwards to
 * log, save and release the adapter.
 */
using System;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

using BIB_Schichtfuehrer;
using System.Text;
using DeviceLib;
using Pruefsystem.Global;

namespace Pruefsystem
{
	public partial class frm_pruefsystem : Form
	{
        #region sonstige Funktionen

        /// <summary>
        /// Rebuilds the two nine-character adapter codings from cube inputs: bits 17 down to 9 give
        /// the lower (UT) string and bits 33 down to 25 give the upper (OT) string, highest bit
        /// first. The strings are then converted into adapter_typ_OT and adapter_typ_UT, which
        /// erfasse_auftrag tests against zero.
        /// </summary>
        private void check_cube_adapter_UT_OT()
        {
            // The existing string is edited in place, so adapter_bin_UT must already be at least
            // nine characters long or the indexer throws; any characters after the ninth are kept
            // unchanged.
            StringBuilder bin_wert_UT = new StringBuilder(hwd_schrank_info.adapter_bin_UT);
            if (hwd_schrank_geraete.dev_cube.get_bit(17)) bin_wert_UT[0] = '1';
            else bin_wert_UT[0] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(16)) bin_wert_UT[1] = '1';
            else bin_wert_UT[1] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(15)) bin_wert_UT[2] = '1';
            else bin_wert_UT[2] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(14)) bin_wert_UT[3] = '1';
            else bin_wert_UT[3] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(13)) bin_wert_UT[4] = '1';
            else bin_wert_UT[4] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(12)) bin_wert_UT[5] = '1';
            else bin_wert_UT[5] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(11)) bin_wert_UT[6] = '1';
            else bin_wert_UT[6] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(10)) bin_wert_UT[7] = '1';
            else bin_wert_UT[7] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(9)) bin_wert_UT[8] = '1';
            else bin_wert_UT[8] = '0';

            // Example: with only input bit 9 set, the first nine characters become "000000001".
            hwd_schrank_info.adapter_bin_UT = bin_wert_UT.ToString();

            // Same mapping shifted by 16: bit 33 lands in position 0 and bit 25 in position 8.
            StringBuilder bin_wert_OT = new StringBuilder(hwd_schrank_info.adapter_bin_OT);
            if (hwd_schrank_geraete.dev_cube.get_bit(33)) bin_wert_OT[0] = '1';
            else bin_wert_OT[0] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(32)) bin_wert_OT[1] = '1';
            else bin_wert_OT[1] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(31)) bin_wert_OT[2] = '1';
            else bin_wert_OT[2] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(30)) bin_wert_OT[3] = '1';
            else bin_wert_OT[3] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(29)) bin_wert_OT[4] = '1';
            else bin_wert_OT[4] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(28)) bin_wert_OT[5] = '1';
            else bin_wert_OT[5] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(27)) bin_wert_OT[6] = '1';
            else bin_wert_OT[6] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(26)) bin_wert_OT[7] = '1';
            else bin_wert_OT[7] = '0';
            if (hwd_schrank_geraete.dev_cube.get_bit(25)) bin_wert_OT[8] = '1';
            else bin_wert_OT[8] = '0';

            hwd_schrank_info.adapter_bin_OT = bin_wert_OT.ToString();

            // Both numeric types are derived only after both strings are stored, so they always
            // come from the same pass over the inputs.
            hwd_schrank_info.adapter_typ_OT = BinToInt(hwd_schrank_info.adapter_bin_OT);
            hwd_schrank_info.adapter_typ_UT = BinToInt(hwd_schrank_info.adapter_bin_UT);
        }

		/// <summary>
		/// Never returns, so it has to run on a thread of its own. Every 100 ms, while
		/// cube_aktualisieren is set, it reads the start input and writes the running state back to
		/// the cube.
		/// </summary>
		public void check_cube()
		{

			while (true)
			{
				Thread.Sleep(100);
				if (cube_aktualisieren)
				{
					cube_check_laeuft = true;
					// Bit 1 is read before it is overwritten below, so start and stop reflect the
					// cube state at the start of this pass; stop is always the inverse of start.
					start = hwd_schrank_geraete.dev_cube.get_bit(1);
					stop = !start;

					// pruefung_laeuft is set by the test loops while the worker thread is alive
					// and cleared after saving, so bit 1 follows the test run with up to 100 ms
					// delay.
					if (pruefung_laeuft) hwd_schrank_geraete.dev_cube.Set_Bit(1, true);
					else hwd_schrank_geraete.dev_cube.Set_Bit(1, false);
                    // The adapter coding is re-read only when fixture checking is enabled and the
                    // cube is not ignored. Otherwise the adapter types keep their last values (with
                    // "Adapter-Cube ignorieren", the HFT adapter check_cube_adapter set).
                    if(hwd_schrank_info.check_pruefadapter && !ignorAdapterCubeToolStripMenuItem.Checked) check_cube_adapter_UT_OT(); 
                }
				// Cleared after every pass, including passes where updating is switched off, so it
				// is true only while the block above is executing.
				cube_check_laeuft = false;
			}

		}

		/// <summary>
		/// Captures a new order. With restart false it clears the order labels and counters and
		/// opens the capture dialog; with restart true the previous order data and counts are kept.
		/// With auto set, the test starts only when article, order and quantity labels are all
		/// filled.
		/// </summary>
		private void erfasse_auftrag(bool auto, bool restart)
		{
			if (!restart)
			{
				Application.DoEvents();
				lbl_serial.Text = "";                       //Aktuelle Seriennummer zurücksetzen

				lbl_Artikelnummer.Text = "";                //Aktuelle Artikelnummer zurücksetzen
				lbl_Auftragsnummer.Text = "";               //Aktuelle Auftragsnummer zurücksetzen
				lbl_menge.Text = "";                        //Aktuelle Auftragsmenge zurücksetzen

				insgesamt = 0;
				gut = 0;
				schlecht = 0;

				//alle anzeige Labels auf unsichtbar setzen
				lbl_work.Visible = false;
				lbl_pass.Visible = false;
				lbl_fail.Visible = false;
				lbl_ignore.Visible = false;

                // Each side must either be ignored or report a non-zero adapter type. Example:
                // upper type 3 and lower type 0 with the lower side not ignored skips the dialog
                // outside Debug builds.
                if ((ignor_Adapter_OT || hwd_schrank_info.adapter_typ_OT != 0) && (ignor_Adapter_UT || hwd_schrank_info.adapter_typ_UT != 0))
                {
                    frm_erfassung erfassung = new frm_erfassung(this, hwd_schrank_info.adapter_typ_OT, hwd_schrank_info.adapter_typ_UT);
                    erfassung.ShowDialog();
                }
                else if (version() == "Debug")
                {
                    // In Debug builds the dialog opens even without a recognized adapter, passing
                    // whatever types were last decoded.
                    frm_erfassung erfassung = new frm_erfassung(this, hwd_schrank_info.adapter_typ_OT, hwd_schrank_info.adapter_typ_UT);
                    erfassung.ShowDialog();
                }
            }

			// The three labels were just cleared when restart is false, so this passes only if
			// they were filled while the capture dialog was open.
			if (auto && lbl_Artikelnummer.Text != "" && lbl_Auftragsnummer.Text != "" && lbl_menge.Text != "")
				init_prüfung();// Übergabe an den Ablauf
		}

		//Variablen für die Prüfung wieder zurück setzten
		private void init_prüfung()
		{
			// Shows the current counters, clears the result lists and start/stop flags, then
			// builds and checks the supervisor state before entering the test loop.
			lbl_ges.Text = insgesamt.ToString();
			lbl_anz_gut.Text = gut.ToString();
			lbl_anz_schlecht.Text = schlecht.ToString();
			lbl_serial.Text = "";
			start = false;
			stop = false;
			lst_pruefung.Items.Clear();
			lst_ok_nio.Items.Clear();
			lst_gruppe.Items.Clear();



			// The shift-supervisor object is built per order and needs the order quantity as a
			// number. An empty or non-numeric quantity throws here and ends in the generic error
			// message below, and no unit is tested.
			if (schichtfuehrer)
			{
				try
				{

					// The quantity label is converted here, so the same conversion in the test
					// loop's condition will not fail later for this order.
					schicht = new BIB_Schichtfuehrer.schichtfuehrer(this.Schichtfuehrer_Log_pfad, this.Schichtfuehrer_sicherung_pfad, this.Schichtfuehrer_Passwort, version(),
																   this.lbl_Auftragsnummer.Text, System.Convert.ToInt32(this.lbl_menge.Text), this.Schichtfuehrer_serial_retry, this.Schichtfuehrer_max_err_auft);




					//Prüfen ob der Logfile manipuliert wurde
					if (schicht.check_log_manipulation())
						if (MessageBox.Show("Die LogDatei wurde manipuliert. \n Soll die Sicherung wiederhergestellt werden?", "Manipulation", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
						{
							// Restoring the backup needs the password dialog; any result other
							// than OK locks the station and closes the form.
							frm_passwort pass_eingabe = new frm_passwort(this, passwd);

							if (pass_eingabe.ShowDialog() == DialogResult.OK)
							{
								schicht.log_sicherung_wiederherstellen();
								schicht.add_log("Datei wiederhergestellt", "Admin", true);
							}
							else
							{
								MessageBox.Show("Das Prüfgerät wurde auf Grund einer manipulierten LogDatei gesperrt.\n\nDiese Sperre kann nur durch den Schichtführer oder die Prüftechnik aufgehoben werden", "Sperre", MessageBoxButtons.OK, MessageBoxIcon.Error);
								// Returning right after Close keeps pruefung_neu from starting on
								// a locked station.
								this.Close();
								return;
							}
						}
						else
						{
							// This else belongs to the Yes/No question, not to the manipulation
							// check, so answering No locks the station; an unmanipulated log skips
							// both branches.
							MessageBox.Show("Das Prüfgerät wurde auf Grund einer manipulierten LogDatei gesperrt.\n\nDiese Sperre kann nur durch den Schichtführer oder die Prüftechnik aufgehoben werden", "Sperre", MessageBoxButtons.OK, MessageBoxIcon.Error);
							this.Close();
							return;
						}

					//Datei lesen und prüfen ob die Datei manipuliert wurde
					Boolean datei_geloescht = false, hash_manip = false;
					string rueckgabe = "";
					// The three ref values report the file state. Only the three combinations
					// tested below stop for a supervisor dialog; any other result continues into
					// the test loop.
					schicht.lade_artikel_datei(ref datei_geloescht, ref hash_manip, ref rueckgabe);

					// In each of these branches an OK from the supervisor dialog lets the order
					// continue; any other result locks and closes the form.
					if (datei_geloescht)
					{
						frm_schichtfuehrer_meldung schichtfuehrer_meldung = new frm_schichtfuehrer_meldung(schicht, "Es wurde eine Manipulation festgestellt. Die Datei wurde verändert! \n\nBitte wenden Sie sich an den Schichtführer oder an die Prüftechnik.", true);
						if (schichtfuehrer_meldung.ShowDialog() != DialogResult.OK)
						{
							schichtfuehrer_meldung.Close();
							MessageBox.Show("Das Prüfgerät wurde auf Grund einer manipulierten Datei gesperrt.\n\nDiese Sperre kann nur durch den Schichtführer oder die Prüftechnik aufgehoben werden", "Sperre", MessageBoxButtons.OK, MessageBoxIcon.Error);
							this.Close();
							return;
						}



					}
					else if (!hash_manip && rueckgabe == "Datei geloescht")
					{
						frm_schichtfuehrer_meldung schichtfuehrer_meldung = new frm_schichtfuehrer_meldung(schicht, "Es wurde eine Manipulation festgestellt. Die Datei wurde gelöscht! \n\nBitte wenden Sie sich an den Schichtführer oder an die Prüftechnik.", true);
						if (schichtfuehrer_meldung.ShowDialog() != DialogResult.OK)
						{
							schichtfuehrer_meldung.Close();
							MessageBox.Show("Das Prüfgerät wurde auf Grund einer manipulierten Datei gesperrt. Die Datei wurde gelöscht!\n\nDiese Sperre kann nur durch den Schichtführer oder die Prüftechnik aufgehoben werden", "Sperre", MessageBoxButtons.OK, MessageBoxIcon.Error);
							this.Close();
							return;
						}
					}
					else if (!datei_geloescht && !hash_manip && rueckgabe == "Fehler")
					{
						frm_schichtfuehrer_meldung schichtfuehrer_meldung = new frm_schichtfuehrer_meldung(schicht, "Datei kann nicht geladen werden. Es kann keine Prüfung ausgeführt werden \n\nBitte wenden Sie sich an den Schichtführer oder an die Prüftechnik.", true);
						if (schichtfuehrer_meldung.ShowDialog() != DialogResult.OK)
						{
							schichtfuehrer_meldung.Close();
							MessageBox.Show("Das Prüfgerät wurde auf Grund einer manipulierten Datei gesperrt.\n\nDiese Sperre kann nur durch den Schichtführer oder die Prüftechnik aufgehoben werden", "Sperre", MessageBoxButtons.OK, MessageBoxIcon.Error);
							this.Close();
							return;
						}
					}
				}
				catch
				{
					// Any exception in the supervisor setup or checks, including a non-numeric
					// quantity, ends here and leaves the test loop unstarted.
					MessageBox.Show("Fehler Nr:8484");
					return;
				}
			}

            // The test loop is entered only after the supervisor checks above passed.
            pruefung_neu();
        }

		/// <summary>
		/// Clears the three result lists and hides the work, pass and fail labels; lbl_ignore is
		/// left as it is.
		/// </summary>
		private void clear_pruefergebnis()
		{
			this.add_debug_log("START");

			lst_pruefung.Items.Clear();
            lst_ok_nio.Items.Clear();
			lst_gruppe.Items.Clear();

			lbl_work.Visible = false;
			lbl_pass.Visible = false;
			lbl_fail.Visible = false;

			// Pumps pending messages so the cleared state is repainted before the caller
			// continues.
			Application.DoEvents();

			this.add_debug_log("STOP");
		}

		/// <summary>
		/// Prepares the form for the next unit. It shows the result of the previous unit, resets
		/// the per-unit state and clears cube bit 0. clear_table also empties the result lists.
		/// </summary>
		private void reinit_prüfung(bool clear_table)
		{
			this.add_debug_log("START");

			// Only shows the pass label, never hides it. With clear_table true,
			// clear_pruefergebnis hides it again straight away.
			if (geprüft_ok) lbl_pass.Visible = true;
			if (ignore_error && !hold_on) lbl_ignore.Visible = true;
			else lbl_ignore.Visible = false;

			// ignore_error and hold_on together show neither the ignore label nor the single-step
			// label.
			if (hold_on && !ignore_error) lbl_einzel_schritt.Visible = true;
			else lbl_einzel_schritt.Visible = false;

			Application.DoEvents();

			lbl_ges.Text = insgesamt.ToString();
			lbl_anz_gut.Text = gut.ToString();
			lbl_anz_schlecht.Text = schlecht.ToString();
			lbl_serial.Text = "";
			start = false;
			stop = false;
			// Resets the per-unit test timer to zero.
			pruef_sec = 0;
            if (clear_table)
            {
                clear_pruefergebnis();
            }
			// Bit 0 is cleared before every unit and after the loop ends.
			hwd_schrank_geraete.dev_cube.Set_Bit(0, false);



			this.add_debug_log("STOP");
		}

		/// <summary>
		/// Main manual loop: one pass per unit, from serial entry through supervisor checks,
		/// preparation dialog, worker test, logging and saving, to adapter release. Exit and menu
		/// stay disabled until the loop ends or the operator cancels.
		/// </summary>
		private void pruefung_neu()
		{
			this.add_debug_log("START");

			// Every exit path in the loop except the system lock check restores these two controls
			// before returning.
			btn_exit.Visible = false;
			menuStrip1.Enabled = false;


			// The loop repeats while gut is below the order quantity. Example: quantity "5" with
			// gut 3 needs two more passing units; failed and aborted units add to schlecht and do
			// not end the loop.
			do
			{
				//init 
				this.add_debug_log("reinit_prüfung");
				this.add_debug_log("Start Version: \t" + version());
				reinit_prüfung(false);


				// The dialog receives the form and is expected to fill lbl_serial; its cancel flag
				// is the only way out of the loop here.
				frm_serial serial = new frm_serial(this);
				serial.ShowDialog();


				if (serial.cancel)
				{
					btn_exit.Visible = true;
					menuStrip1.Enabled = true;
					return;
				}

				this.add_debug_log("Serialnummber:" + lbl_serial.Text);

				if (this.schichtfuehrer)
				{
					this.add_debug_log("schichtfuehrer ueberpruefen");
					// A serial tested too often needs supervisor release. Release resets that
					// serial's count and is logged before testing continues.
					if (schicht.get_err_serial(lbl_serial.Text))
					{
						frm_schichtfuehrer_meldung schichtfuehrer_meldung = new frm_schichtfuehrer_meldung(schicht, "Das Produkt wurde bereits mehr als " + this.Schichtfuehrer_serial_retry + "Mal geprüft. \nBitte wenden Sie sich an den Schichtführer oder an die Prüftechnik.\n\nArtikel freigeben?", false);
						if (schichtfuehrer_meldung.ShowDialog() != DialogResult.OK)
						{
							// In a do-while, continue jumps to the loop condition, so the next
							// serial prompt follows as long as gut is still below the quantity.
							continue;
						}
						else
						{
							schicht.clear_anzahl_serials(lbl_serial.Text, schichtfuehrer_meldung.user_name);
							schicht.add_log("Serial: " + lbl_serial.Text + "wurde freigegeben", "", true);
							schichtfuehrer_meldung.Close();
						}
					}

					// Checked after every serial. Refusing the order release restores the
					// controls, locks the order and leaves the loop.
					if (schicht.err_auftrag)
					{
						frm_schichtfuehrer_meldung schichtfuehrer_meldung = new frm_schichtfuehrer_meldung(schicht, "Die Maximale Anzahl an zulässigen Fehler für diesen Auftrag wurde überschritten. \nBitte wenden Sie sich an den Schichtführer oder an die Prüftechnik. \n\nAuftrag freigeben?", false);
						if (schichtfuehrer_meldung.ShowDialog() != DialogResult.OK)
						{
							menuStrip1.Enabled = true;
							btn_exit.Visible = true;
							reinit_prüfung(false);
							MessageBox.Show("Dieser Auftrag wurde auf Grund zu viele Fehler gesperrt.\n\nDiese Sperre kann nur durch den Schichtführer oder die Prüftechnik aufgehoben werden", "Sperre", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
						else
						{
							schicht.auftragsfreigabe(schichtfuehrer_meldung.user_name);
							schicht.add_log("Auftrag: " + lbl_Auftragsnummer.Text + "wurde freigegeben", "", true);
							schichtfuehrer_meldung.Close();
						}
					}

					// When locking after errors is enabled and the system lock check reports a
					// lock, the loop returns before testing.
					if (this.sperre_pruefsystem_nach_fehler && this.system_sperr_check()) return;
				}

				clear_pruefergebnis();

				// A result other than OK counts the unit as aborted: it is counted in total and
				// bad but not tested.
				frm_Meldungen vorbereitung = new frm_Meldungen(this, "", 0, true);
				vorbereitung.ShowDialog();
				if (vorbereitung.DialogResult == DialogResult.OK) abbrechen = false;
				else abbrechen = true;
				vorbereitung.Dispose();

				this.StartDateTime = new DateTime();
				this.StartDateTime = DateTime.Now;

				reset_com_port(true);

				// The total is counted before the outcome is known, so aborted units raise it as
				// well.
				insgesamt += 1;
				lbl_ges.Text = insgesamt.ToString();

				if (!ignore_error) lbl_work.Visible = true;
				lbl_pass.Visible = false;
				lbl_fail.Visible = false;

				//bei Abbruch
				if (abbrechen)
				{
                    // An aborted unit is counted as bad. Clearing the flag here keeps it from
                    // carrying over to the next pass.
                    schlecht++;
					abbrechen = false;
				}

				else  //Standardprüfung
				{
					add_debug_log("Thread Starten");
					// Starte Auswertung Empfangsdaten in separatem Thread
					worker = new Thread(only_pruefung);


					// only_pruefung runs on the worker thread, so the UI thread stays responsive
					// and the cube poll sees pruefung_laeuft while it runs.
					this.worker.Start();

					// Pumps messages every 10 ms; the worker's Invoke calls for the result labels
					// are only processed because of this loop.
					while (this.worker.IsAlive)
					{
						pruefung_laeuft = true;
						Thread.Sleep(10);
						Application.DoEvents();
					}

					add_debug_log("Pruefablauf beendet");

					//Eigegebene Seriennummner in Schichtführer
					if (schichtfuehrer)
					{
						add_debug_log("schichtfuehrer Artikel hinzufuegen");
						// The supervisor records every serial with its pass/fail result; the last
						// argument is passed through unchanged.
						if (geprüft_ok)
						{
							schicht.add_artikel(lbl_serial.Text, true, schichtfuehrer_add_only_bad);
						}
						else
						{
							schicht.add_artikel(lbl_serial.Text, false, schichtfuehrer_add_only_bad);

						}
					}

					add_debug_log("Werte Pruefung aus");
					// A pass clears the list of failed serials, while a failure appends the
					// current serial to it.
					if (geprüft_ok) lst_serials.Clear();
					else add_new_seriel(lbl_serial.Text);

					Pruefung_save();
					// Reset only after saving, so the cube keeps showing a running test until the
					// results are stored.
					pruefung_laeuft = false;

					del_comport();

					if (geprüft_ok)
                    {
                        add_debug_log("Cube Adapter fährt hoch");
						// Only after a pass is bit 2 pulsed for 500 ms; the log text calls this
						// raising the adapter.
						hwd_schrank_geraete.dev_cube.Set_Bit(2, true);
						Thread.Sleep(500);
						hwd_schrank_geraete.dev_cube.Set_Bit(2, false);
                    }

                    // Shown modally with the form as owner; mode 1 of this dialog follows the
                    // test, as opposed to mode 0 used for preparation.
                    frm_Meldungen AutoClose_forward = new frm_Meldungen(this, "", 1, true);
					AutoClose_forward.ShowDialog(this);
					AutoClose_forward.Dispose();

                    // ignore_error survives into the next unit only in Debug builds, whereas
                    // hold_on and re_abgleich always reset.
                    if(version()!="Debug") ignore_error = false;
					hold_on = false;
					re_abgleich = false;

					add_debug_log("Cube messung läuft abschalten");
					// Cleared explicitly because the cube poll may have set it again before
					// pruefung_laeuft went false.
					hwd_schrank_geraete.dev_cube.Set_Bit(1, false);
					this.debug_log_speichern();
				}
               
            } while (Convert.ToInt32(gut) < Convert.ToInt32(lbl_menge.Text));

			menuStrip1.Enabled = true;
			btn_exit.Visible = true;

            this.reinit_prüfung(false);
		}

		/// <summary>
		/// Automatic variant of pruefung_neu: no serial dialog and no supervisor release checks,
		/// one preparation dialog for the whole run, and a fixed 2-second pause instead of the
		/// post-test message.
		/// </summary>
		private void pruefung_auto()
		{
			this.add_debug_log("START");

			btn_exit.Visible = false;
			menuStrip1.Enabled = false;

			// Cancelling here restores the controls and returns before any unit is counted.
			frm_Meldungen vorbereitung = new frm_Meldungen(this, "", 0, true);
			vorbereitung.ShowDialog();
			if (vorbereitung.DialogResult == DialogResult.OK) abbrechen = false;
			else
			{
				abbrechen = true;
				btn_exit.Visible = true;
				menuStrip1.Enabled = true;
				return;
			}
			vorbereitung.Dispose();


			do
			{
				// Set again on every pass and cleared only after the loop ends.
				autoprf_aktiv = true;
				//init 
				this.add_debug_log("reinit_prüfung");

				reinit_prüfung(false);
                // Example: insgesamt 7 before the increment gives "AU0000000000000007"; from 1000
                // on, D3 yields four digits and the string grows by one.
                string serial = "AU0000000000000" + insgesamt.ToString("D3");
                lbl_serial.Text = serial;
				modul_ME_Serial = serial;

				// Takes the last 14 characters whatever the length. For the example above, the
				// start index is 4 and modul_Serial becomes "0000000000000007".
				int ma_ser_begin = modul_ME_Serial.Length - 14;

				modul_Serial = "00" + modul_ME_Serial.Substring(ma_ser_begin, 14);

				clear_pruefergebnis();

				this.StartDateTime = DateTime.Now;

				reset_com_port(true);

				// The serial above uses the count before this increment, so the first unit of a
				// run uses the current count.
				insgesamt += 1;
				lbl_ges.Text = insgesamt.ToString();

				if (!ignore_error) lbl_work.Visible = true;
				lbl_pass.Visible = false;
				lbl_fail.Visible = false;

				//bei Abbruch
				if (abbrechen)
				{
					schlecht += 1;
					abbrechen = false;
				}

				else  //Standardprüfung
				{
					if (debug_infos)
					{
						add_debug_log("Pruefsystem Start");
					}
					// Starte Auswertung Empfangsdaten in separatem Thread
					worker = new Thread(only_pruefung);


					this.worker.Start();

					while (this.worker.IsAlive)
					{
						pruefung_laeuft = true;
						Thread.Sleep(10);
						Application.DoEvents();
					}

					add_debug_log("Pruefablauf beendet");

					//Eigegebene Seriennummner in Schichtführer
					if (schichtfuehrer)
					{
						add_debug_log("Schichtfuehrer Artikel hinzufuegen");
						if (geprüft_ok)
						{
							schicht.add_artikel(lbl_serial.Text, true, schichtfuehrer_add_only_bad);
						}
						else
						{
							schicht.add_artikel(lbl_serial.Text, false, schichtfuehrer_add_only_bad);

						}
					}

					add_debug_log("Werte Preufung aus");
					if (geprüft_ok) lst_serials.Clear();
					else add_new_seriel(lbl_serial.Text);

					Pruefung_save();
					pruefung_laeuft = false;

					del_comport();

					if (geprüft_ok)
					{
						add_debug_log("Cube Adapter fährt hoch");
						hwd_schrank_geraete.dev_cube.Set_Bit(2, true);
						Thread.Sleep(500);
						hwd_schrank_geraete.dev_cube.Set_Bit(2, false);
					}

					// Fixed pause between units in place of the manual auto-close message.
					Thread.Sleep(2000);
					if (version() != "Debug") ignore_error = false;
					hold_on = false;
					re_abgleich = false;

					add_debug_log("Cube messung läuft abschalten");
					hwd_schrank_geraete.dev_cube.Set_Bit(1, false);
					this.debug_log_speichern();
				}

			} while (Convert.ToInt32(gut) < Convert.ToInt32(lbl_menge.Text));

			menuStrip1.Enabled = true;
			btn_exit.Visible = true;

            this.reinit_prüfung(false);
			// Cleared after the final reinit, so that reinit still runs with the automatic mode
			// marked.
			autoprf_aktiv = false;
		}

		//Ablauf immer nach der Artikelerkennung aufrufen
		private void only_pruefung()
		{

			// Picks the test sequence by module type ranges, which relies on the declaration order
			// of typ. A type outside all four ranges runs no sequence, and this method changes no
			// counter.
			if ((this.modul_typ >= (byte)typ.HFT_Input_AIN && this.modul_typ <= (byte)typ.FT_Input_4_20)) only_pruefung_std_in_out();
			else if ((this.modul_typ >= (byte)typ.FT_Output_Multi_SW_Brarivik && this.modul_typ <= (byte)typ.HFT_Input_Multi_SW_Valdalio)) only_pruefung_SW_in_out();
			else if ((this.modul_typ >= (byte)typ.HFT_RTD && this.modul_typ <= (byte)typ.FT_RTD)) only_pruefung_RTD();
			else if ((this.modul_typ >= (byte)typ.HFT_TH && this.modul_typ <= (byte)typ.FT_TH)) only_pruefung_TH();
		}


		/// <summary>
		/// Runs on the worker thread. It sets gut, schlecht and geprüft_ok for one unit and
		/// marshals result-label changes to the UI thread via Invoke.
		/// </summary>
		void only_pruefung_std_in_out()
		{
			add_debug_log("Modultyp: \t" + modul_typ.ToString());

			// Cleared first so that a type matching none of the branches below ends as not passed,
			// with neither counter changed.
			geprüft_ok = false;

			// Both helpers are built per unit; the sequence object writes into the group and test
			// lists through the shared pruefung instance.
			pruefungen_allg pruefung = new pruefungen_allg(this, this.lst_gruppe, this.lst_pruefung, this.hwd_schrank_geraete, this.einheiten, this.artikelgewaehlt);
			Pruefablauf_std_in_out ablauf_std = new Pruefablauf_std_in_out(this, pruefung, this.hwd_schrank_geraete, this.artikelgewaehlt);


			if (this.modul_typ == (byte)typ.HFT_Input_AIN) //HFT AIN
			{
				// The groups are chained with &&, so the first failing group stops the sequence
				// and the later groups never run for this unit.
				if (ablauf_std.pruefgruppe_Versorgung()
					&& ablauf_std.pruefgruppe_Sensor()
					&& ablauf_std.pruefgruppe_data_ohne_factory_mode(false)
					&& ablauf_std.pruefgruppe_modul_diag()
					&& ablauf_std.pruefgruppe_Praegung("Modul Daten", false)
					&& ablauf_std.pruefgruppe_LED()
					&& ablauf_std.pruefgruppe_Messwiderstand_Termperatur(false)
					&& ablauf_std.pruefgruppe_Ableich_AIn_V(false)
					&& ablauf_std.pruefgruppe_Ableich_AIn_I(false)
					)
				{
					gut++;
					geprüft_ok = true;

                    // Invoke blocks until the UI thread runs the delegate, which happens via the
                    // DoEvents loop in the caller.
                    this.Invoke(new MethodInvoker(() =>
                    { 
					    lbl_pass.Visible = true;
					    lbl_work.Visible = false;
					    lbl_fail.Visible = false;
                    }));
				}
				else
				{
					schlecht++;
					geprüft_ok = false;

					this.Invoke(new MethodInvoker(() =>
					{
						lbl_fail.Visible = true;
						lbl_work.Visible = false;
						lbl_pass.Visible = false;
					}));


                }
            }

			else if (this.modul_typ == (byte)typ.HFT_Output_AIN)   //HFT AOUT
			{
				// Same start as the input sequence, but without the resistor and temperature group
				// and with output instead of input adjustment.
				if (ablauf_std.pruefgruppe_Versorgung()
					&& ablauf_std.pruefgruppe_Sensor()
					&& ablauf_std.pruefgruppe_data_ohne_factory_mode(false)
					&& ablauf_std.pruefgruppe_modul_diag()
					&& ablauf_std.pruefgruppe_Praegung("Modul Daten", false)
					&& ablauf_std.pruefgruppe_LED()
					&& ablauf_std.pruefgruppe_Ableich_Aout_V(false)
					&& ablauf_std.pruefgruppe_Ableich_Aout_I(false)
					)
				{
					gut++;
					geprüft_ok = true;

					this.Invoke(new MethodInvoker(() =>
					{
						lbl_pass.Visible = true;
						lbl_work.Visible = false;
						lbl_fail.Visible = false;
					}));
				}
				else
				{
					schlecht++;
					geprüft_ok = false;

					this.Invoke(new MethodInvoker(() =>
					{
						lbl_fail.Visible = true;
						lbl_work.Visible = false;
						lbl_pass.Visible = false;
					}));
				}
			}

			else if ((this.modul_typ >= (byte)typ.FT_Output_Multi && this.modul_typ <= (byte)typ.FT_Input_4_20) && this.reabgleich_erlauben)
			{
				// Adjustment allowed: after the base groups, embossing is tried first, and the
				// module is re-adjusted only if that fails and re_abgleich requests it.
				add_debug_log("FT Prüfungn mit erlaubten abgleich");

				bool abgleich_ok = false;
				bool umprägung_ok = false;

				if (ablauf_std.pruefgruppe_Versorgung()
					&& ablauf_std.pruefgruppe_Sensor()
					&& ablauf_std.pruefgruppe_data_ohne_factory_mode(false)
					&& ablauf_std.pruefgruppe_modul_diag()
					&& ablauf_std.pruefgruppe_LED()
                    && ablauf_std.pruefgruppe_Praegung("Modul auf Multi-Mode stellen", false, true)
                    && ablauf_std.pruefgruppe_Messwiderstand_Termperatur(false)
					)
				{

					// Embossing and its verification run before re_abgleich is checked, so with a
					// pending re-adjustment the unit is embossed once and then taken into the
					// adjustment path.
					if (ablauf_std.pruefgruppe_Praegung("Prägung", false) && ablauf_std.pruefgruppe_Ueberprüfung_nach_praegung(false) && !re_abgleich && ablauf_std.pruefgruppe_modul_reset())
					{
						add_debug_log("FT geprägt ohne weitern abgleich. Fertig. Alles gut.");
						umprägung_ok = true;
					}
					else
					{
						//******************** abgleich starten ********************+
						if (re_abgleich) //Abgleich im PP Info wurde abgerufen
						{
							add_debug_log("FT neuer Abgleich");
							add_debug_log("Sichern des alten Modultyps");

						    //retten modultyp und DeviceType
						    int modultype_retten = modul_typ;
                            // The original type and the device-type array reference are saved
                            // because the adjustment temporarily switches both, and they are
                            // restored after either outcome.
                            byte[] DeviceType_retten = artikelgewaehlt.modul_DeviceType;

						    //Marker für Reset des Abgleichs
						    reset_modul_abgleich = true;



						    add_debug_log("Schreibe Text in PrüflisteListe");
							// Adds a result line to the test list so the operator sees that
							// re-adjustment has started.
							pruefung.add_pruefergebnis("Re-Abgleich erforderlich. Starten....", "1", "1", "1", true);

							// Output modules are adjusted as the HFT output type and input modules
							// as the HFT input type; a type between the two subranges ends up in
							// the error branch.
							if ((modul_typ >= (byte)typ.FT_Output_Multi) && (modul_typ <= (byte)typ.FT_Output_4_20))
							{
								add_debug_log("FT neuer Abgleich setzte modultyp auf modultyp=1 -> HFT Output AOUT");
								// The temporary type and device type make the following embossing
								// and adjustment groups behave as for an HFT module.
								ablauf_std.set_modultype((byte)typ.HFT_Output_AIN);               //ModulTyp einstellen für die Prägung
								this.artikelgewaehlt.modul_DeviceType = new byte[] { 0x0A };   //Devicetyp für Output einstellen

								if (ablauf_std.pruefgruppe_Praegung("Modul Daten Re-Abgleich", false, true) && ablauf_std.pruefgruppe_Ableich_Aout_V(false) && ablauf_std.pruefgruppe_Ableich_Aout_I(false) && ablauf_std.pruefgruppe_modul_reset())
								{
                                    add_debug_log("FT-AOUT neuer Abgleich FERTIG Alles GUT");
                                    abgleich_ok = true;
								}
							}
							else if ((modul_typ >= (byte)typ.FT_Input_Multi && modul_typ <= (byte)typ.FT_Input_4_20))
							{
                                add_debug_log("FT neuer Abgleich setzte modultyp auf modultyp=0 -> HFT Input AIN");
                                ablauf_std.set_modultype((byte)typ.HFT_Input_AIN);                //ModulTyp einstellen für die Prägung
								this.artikelgewaehlt.modul_DeviceType = new byte[] { 0x05 };   //Devicetyp für Input einstellen

								if (ablauf_std.pruefgruppe_Praegung("Modul Daten Re-Abgleich", false, true) && ablauf_std.pruefgruppe_Ableich_AIn_V(false) && ablauf_std.pruefgruppe_Ableich_AIn_I(false) && ablauf_std.pruefgruppe_modul_reset())
								{
                                    add_debug_log("FT-AIN neuer Abgleich FERTIG Alles GUT");
									abgleich_ok = true;
								}
							}
							else
							{
                                // No adjustment is run; abgleich_ok stays false and the unit
                                // fails.
                                add_debug_log("ERROR FT neuer Abgleich kein richtiger Modultyp.");
                                abgleich_ok = false;
							}

							// The marker and the request are cleared before restoring the type, so
							// a later unit does not start in adjustment mode.
							reset_modul_abgleich = false;
							re_abgleich = false;

							//alten modultype wieder retten
							add_debug_log("Wiederherstellung des modultyps: \t " + modultype_retten.ToString());
							ablauf_std.set_modultype(modultype_retten);

							add_debug_log("Wiederherstellung des modultyps BYTE: \t" + DeviceType_retten);
							this.artikelgewaehlt.modul_DeviceType = DeviceType_retten;


							// After a successful adjustment the module is embossed and verified
							// again with its original type; only that sets umprägung_ok.
							if (abgleich_ok)
							{
								pruefung.add_pruefergebnis("Re-Abgleich abgeschlossen.", "1", "1", "1", true);
								if (ablauf_std.pruefgruppe_Praegung("Prägung", false) && ablauf_std.pruefgruppe_Ueberprüfung_nach_praegung(false) && ablauf_std.pruefgruppe_modul_reset())
								{
                                    add_debug_log("Erneute Prägung und Prüfung FERTIG Alles GUT");
									umprägung_ok = true;
								}
							}
							else
							{
								pruefung.add_pruefergebnis("Re-Abgleich abgeschlossen.", "1", "1", "0", true);
                                add_debug_log("Erneute Prägung fehlerhaft!");
							}
						}
						else
						{
							add_debug_log("Prüfling bei Prägung oder Überprüfung der Prägung feherhaft. Re-Abgleich nicht ausgeführt");
						}
					}
                }

                // umprägung_ok alone decides the result; it stays false if the base groups failed
                // or no path above succeeded.
                if (umprägung_ok)
				{
					gut++;
					geprüft_ok = true;

					this.Invoke(new MethodInvoker(() =>
					{
						lbl_pass.Visible = true;
						lbl_work.Visible = false;
						lbl_fail.Visible = false;
					}));
				}
				else
				{
					schlecht++;
					geprüft_ok = false;

					this.Invoke(new MethodInvoker(() =>
					{
						lbl_fail.Visible = true;
						lbl_work.Visible = false;
						lbl_pass.Visible = false;
					}));
				}
			}
			else if ((this.modul_typ >= (byte)typ.FT_Output_Multi && this.modul_typ <= (byte)typ.FT_Input_4_20) && !this.reabgleich_erlauben)
			{
				// Adjustment not allowed: a single chain in which embossing, verification and
				// module reset must all pass.
				if (ablauf_std.pruefgruppe_Versorgung()
					&& ablauf_std.pruefgruppe_Sensor()
					&& ablauf_std.pruefgruppe_data_ohne_factory_mode(false)
					&& ablauf_std.pruefgruppe_modul_diag()
					&& ablauf_std.pruefgruppe_LED()
					&& ablauf_std.pruefgruppe_Messwiderstand_Termperatur(false)
                    && ablauf_std.pruefgruppe_Praegung("Prägung", false)
                    && ablauf_std.pruefgruppe_Ueberprüfung_nach_praegung(false)
                    && ablauf_std.pruefgruppe_modul_reset()
				   )
				{
					gut++;
					geprüft_ok = true;

					this.Invoke(new MethodInvoker(() =>
					{
						lbl_pass.Visible = true;
						lbl_work.Visible = false;
						lbl_fail.Visible = false;
					}));
				}
				else
				{
					schlecht++;
					geprüft_ok = false;

					this.Invoke(new MethodInvoker(() =>
					{
						lbl_fail.Visible = true;
						lbl_work.Visible = false;
						lbl_pass.Visible = false;
					}));
				}
			}
			
			// Runs after every branch, including types that matched none of them, so the shared
			// test state is reset before the caller saves the results.
			pruefung.pruefung_reset();
		}

		#endregion
	}
}
