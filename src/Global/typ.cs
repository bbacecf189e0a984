/*
 * Numbers the module types as byte values 0 to 21. Pruefablauf_std_in_out compares modul_type with
 * these numbers and ranges, for example modul_type <= HFT_Output_AIN for the first two types.
 */
namespace Pruefsystem.Global
{
    /// <summary>
    /// Modultypen in der Reihenfolge von get_modul_name: 0-11 Standard, 12-17 Single-Wire,
    /// 18-19 RTD, 20-21 TH (siehe only_pruefung und lade_toleranzen).
    /// </summary>
    public enum typ : byte
    {
        /// <summary>
        /// The values are also used as plain ints in range checks, so renumbering them changes
        /// which checks match.
        /// </summary>
        HFT_Input_AIN = 0,
        HFT_Output_AIN = 1,
        FT_Output_Multi = 2,
        FT_Output_0_10 = 3,
        FT_Output_10_10 = 4,
        FT_Output_0_20 = 5,
        FT_Output_4_20 = 6,
        FT_Input_Multi = 7,
        FT_Input_0_10 = 8,
        FT_Input_10_10 = 9,
        FT_Input_0_20 = 10,
        FT_Input_4_20 = 11,
        FT_Output_Multi_SW_Brarivik = 12,
        FT_Input_Multi_SW_Brarivik = 13,
        FT_Input_Multi_SW_Valdalio = 14,
        HFT_Output_Multi_SW = 15,
        HFT_Input_Multi_SW_Brarivik = 16,
        HFT_Input_Multi_SW_Valdalio = 17,
        HFT_RTD = 18,
        FT_RTD = 19,
        HFT_TH = 20,
        FT_TH = 21
    }
}
