// STAND-IN: not the real EyeVisionDLL. The LED camera: a check needs the named XML
// configuration to exist and parse; its verdict (erg_all) comes from the bench file
// (kamera.ergebnis, or kamera.<xml file name> for one configuration).
using System;
using System.IO;
using System.Xml;
using DeviceLib;

namespace EyeVisionDLL
{
    public class eyeVisionDLL
    {
        readonly string adresse;
        bool verbunden;
        public bool erg_all;

        public eyeVisionDLL(string ip, int port) { adresse = ip + ":" + port; }

        public bool eyeVision_connect()
        {
            try { Bench.laden(); }
            catch (ArgumentException) { return false; }
            verbunden = true;
            return true;
        }

        public void eyeVision_disconnect() { verbunden = false; }

        public bool eyeVision_pruefung_xml(string pfad)
        {
            erg_all = false;
            if (!verbunden || !File.Exists(pfad)) return false;
            try { new XmlDocument().Load(pfad); }
            catch (XmlException) { return false; }
            string ergebnis = Bench.text("kamera." + Path.GetFileName(pfad)) ?? Bench.text("kamera.ergebnis");
            erg_all = ergebnis != null && ergebnis.ToLowerInvariant() == "true";
            return true;
        }
    }
}
