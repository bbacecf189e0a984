using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Pruefsystem;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Pruefsystem.Tests
{
    /// <summary>
    /// Runs test code on one long-lived UI thread (Mono's WinForms wants one) and answers the
    /// dialogs and message boxes the code opens, so no test hangs on a modal window.
    /// </summary>
    public static class Ui
    {
        static Form host;
        static readonly object sperre = new object();

        static Ui()
        {
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        }

        static void starte()
        {
            lock (sperre)
            {
                if (host != null) return;
                ManualResetEvent bereit = new ManualResetEvent(false);
                Thread t = new Thread(() =>
                {
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                    host = new Form { ShowInTaskbar = false };
                    IntPtr h = host.Handle;
                    bereit.Set();
                    Application.Run();
                });
                t.IsBackground = true;
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                bereit.WaitOne();
            }
        }

        /// <summary>Runs the action on the UI thread; dialogs are answered by antwort (see Dialoge).</summary>
        public static void Run(Action aktion, Dialoge dialoge = null)
        {
            starte();
            Exception fehler = null;
            host.Invoke(new MethodInvoker(() =>
            {
                Timer timer = new Timer { Interval = 50 };
                if (dialoge != null) timer.Tick += (s, e) => dialoge.pruefe();
                timer.Start();
                try { aktion(); }
                catch (Exception ex) { fehler = ex; }
                finally { timer.Stop(); timer.Dispose(); }
            }));
            if (fehler != null) ExceptionDispatchInfo.Capture(fehler).Throw();
        }

        /// <summary>Calls a private method of an object.</summary>
        public static object Aufruf(object ziel, string methode, params object[] argumente)
        {
            MethodInfo m = ziel.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == methode && x.GetParameters().Length == argumente.Length);
            try { return m.Invoke(ziel, argumente); }
            catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        public static T Feld<T>(object ziel, string name)
        {
            return (T)ziel.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(ziel);
        }

        public static void Setze(object ziel, string name, object wert)
        {
            ziel.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(ziel, wert);
        }

        /// <summary>The text of a message box form (Mono keeps it in a private field).</summary>
        public static string MeldungsText(Form f)
        {
            FieldInfo feld = f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(x => x.FieldType == typeof(string) && x.Name.Contains("text"));
            return feld == null ? "" : (string)feld.GetValue(f);
        }
    }

    /// <summary>
    /// Answers modal windows: the topmost open dialog is handed to the test's answer with the
    /// number of earlier answers to it; the answer fills it and returns the DialogResult to close
    /// it with (None: the answer clicked a button itself and is asked again if the dialog stays
    /// open; null: leave it open for now). Every answer is recorded as "title: text".
    /// </summary>
    public class Dialoge
    {
        readonly Func<Form, string, int, DialogResult?> antwort;
        readonly Dictionary<Form, int> beantwortet = new Dictionary<Form, int>();
        readonly Dictionary<Form, DateTime> zuletzt = new Dictionary<Form, DateTime>();
        public readonly List<string> gesehen = new List<string>();

        public Dialoge(Func<Form, string, DialogResult?> antwort) : this((f, t, n) => antwort(f, t)) { }
        public Dialoge(Func<Form, string, int, DialogResult?> antwort) { this.antwort = antwort; }

        /// <summary>Closes every window with its cancel answer (OK for a message box).</summary>
        public static Dialoge Abbrechen() { return new Dialoge((f, t) => DialogResult.Cancel); }

        static bool ist_meldung(Form f) { return f.GetType().Name.Contains("MessageBox"); }

        internal void pruefe()
        {
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && x.Modal);
            if (f == null) return;
            int mal;
            beantwortet.TryGetValue(f, out mal);
            DateTime wann;
            if (mal > 0 && (!zuletzt.TryGetValue(f, out wann) || (DateTime.Now - wann).TotalMilliseconds < 300)) return;
            string text = ist_meldung(f) ? Ui.MeldungsText(f) : string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text));
            DialogResult? ergebnis = antwort(f, text, mal);
            if (ergebnis == null) return;
            gesehen.Add(f.Text + ": " + text);
            beantwortet[f] = mal + 1;
            if (ergebnis == DialogResult.None)
            {
                zuletzt[f] = DateTime.Now;
                return;
            }
            zuletzt.Remove(f);
            f.DialogResult = ist_meldung(f) && ergebnis == DialogResult.Cancel ? DialogResult.OK : ergebnis.Value;
        }

        public bool Enthaelt(string teil) { return gesehen.Any(g => g.Contains(teil)); }

        /// <summary>Fills the named fields of a dialog, then clicks its button with that text (after this tick).</summary>
        public static DialogResult Ausfuellen(Form f, string knopf, params string[] feld_wert)
        {
            for (int i = 0; i < feld_wert.Length; i += 2)
                Ui.Feld<Control>(f, feld_wert[i]).Text = feld_wert[i + 1];
            Button b = Knopf(f, knopf);
            f.BeginInvoke(new MethodInvoker(b.PerformClick));
            return DialogResult.None;
        }

        /// <summary>The button with that text anywhere in the form.</summary>
        public static Button Knopf(Control c, string text)
        {
            return c.Controls.OfType<Button>().FirstOrDefault(x => x.Text == text)
                ?? c.Controls.Cast<Control>().Select(k => Knopf(k, text)).FirstOrDefault(x => x != null);
        }
    }
}
