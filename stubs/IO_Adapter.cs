// STAND-IN: not the real IO_Adapter library. The cabinet's IO cube: it keeps the outputs the
// program sets; its inputs (adapter coding, start button, ...) come from the bench file
// (cube.eingaenge: the numbers of the inputs that are high).
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceLib;

namespace IO_Adapter
{
    public class cls_IO
    {
        protected readonly string adresse;
        protected bool verbunden;
        public readonly HashSet<int> ausgaenge = new HashSet<int>();

        public cls_IO(string ip, int port) { adresse = ip + ":" + port; }

        public void Connect()
        {
            Bench.laden();
            verbunden = true;
        }

        public void Disconnect() { verbunden = false; }

        public void Reset()
        {
            pruefe_verbindung();
            ausgaenge.Clear();
        }

        public string Identifikation()
        {
            pruefe_verbindung();
            return GetType().Name + " Stand-in " + adresse;
        }

        public bool get_bit(int eingang)
        {
            pruefe_verbindung();
            string hoch = Bench.text("cube.eingaenge") ?? "";
            return hoch.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).Contains(eingang);
        }

        public void Set_Bit(int ausgang, bool wert)
        {
            pruefe_verbindung();
            if (wert) ausgaenge.Add(ausgang);
            else ausgaenge.Remove(ausgang);
        }

        void pruefe_verbindung()
        {
            if (!verbunden) throw new ArgumentException("Cube (" + adresse + "): keine Verbindung");
        }
    }

    public class murr_cube_20 : cls_IO
    {
        public murr_cube_20(string ip, int port) : base(ip, port) { }
    }
}
