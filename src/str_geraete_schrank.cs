using DeviceLib;
using EyeVisionDLL;
using IO_Adapter;

namespace Pruefsystem
{
    /// <summary>Die Geräte des Prüfschranks, von init_geraete_klassen angelegt.</summary>
    public class str_geraete_schrank
    {
        /// <summary>
        /// The fields stay null until they are filled; the tests pass an empty instance.
        /// </summary>
        public cls_Netzteil dev_netzteil;
        public LXI_Matrix dev_matrix;
        public murr_cube_20 dev_cube;
        public eyeVisionDLL dev_led;
        public cls_Multimeter dev_multimerter;
        public cls_kalibrator dev_kalibrator;
        public cls_IOLink dev_IOlink;
    }
}
