/*
 * Drives a Station's device-test dialog through its buttons and fields with a Dialoge answer that
 * works the dialog on its first showing and reads its result list on the second. The first answer
 * queues a click on "Setzen" and returns None, so the dialog stays open. The invalid voltage then
 * raises a message box, which is cancelled, closed with OK and recorded. The diagnosis menu
 * handlers are then checked against the cube's outputs.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using IO_Adapter;
using Xunit;

namespace Pruefsystem.Tests
{
    public class TestgeraeteTests
    {
        /// <summary>
        /// Searches nested controls by Name and takes the first match, so a missing name throws
        /// IndexOutOfRangeException.
        /// </summary>
        static void eingabe(Form f, string feld, string wert) { f.Controls.Find(feld, true)[0].Text = wert; }
        /// <summary>
        /// Button names carry a btn_ prefix, so "iolink_lesen" finds btn_iolink_lesen.
        /// </summary>
        static void klicke(Form f, string knopf) { ((Button)f.Controls.Find("btn_" + knopf, true)[0]).PerformClick(); }

        [Fact]
        public void Testgeraete_antworten_Zustand_zeigt_sich_beim_naechsten_Lesen_Fehleingabe_gemeldet()
        {
            using (Station st = new Station())
            using (Bench_Datei bench = new Bench_Datei())
            {
                st.verbinde_geraete();
                // Filled only when the dialog is answered a second time; if it never is, it stays
                // null and the comparison fails.
                string[] antworten = null;
                Dialoge d = new Dialoge((f, text, mal) =>
                {
                    // Any other modal window, such as the invalid-input message box, gets Cancel,
                    // which Dialoge turns into OK for a message box.
                    if (!(f is Pruefsystem.Dialoge.frm_test_devices)) return DialogResult.Cancel;
                    if (mal == 1)
                    {
                        antworten = ((ListBox)f.Controls.Find("lst_antworten", true)[0]).Items.Cast<string>().ToArray();
                        return DialogResult.Cancel;
                    }
                    klicke(f, "netzteil_setzen");
                    klicke(f, "netzteil_ein");
                    klicke(f, "netzteil_messen");
                    eingabe(f, "iolink_index", "45");
                    klicke(f, "iolink_lesen");
                    eingabe(f, "matrix_y", "4");
                    eingabe(f, "matrix_x", "21");
                    klicke(f, "matrix_schliessen");
                    // Index 45 is read again after the matrix point is closed, and the expected
                    // value differs, so the closing shows on the next read.
                    klicke(f, "iolink_lesen");
                    eingabe(f, "iolink_index", "40");
                    eingabe(f, "iolink_daten", "01 02");
                    klicke(f, "iolink_schreiben");
                    klicke(f, "iolink_lesen");
                    eingabe(f, "iolink_index", "7F");
                    klicke(f, "iolink_lesen");
                    klicke(f, "kamera_pruefen");
                    // The voltage field rejects this, so the queued Setzen click adds no list line
                    // and opens the error message checked below.
                    eingabe(f, "netzteil_spannung", "24 V");
                    return Dialoge.Ausfuellen(f, "Setzen");
                });
                Ui.Run(() => Ui.Aufruf(st.frm, "testGeräteToolStripMenuItem_Click", null, EventArgs.Empty), d);
                Assert.Equal(new[]
                {
                    "Netzteil Setzen: gesetzt",
                    "Netzteil Ein: ein",
                    "Netzteil Strom messen: 0,045 A",
                    "IO-Link Lesen: 00-00-04-00",
                    "Matrix Schließen: geschlossen",
                    "IO-Link Lesen: 00-00-00-00",
                    "IO-Link Schreiben: geschrieben",
                    "IO-Link Lesen: 01-02",
                    "IO-Link Lesen: Fehler: IO-Link: Index 0x7F/0 nicht vorhanden",
                    "Kamera Prüfen: i.O."
                }, antworten);
                Assert.True(d.Enthaelt("Ungültige Eingabe für \"Netzteil Setzen\""));

                // The diagnosis menu's cube tools switch output 3.
                cls_IO cube = Ui.Feld<str_geraete_schrank>(st.frm, "hwd_schrank_geraete").dev_cube;
                Ui.Run(() => Ui.Aufruf(st.frm, "setOutputToolStripMenuItem_Click", null, EventArgs.Empty));
                Assert.Contains(3, cube.ausgaenge);
                Ui.Run(() => Ui.Aufruf(st.frm, "clearOutputToolStripMenuItem_Click", null, EventArgs.Empty));
                Assert.DoesNotContain(3, cube.ausgaenge);
            }
        }
    }
}
