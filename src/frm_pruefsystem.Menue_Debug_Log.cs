/*
 * Menu and timer handlers of the main test-system form, plus its debug log and its lock after
 * repeated failures. Many admin menu items first show frm_passwort. While that dialog and the
 * editor after it are open, the item is disabled, and it is re-enabled on both the granted and the
 * denied path. The password-guarded toggle handlers never set Checked themselves; they flip a form
 * field based on the current check mark, and trm_device_Tick copies those fields back into the
 * check marks on every tick. add_debug_log marshals each entry onto the UI thread, tags it with an
 * id from lst_debug_log_id and can also append it to a file. add_new_seriel collects distinct
 * failing serials that system_sperr_check compares with a threshold to lock the system.
 */
using BIB_Schichtfuehrer;
using DeviceLib;
using EyeVisionDLL;
using IO_Adapter;
using Pruefsystem.Dialoge;
using Pruefsystem.Editoren;
using Pruefsystem.Global;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace Pruefsystem
{
	public partial class frm_pruefsystem : Form
	{
		/// <summary>
		/// After a correct password, opens the device IP editor with the main form disabled, then
		/// reloads the address list through fuelle_geraete_addressen so the form uses the values
		/// just edited.
		/// </summary>
		private void tsm_geraet_ip_Click(object sender, EventArgs e)
		{
			this.tsm_geraet_ip.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				frm_edit_geraete_ip frm_edit_geraete_ip = new frm_edit_geraete_ip(this);
				this.Enabled = false;
				frm_edit_geraete_ip.ShowDialog();
				this.fuelle_geraete_addressen();
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			// Runs on both paths; on the denied path the form was never disabled, so this has no
			// effect there.
			this.Enabled = true;
			this.tsm_geraet_ip.Enabled = true;
		}

		/// <summary>
		/// Opens the tolerance editor after the password check. If the editor closes with
		/// DialogResult.Retry, one fresh instance is opened; a Retry from that second instance is
		/// not handled again.
		/// </summary>
		private void tsm_toleranzenm_Click(object sender, EventArgs e)
		{
			this.tsm_toleranzenm.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				frm_edit_toleranzen frm_edit_toleranzen = new frm_edit_toleranzen(this);
				frm_edit_toleranzen.ShowDialog();
				if (frm_edit_toleranzen.DialogResult == DialogResult.Retry)
				{
					frm_edit_toleranzen = null;
					frm_edit_toleranzen = new frm_edit_toleranzen(this);
					frm_edit_toleranzen.ShowDialog();
				}
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			this.tsm_toleranzenm.Enabled = true;
		}

		/// <summary>
		/// Opens the output editor, then get_ausgabe_art rereads the output mode so the change
		/// takes effect without a restart.
		/// </summary>
		private void ausgabePrüfberichtToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.ausgabePrüfberichtToolStripMenuItem.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				frm_edit_ausgabe frm_edit_ausgabe = new frm_edit_ausgabe(this);
				frm_edit_ausgabe.ShowDialog();
				this.get_ausgabe_art();
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			this.ausgabePrüfberichtToolStripMenuItem.Enabled = true;
		}

		/// <summary>
		/// Checked is read before anything changes it here: an unchecked item turns ignore_error
		/// on, a checked one turns it off. The check mark itself is updated by trm_device_Tick on
		/// its next tick.
		/// </summary>
		private void tsm_beiFehlerPrüfungFortsetzen_Click(object sender, EventArgs e)
		{
			this.tsm_beiFehlerPrüfungFortsetzen.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				if (!this.tsm_beiFehlerPrüfungFortsetzen.Checked)
				{
					this.ignore_error = true;
				}
				else
				{
					this.ignore_error = false;
				}
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			
			this.tsm_beiFehlerPrüfungFortsetzen.Enabled = true;
		}

		/// <summary>
		/// Same pattern as above for hold_on: the field is flipped against the current check mark,
		/// and the timer mirrors it back into TSM_pruef_hold.
		/// </summary>
		private void TSM_pruef_hold_Click(object sender, EventArgs e)
		{
			this.TSM_pruef_hold.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				if (!this.TSM_pruef_hold.Checked)
				{
					this.hold_on = true;
				}
				else
				{
					this.hold_on = false;
				}
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			this.TSM_pruef_hold.Enabled = true;
		}

		/// <summary>
		/// After the combined config editor closes, lade_config_algemein reloads the settings
		/// before Label_configuration refreshes the labels, so the labels show the reloaded values.
		/// </summary>
		private void TSM_allconfig_Click(object sender, EventArgs e)
		{
			this.TSM_allconfig.Enabled = false;
			frm_passwort passwdfrm = new frm_passwort(this, this.passwd);
			if (passwdfrm.ShowDialog() == DialogResult.OK)
			{
				frm_edit_all_config frm = new frm_edit_all_config(this);
				frm.ShowDialog();
				this.lade_config_algemein();
				Label_configuration();
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			this.TSM_allconfig.Enabled = true;
		}

		/// <summary>
		/// The info dialog is not password-guarded.
		/// </summary>
		private void TSM_info_Click(object sender, EventArgs e)
		{
			frm_info frm_info = new frm_info(this);
			frm_info.ShowDialog();
		}

		/// <summary>
		/// Periodic UI sync. teiler counts 0,1,…,111 and then wraps to 0, so it cycles through 112
		/// values. pruef_sec grows by one per tick while pruefung_laeuft is set; it counts seconds
		/// only if the timer interval is one second.
		/// </summary>
		private void trm_device_Tick(object sender, EventArgs e)
		{
			if (this.teiler != 111)
			{
				this.teiler += 1;
			}
			else
			{
				this.teiler = 0;
			}
			if (this.pruefung_laeuft)
			{
				this.pruef_sec += 1;
			}
			// Each block below copies a form field into a menu check mark, which is why the toggle
			// handlers only need to change the field.
			if (this.ignore_error)
			{
				this.tsm_beiFehlerPrüfungFortsetzen.Checked = true;
			}
			else
			{
				this.tsm_beiFehlerPrüfungFortsetzen.Checked = false;
			}
			if (this.ignor_Adapter_UT)
			{
				this.tsm_adapter_ut_ignor.Checked = true;
			}
			else
			{
				this.tsm_adapter_ut_ignor.Checked = false;
			}
			// The cabinet info counts as shown only when both labels are visible, and the diagnose
			// admin menu is shown together with it.
			if (this.lbl_Schrank.Visible == true && this.label7.Visible == true)
			{
				this.tsm_schrank_info_fenster.Checked = true;
				diagnoseAdminToolStripMenuItem.Visible = true;
			}
			else
			{
				this.tsm_schrank_info_fenster.Checked = false;
				diagnoseAdminToolStripMenuItem.Visible = false;
			}
			// version() also returns "Debug" when debug_infos is false but the application is not
			// network-deployed, so in that case the debug window is shown as well and switching
			// debug_infos off does not hide it.
			if (this.debug_infos == true || version() == "Debug")
			{
				// The window's visibility guards this block, so " DEBUG" is appended to the title
				// only once per showing and removed again when it hides. ignore_error is forced on
				// at that moment and stays on after debug mode is switched off.
				if (this.grp_debug.Visible != true)
				{
					this.add_debug_log("Zeige Debug Log Fenster an");
					this.grp_debug.Visible = true;
					this.Text += " DEBUG";
					this.ignore_error = true;
				}
				this.TSM_DEBUG_INFOS.Checked = true;
			}
			else
			{
				this.TSM_DEBUG_INFOS.Checked = false;
				// " DEBUG" was appended only when the window became visible, so it is removed only
				// if the window is still visible at this point.
				if (this.grp_debug.Visible) this.Text = this.Text.Replace(" DEBUG", "");
				this.grp_debug.Visible = false;
			}
			if(this.reset_modul_abgleich == true )
			{
				this.TSM_Reset_Abgleich.Checked = true;
			}
			else
			{
				this.TSM_Reset_Abgleich.Checked = false;
			}
			if (this.hold_on)
			{
				this.TSM_pruef_hold.Checked = true;
			}
			else
			{
				this.TSM_pruef_hold.Checked = false;
			}
			if (this.debug_mac == true)
			{
				this.debugMacToolStripMenuItem.Checked = true;
			}
			else
			{
				this.debugMacToolStripMenuItem.Checked = false;
			}
			// FT and HFT come from both adapter sides, where an ignored side matches any type.
			// Example: OT ignored and UT type 28 fails the first test (28 is not 27) and passes
			// the second, giving FT true. With both sides ignored, the first branch wins and HFT
			// is true. Mixed types 27 and 28 fall through to both false.
			if ((this.ignor_Adapter_OT || hwd_schrank_info.adapter_typ_OT == 27) && (this.ignor_Adapter_UT || hwd_schrank_info.adapter_typ_UT == 27))
			{
				FT = false;
				HFT = true;
			}
			else if ((this.ignor_Adapter_OT || hwd_schrank_info.adapter_typ_OT == 28) && (this.ignor_Adapter_UT || hwd_schrank_info.adapter_typ_UT == 28))
			{
				FT = true;
				HFT = false;
			}
			else
			{
				FT = false;
				HFT = false;
			}

			if(this.re_abgleich == true)
			{
				this.TSM_Abgleich_erzwingen.Checked = true;
			}
			else
			{
				this.TSM_Abgleich_erzwingen.Checked = false;
			}
		}

		/// <summary>
		/// Resolution order: "Debug" while debug_infos is set, then the deployment version, then
		/// the assembly version, and "Fehler" if both lookups throw.
		/// </summary>
		public string version()
		{
			if(debug_infos == true)
				return "Debug";
			else
			{
				try
				{
					return version_deployment();
				}
				catch
				{
					try
					{
						// Reached only when version_deployment throws, for example when
						// System.Deployment cannot be loaded.
						return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
					}
					catch
					{
						return "Fehler";
					}
				}
			}
		}

		/// <summary>
		/// The deployment query stands in its own method: where System.Deployment is missing
		/// (Mono), the TypeLoadException is raised when this method is compiled, inside the
		/// caller's try, so version() answers with the assembly version.
		/// </summary>
		private string version_deployment()
		{
			// A build that is not network-deployed answers "Debug", which trm_device_Tick treats
			// like debug mode.
			if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
			{
				return System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
			}
			return "Debug";
		}

		/// <summary>
		/// Opens the database dialog after the password check.
		/// </summary>
		private void datenbankToolStripMenuItem_Click(object sender, EventArgs e)
		{
			datenbankToolStripMenuItem.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				frm_database frm_database = new frm_database(this);
				frm_database.ShowDialog();
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			datenbankToolStripMenuItem.Enabled = true;
		}

		/// <summary>
		/// Runs check_cube directly, without a password.
		/// </summary>
		private void checkCubeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			check_cube();
		}

		/// <summary>
		/// Sets output bit 3 of the cube device, which must be a cls_IO for the cast to succeed;
		/// clearOutputToolStripMenuItem_Click resets the same bit.
		/// </summary>
		private void setOutputToolStripMenuItem_Click(object sender, EventArgs e)
		{
			((cls_IO)hwd_schrank_geraete.dev_cube).Set_Bit(3, true);
		}

		private void clearOutputToolStripMenuItem_Click(object sender, EventArgs e)
		{
			((cls_IO)hwd_schrank_geraete.dev_cube).Set_Bit(3, false);
		}

		/// <summary>
		/// Keeps zusatz_infos equal to the checkbox state.
		/// </summary>
		private void chk_extra_info_CheckedChanged(object sender, EventArgs e)
		{
			zusatz_infos = chk_extra_info.Checked;
		}

		/// <summary>
		/// Hands the cabinet device set to the device test dialog, without a password.
		/// </summary>
		private void testGeräteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			frm_test_devices temp = new frm_test_devices(this, this.hwd_schrank_geraete);
			temp.ShowDialog();
		}

		/// <summary>
		/// pruefung_auto runs inside the click handler, so the item stays disabled until the whole
		/// run has returned.
		/// </summary>
		private void autoAblaufToolStripMenuItem_Click(object sender, EventArgs e)
		{
			autoAblaufToolStripMenuItem.Enabled = false;
			pruefung_auto();
			autoAblaufToolStripMenuItem.Enabled = true;
		}

		/// <summary>
		/// This state is kept only in the check mark, not in a form field, and trm_device_Tick does
		/// not touch it.
		/// </summary>
		private void TSM_IgnorLED_Click(object sender, EventArgs e)
		{
			if (TSM_IgnorLED.Checked)
				TSM_IgnorLED.Checked = false;
			else
				TSM_IgnorLED.Checked = true;
		}

		/// <summary>
		/// The article number label is cleared before the editor opens, so no earlier article stays
		/// displayed after editing.
		/// </summary>
		private void TSM_edit_artikel_Click(object sender, EventArgs e)
		{
			TSM_edit_artikel.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				this.lbl_Artikelnummer.Text = "";
				frm_artikel_editor frm_artikel_editor = new frm_artikel_editor(this);
				frm_artikel_editor.ShowDialog();
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			TSM_edit_artikel.Enabled = true;
		}

		/// <summary>
		/// The field set here also feeds the FT/HFT choice in trm_device_Tick, where an ignored UT
		/// adapter matches any type.
		/// </summary>
		private void tsm_adapter_ut_ignor_Click(object sender, EventArgs e)
		{
			tsm_adapter_ut_ignor.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				if (!this.tsm_adapter_ut_ignor.Checked)
				{
					this.ignor_Adapter_UT = true;
				}
				else
				{
					this.ignor_Adapter_UT = false;
				}
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			tsm_adapter_ut_ignor.Enabled = true;
		}

		/// <summary>
		/// Toggles the visibility of the two cabinet labels; the timer derives the check mark and
		/// the diagnose menu from both labels being visible.
		/// </summary>
		private void tsm_schrank_info_fenster_Click(object sender, EventArgs e)
		{
			tsm_schrank_info_fenster.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				if (!this.tsm_schrank_info_fenster.Checked)
				{
					this.label7.Visible = true;
					this.lbl_Schrank.Visible = true;
				}
				else
				{
					this.label7.Visible = false;
					this.lbl_Schrank.Visible = false;
				}
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			tsm_schrank_info_fenster.Enabled = true;
		}

		/// <summary>
		/// Plain check-mark toggle without password and without a backing field.
		/// </summary>
		private void ignorAdapterCubeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!ignorAdapterCubeToolStripMenuItem.Checked)
				ignorAdapterCubeToolStripMenuItem.Checked = true;
			else
				ignorAdapterCubeToolStripMenuItem.Checked = false;
		}

		/// <summary>
		/// Plain check-mark toggle without password and without a backing field.
		/// </summary>
		private void TSM_manuelLED_Click(object sender, EventArgs e)
		{
			if (!TSM_manuelLED.Checked)
				TSM_manuelLED.Checked = true;
			else
				TSM_manuelLED.Checked = false;
		}

		/// <summary>
		/// After the password editor closes, check_passwd runs to re-evaluate the stored admin
		/// password.
		/// </summary>
		private void tsm_edit_admin_paswd_Click(object sender, EventArgs e)
		{
			tsm_edit_admin_paswd.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				frm_edit_admin_passwd frm_edit_admin_passwd = new frm_edit_admin_passwd(this);
				frm_edit_admin_passwd.ShowDialog();
				this.check_passwd();
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			tsm_edit_admin_paswd.Enabled = true;
		}

		/// <summary>
		/// Fills the result lists with five fixed rows and saves them through Pruefung_save. Each
		/// row added to lst_pruefung gets one entry in lst_ok_nio in the same order, "1" for the
		/// YellowGreen rows and "0" for the red one, keeping the two lists index-aligned.
		/// </summary>
		private void valdalioDBTestToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ListViewItem item1 = new ListViewItem();
			item1.Text = "M1.0.1 - Stromaufnahme des Moduls - Prüfung UA=24V und UB=0V - Strom UA";
			item1.SubItems.Add("180mA");
			item1.SubItems.Add("190mA");
			item1.SubItems.Add("185mA");
			item1.BackColor = Color.YellowGreen;
			this.lst_pruefung.Items.Add(item1);
			this.lst_ok_nio.Items.Add("1");

			item1 = new ListViewItem();
			item1.Text = "M1.0.2 - Stromaufnahme des Moduls - Prüfung UA=0V und UB=24V - Strom UB";
			item1.SubItems.Add("180mA");
			item1.SubItems.Add("190mA");
			item1.SubItems.Add("185mA");
			item1.BackColor = Color.YellowGreen;
			this.lst_pruefung.Items.Add(item1);
			this.lst_ok_nio.Items.Add("1");

			item1 = new ListViewItem();
			item1.Text = "M1.0.3 - Stromaufnahme des Moduls - Prüfung UA=24V und UB=24V - Strom UA";
			item1.SubItems.Add("1A");
			item1.SubItems.Add("65mA");
			item1.SubItems.Add("63mA");
			item1.BackColor = Color.YellowGreen;
			this.lst_pruefung.Items.Add(item1);
			this.lst_ok_nio.Items.Add("1");

			item1 = new ListViewItem();
			item1.Text = "M1.0.4 - Stromaufnahme des Moduls - Prüfung UA=24V und UB=24V - Strom UB";
			item1.SubItems.Add("50mA");
			item1.SubItems.Add("65mA");
			item1.SubItems.Add("58mA");
			item1.BackColor = Color.Red;
			this.lst_pruefung.Items.Add(item1);
			this.lst_ok_nio.Items.Add("0");

			item1 = new ListViewItem();
			item1.Text = "M1.0.4 - Stromaufnahme des Moduls - Prüfung UA=24V und UB=24V - Strom UB";
			item1.SubItems.Add("50mA");
			item1.SubItems.Add("65mA");
			item1.SubItems.Add("58mA");
			item1.BackColor = Color.YellowGreen;
			this.lst_pruefung.Items.Add(item1);
			this.lst_ok_nio.Items.Add("1");
			Pruefung_save();
		}

		/// <summary>
		/// After the password check, shows the configured connection settings and provider, then
		/// connects, reports the result of check_Database_link and closes the connection.
		/// </summary>
		private void valdalioDBInfoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() != DialogResult.OK)
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			MessageBox.Show("User: " + Valdalio_DB_UID +
							"\nPasswd: " + Valdalio_DB_PWD +
							"\nDatenbank: " + Valdalio_DB_Database +
							"\nServer: " + Valdalio_DB_server +
							"\nNummer: " + Valdalio_DB_pruefgeraet_nr +
							"\nFile: " + Valdalio_DB_File_Pfad +
							"\nArt: " + provider, " Valdalio-Datenbank");
			valdalio_db VALDALIO = new valdalio_db(Valdalio_DB_UID,
										Valdalio_DB_PWD,
										Valdalio_DB_Database,
										Valdalio_DB_server,
										Valdalio_DB_pruefgeraet_nr,
										Valdalio_DB_File_Pfad,
										provider);
			VALDALIO.Database_verbinde();
			MessageBox.Show("Link: " + VALDALIO.check_Database_link().ToString());
			VALDALIO.Database_schließen();
		}

		/// <summary>
		/// Writes a fixed serial into lbl_serial and uses it for the lookup below.
		/// </summary>
		private void valdalioDBMacToolStripMenuItem_Click(object sender, EventArgs e)
		{
			lbl_serial.Text = "110000000000413718";
			bool fehler = false;
			valdalio_db VALDALIO = new valdalio_db(Valdalio_DB_UID,
										Valdalio_DB_PWD,
										Valdalio_DB_Database,
										Valdalio_DB_server,
										Valdalio_DB_pruefgeraet_nr,
										Valdalio_DB_File_Pfad,
										provider);
			// The link is tried at most twice with 500 ms pauses, and fehler becomes true only
			// when both tries fail. The station queries below still run when fehler is true.
			if (!VALDALIO.check_Database_link())
			{
				System.Threading.Thread.Sleep(500);
				if (!VALDALIO.check_Database_link())
				{
					System.Threading.Thread.Sleep(500);
					fehler = true;
				}
			}
			string erg = "";
			// Stations are queried in list order, and the first answer that is neither "none" nor
			// empty stops the loop. If every station answers "none", erg holds "none"; with an
			// empty station list it stays "".
			for (int i = 0; i < Valdalio_DB_Proc_Station.Count; i++)
			{
				erg = "";
				erg = VALDALIO.GetMac_Adress(lbl_serial.Text, Valdalio_DB_Proc_Station[i]);
				if (erg != "none" && erg != "")
				{
					break;
				}
			}
			MessageBox.Show("Ergebnis: '" + erg + "'\nFehler: " + fehler.ToString());
		}

		/// <summary>
		/// Close raises the form's normal closing events.
		/// </summary>
		private void btn_exit_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Shows the same settings without the provider line and checks the link without calling
		/// Database_verbinde first, then calls Database_schließen.
		/// </summary>
		private void dbcloseToolStripMenuItem_Click(object sender, EventArgs e)
		{
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() != DialogResult.OK)
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			MessageBox.Show("User: " + Valdalio_DB_UID +
							"\nPasswd: " + Valdalio_DB_PWD +
							"\nDatenbank: " + Valdalio_DB_Database +
							"\nServer: " + Valdalio_DB_server +
							"\nNummer: " + Valdalio_DB_pruefgeraet_nr +
							"\nFile: " + Valdalio_DB_File_Pfad, " Valdalio-Datenbank");
			valdalio_db VALDALIO = new valdalio_db(Valdalio_DB_UID,
										Valdalio_DB_PWD,
										Valdalio_DB_Database,
										Valdalio_DB_server,
										Valdalio_DB_pruefgeraet_nr,
										Valdalio_DB_File_Pfad,
										provider);
			MessageBox.Show("Link: " + VALDALIO.check_Database_link().ToString());
			VALDALIO.Database_schließen();
		}

		/// <summary>
		/// Returns (true, new version) when an update is available, (false, "nicht verfügbar") when
		/// the update check throws, and (false, "aktuell") when the application is not
		/// network-deployed or no update is available.
		/// </summary>
		private System.Tuple<bool, string> check_update()
		{
			System.Deployment.Application.UpdateCheckInfo info = null;
			if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
			{
				try
				{
					info = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CheckForDetailedUpdate();

				}
				catch (Exception ex)
				{
					return new System.Tuple<bool, string>(false, "nicht verfügbar");
				}
				if (info.UpdateAvailable)
				{
					return new Tuple<bool, string>(true, info.AvailableVersion.ToString());
				}
			}
			return new Tuple<bool, string>(false, "aktuell");
		}

		/// <summary>
		/// Saves whatever the result lists currently hold.
		/// </summary>
		private void testInterneDBPostgresqlToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Pruefung_save();

		}

		/// <summary>
		/// Turning debug mode on also writes a log entry; the timer then shows the debug window and
		/// forces ignore_error on. Turning it off hides the window only if version() no longer
		/// reports "Debug".
		/// </summary>
		private void TSM_DEBUG_INFOS_Click(object sender, EventArgs e)
		{
			TSM_DEBUG_INFOS.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				if (!TSM_DEBUG_INFOS.Checked)
				{
					debug_infos = true;
					add_debug_log("Schalte Debug-Modus ein");
				}
				else
				{
					debug_infos = false;
				}
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			TSM_DEBUG_INFOS.Enabled = true;
		}

		/// <summary>
		/// Flips debug_mac against the current check mark without a password; the timer mirrors the
		/// field into the check mark.
		/// </summary>
		private void debugMacToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (debugMacToolStripMenuItem.Checked)
				debug_mac = false;
			else
				debug_mac = true;
		}

		/// <summary>
		/// Withdraws a shift-leader release for an order number typed into the input box, not for
		/// the order shown on the form. The shift-leader dialog must return OK before
		/// clear_auftragsfreigabe runs. Both outcomes are logged with the user name from that
		/// dialog, and the main form stays disabled until the end.
		/// </summary>
		private void tsm_schicht_clear_auftrag_Click(object sender, EventArgs e)
		{
			tsm_schicht_clear_auftrag.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				this.Enabled = false;
				frm_inputbox frm_inputbox = new frm_inputbox("Auftrag?", "Bitte Auftragsnummer eingeben:");
				if (frm_inputbox.ShowDialog() == DialogResult.OK)
				{
					// schichtfuehrer is built with the form's current order label; the order to
					// clear is passed separately below.
					schichtfuehrer schichtfuehrer = new schichtfuehrer(Schichtfuehrer_Log_pfad, Schichtfuehrer_sicherung_pfad, Schichtfuehrer_Passwort, this.version(), this.lbl_Auftragsnummer.Text, 0, Schichtfuehrer_serial_retry, Schichtfuehrer_max_err_auft);
					frm_schichtfuehrer_meldung frm_schichtfuehrer_meldung = new frm_schichtfuehrer_meldung(schichtfuehrer, "Dem Auftrag: " + frm_inputbox.rueckgabe + " wird die gegebene Freigabe wieder entzogen", false);
					if (frm_schichtfuehrer_meldung.ShowDialog() == DialogResult.OK)
					{
						// The result of clear_auftragsfreigabe is passed on as the success flag of
						// the log entry.
						bool er = schichtfuehrer.clear_auftragsfreigabe(frm_inputbox.rueckgabe);
						schichtfuehrer.add_log("Die Freigabe für den Auftrag: " + frm_inputbox.rueckgabe + " wurde gelöscht", frm_schichtfuehrer_meldung.user_name, er);
					}
					else
					{
						schichtfuehrer.add_log("Die Freigabe für den Auftrag: " + frm_inputbox.rueckgabe + " NICHT wurde gelöscht -- Abbruch durch Benutzer", frm_schichtfuehrer_meldung.user_name, false);
					}
					frm_schichtfuehrer_meldung.Close();
				}
				frm_inputbox.Close();
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			this.Enabled = true;
			tsm_schicht_clear_auftrag.Enabled = true;
		}

		/// <summary>
		/// Opens the shift-leader log viewer; the entry that the log was opened is written after
		/// the viewer closes, under the user "Admin".
		/// </summary>
		private void tsm_schicht_log_Click(object sender, EventArgs e)
		{
			tsm_schicht_log.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				this.Enabled = false;
				schichtfuehrer schichtfuehrer = new schichtfuehrer(Schichtfuehrer_Log_pfad, Schichtfuehrer_sicherung_pfad, Schichtfuehrer_Passwort, this.version(), this.lbl_Auftragsnummer.Text, 0, Schichtfuehrer_serial_retry, Schichtfuehrer_max_err_auft);
				frm_log frm_log = new frm_log(schichtfuehrer);
				frm_log.ShowDialog();
				schichtfuehrer.add_log("Logdatei wurde geöffnet", "Admin", true);
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			this.Enabled = true;
			tsm_schicht_log.Enabled = true;
		}

		/// <summary>
		/// Adds a serial only if it is not already listed, so lst_serials holds distinct serials.
		/// Example: adding "A", "A", "B" leaves a count of 2.
		/// </summary>
		private void add_new_seriel(string serial)
		{
			for (int i = 0; i < lst_serials.Count; i++)
			{
				if (lst_serials[i] == serial)
					return;
			}
			lst_serials.Add(serial);
		}

		/// <summary>
		/// Locks when the number of distinct failing serials reaches
		/// sperre_pruefsystem_nach_fehler_anzahl or a lock is already set. Example with a threshold
		/// of 3: serials A, B, C give a count of 3 and trigger the lock. The lock is written out
		/// before the shift-leader dialog appears.
		/// </summary>
		private bool system_sperr_check()
		{
			if (lst_serials.Count >= sperre_pruefsystem_nach_fehler_anzahl || system_sperre == true)
			{
				system_sperre_write(true);
				system_sperre = true;
				schichtfuehrer schichtfuehrer = new schichtfuehrer(Schichtfuehrer_Log_pfad, Schichtfuehrer_sicherung_pfad, Schichtfuehrer_Passwort, this.version(), this.lbl_Auftragsnummer.Text, 0, Schichtfuehrer_serial_retry, Schichtfuehrer_max_err_auft);
				frm_schichtfuehrer_meldung frm_schichtfuehrer_meldung = new frm_schichtfuehrer_meldung(schichtfuehrer, "Das Pruefsystem wurd gesperrt. Es könnte ein Defekt am Pruefsystem vorliegen.\nBitte wenden Sie sich an den Schichtführer oder an die Prüftechnik. \n\nAuftrag freigeben?", false);
				// Without release, the menu and exit button are enabled, the test is reset and
				// true is returned, so the caller stops. Release clears the serial list, logs the
				// reset, writes the lock state as false and returns false.
				if (frm_schichtfuehrer_meldung.ShowDialog() != DialogResult.OK)
				{
					menuStrip1.Enabled = true;
					btn_exit.Visible = true;
					reinit_prüfung(false);
					MessageBox.Show("Das Pruefsystem wurd gesperrt. Es könnte ein Defekt am Pruefsystem vorliegen.\n\n" +
										"Diese Sperre kann nur durch den Schichtführer oder die Prüftechnik aufgehoben werden", "Sperre", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return true;
				}
				else
				{
					lst_serials.Clear();
					schichtfuehrer.add_log("Pruefsystemsperre \"Max Fehler hintereinander überschritten\" reset", "", true);
					system_sperre_write(false);
					system_sperre = false;
					frm_schichtfuehrer_meldung.Close();
					return false;
				}
			}
			return false;

		}

		/// <summary>
		/// Builds "yyyyMMdd_HHmmss_P&lt;version&gt;_T&lt;version&gt;_" from the current local time.
		/// Both the P and the T part call version(), so the same value appears twice.
		/// </summary>
		public string get_version_zeit()
		{
			string rueckgabe = "";
			System.DateTime jetzt = System.DateTime.Now;
			rueckgabe += string.Format("{0:yyyy}", jetzt);
			rueckgabe += string.Format("{0:MM}", jetzt);
			rueckgabe += string.Format("{0:dd}", jetzt);
			rueckgabe += "_";
			rueckgabe += string.Format("{0:HH}", jetzt);
			rueckgabe += string.Format("{0:mm}", jetzt);
			rueckgabe += string.Format("{0:ss}", jetzt);
			rueckgabe += "_P";
			rueckgabe += this.version();
			rueckgabe += "_T";
			rueckgabe += this.version().ToString();
			rueckgabe += "_";
			return rueckgabe;
		}

		/// <summary>
		/// Opens the test-constant editor after the password check.
		/// </summary>
		private void ZSM_edit_pruefkonstanten_Click(object sender, EventArgs e)
		{
			ZSM_edit_pruefkonstanten.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				frm_edit_pruefkonstanten frm_edit_pruefkonstanten = new frm_edit_pruefkonstanten(this);
				frm_edit_pruefkonstanten.ShowDialog();
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			ZSM_edit_pruefkonstanten.Enabled = true;
		}

		#region Debug-Log
		/// <summary>
		/// Must run before the first add_debug_log call, because get_debug_log_id searches this
		/// list.
		/// </summary>
		private void init_debug_log_id()
		{
			lst_debug_log_id = new List<debug_log_id>();
		}

		/// <summary>
		/// The key is the first two tab-separated fields joined together, which is the calling
		/// method name plus the log text up to its first tab. Texts that differ only after such a
		/// tab therefore share an id.
		/// </summary>
		private string get_debug_log_id(string debug_text)
		{
			string[] split = debug_text.Split('\t');

			frm_pruefsystem.debug_log_id id = new frm_pruefsystem.debug_log_id();
			string suche = debug_text;
			if (split.Count() > 1)
				suche = (split[0] + split[1]);
			id = this.lst_debug_log_id.Find(x => x.text == suche);
			if (id == null)
			{
				// A new id is the list count before insertion, padded to five digits: the first
				// key gets "00000" and the second "00001". From 100000 entries on, the id has six
				// digits.
				string id_neu = this.lst_debug_log_id.Count().ToString("00000");
				this.lst_debug_log_id.Add(new frm_pruefsystem.debug_log_id { id = id_neu, text = suche });
				return id_neu;
			}
			else
				return id.id;
		}

		/// <summary>
		/// Frame 1 of the stack trace is the method that called add_debug_log, and its name is
		/// prefixed to the text. The delegate runs through Invoke on the UI thread, so callers on
		/// worker threads wait until the entry is added.
		/// </summary>
		public void add_debug_log(string log_text)
		{
			System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();    // get call stack
			string log_zeile = stackTrace.GetFrame(1).GetMethod().Name + " \t " + log_text;
			MethodInvoker method = delegate
			{
				this.lst_debug.Items.Add(System.DateTime.Now.ToString() + " \t " + get_debug_log_id(log_zeile) + "\t" + log_zeile);
				if (debug_infos)
				{
					// Selecting the last item and then clearing the selection scrolls the list to
					// its end without leaving a highlighted line. This is skipped while the mouse
					// rests on the list or debug mode is off.
					if (!this.debug_log_hold_scroll)
					{
						this.lst_debug.SelectedIndex = this.lst_debug.Items.Count - 1;
						this.lst_debug.SelectedIndex = -1;
					}
				}
				if (this.save_debug_log)
				{
					try
					{
						// The file entry is appended only if the folder exists. Any exception from
						// the write is caught and ignored, so a failing write never reaches the
						// caller of add_debug_log.
						if (System.IO.Directory.Exists(save_debug_log_pfad))
						{
							Application.DoEvents();
							File.AppendAllText(this.save_debug_log_pfad + "\\" + this.save_debug_log_filename + ".txt", System.DateTime.Now.ToString() + " - " + log_zeile + "\r\n");
							Application.DoEvents();

						}
					}
					catch (Exception e)
					{
					}
				}
			};

			this.lst_debug.Invoke(method);
		}
		/// <summary>
		/// Writes all list entries to "&lt;ticks&gt;&lt;serial&gt;_ende.txt" in save_debug_log_pfad
		/// and clears the list only after a successful write. If the folder is missing, nothing is
		/// written and the list is kept; a failed write shows an error box.
		/// </summary>
		public void debug_log_speichern()
		{
			MethodInvoker method = delegate
			{
				String[] items = this.lst_debug.Items.OfType<String>().ToArray();
				try
				{
					if (Directory.Exists(this.save_debug_log_pfad))
					{
						System.IO.File.WriteAllLines(this.save_debug_log_pfad + "\\" + System.DateTime.Now.Ticks.ToString() + lbl_serial.Text + "_ende.txt", items);
						this.lst_debug.Items.Clear();
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + ex.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			};
			this.lst_debug.Invoke(method);
		}
		#endregion

		/// <summary>
		/// The checkbox and TSM_Reset_Abgleich share reset_modul_abgleich, and the timer mirrors
		/// the field into the menu check mark.
		/// </summary>
		private void chk_reset_prüefling_CheckedChanged(object sender, EventArgs e)
		{
			this.reset_modul_abgleich = chk_reset_prüefling.Checked;
		}

		/// <summary>
		/// Same flip-the-field pattern as the other password-guarded toggles, for
		/// reset_modul_abgleich.
		/// </summary>
		private void TSM_Reset_Abgleich_Click(object sender, EventArgs e)
		{
			TSM_Reset_Abgleich.Enabled = false;
			frm_passwort frm_passwort = new frm_passwort(this, this.passwd);
			if (frm_passwort.ShowDialog() == DialogResult.OK)
			{
				if (!TSM_Reset_Abgleich.Checked)
				{
					reset_modul_abgleich = true;
				}
				else
				{
					reset_modul_abgleich = false;
				}
			}
			else
			{
				MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			TSM_Reset_Abgleich.Enabled = true;
		}

		/// <summary>
		/// While the mouse hovers over the list, add_debug_log stops auto-scrolling; MouseLeave
		/// turns it back on.
		/// </summary>
		private void lst_debug_MouseHover(object sender, EventArgs e)
		{
			debug_log_hold_scroll = true;
		}

		private void lst_debug_MouseLeave(object sender, EventArgs e)
		{
			debug_log_hold_scroll = false;
		}

		private void btn_clear_debug_Click(object sender, EventArgs e)
		{
			lst_debug.Items.Clear();
		}

		/// <summary>
		/// Copies the list text before the dialog opens and writes it with Encoding.Default, the
		/// system's ANSI code page; cancelling writes nothing.
		/// </summary>
		private void btn_save_debug_Click(object sender, EventArgs e)
		{
			SaveFileDialog myDialog = new SaveFileDialog();
			var lines = new string[lst_debug.Items.Count];
			for (int i = 0; i < lst_debug.Items.Count; i++)
				lines[i] = lst_debug.Items[i].ToString();
			if (myDialog.ShowDialog() == DialogResult.OK)
				File.WriteAllLines(myDialog.FileName, lines, System.Text.Encoding.Default);
		}

		/// <summary>
		/// Waits about sleep_ms milliseconds while pumping UI messages between 1 ms sleeps, so the
		/// form keeps repainting. Each Sleep(1) can last longer than 1 ms, so the total is at least
		/// and often more than sleep_ms; zero or a negative value returns at once.
		/// </summary>
		public void system_pause(int sleep_ms)
		{
			int i = 0;
			while (i < sleep_ms)
			{
				Application.DoEvents();
				i++;
				Thread.Sleep(1);
			}
		}

		private void toleranzenBearbeitenToolStripMenuItem_Click(object sender, EventArgs e)
		{

		}
	}

}
