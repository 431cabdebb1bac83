/*
 * Saves the function generator's current waveform parameters as a named preset. The save handler
 * rejects a name already in the shared preset list, then passes a copied list of the shared
 * parameters to wavePresets, closing only on success.
 */
using Zenmedex.Dialogs;
using Zenmedex.WND_FunctionGen.User_Controls;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Zenmedex.WND_FunctionGen.Dialogs
{
    /// <summary>
    /// Interaction logic for FuncGen_SavePreset.xaml
    /// </summary>
    public partial class FuncGen_SavePreset : Window
    {
        /// <summary>
        /// Must be assigned by the creator before Save is clicked, since it is used without a null
        /// check.
        /// </summary>
        public WavePresets wavePresets;

        public FuncGen_SavePreset()
        {
            InitializeComponent();
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            string PresetName = tb_PresetName.Text;
            // Matching is exact and case-sensitive, and an empty name is not rejected unless
            // already listed.
            foreach (string UsedPresetName in GlobalSettings.FG_VM.List_PresetNames)
            {
                if (UsedPresetName == PresetName)
                {
                    InfoMessage.Show("PresetName in use", "Error");
                    return;
                }
            }

            // A result of 1 means failure and keeps the dialog open; any other value closes it.
            if (wavePresets.saveWaveformsToDisk(PresetName, GlobalSettings.FG_VM.WavesParamsList.ToList()) == 1)
            {
                InfoMessage.Show("Failed To save preset", "Error");
            }
            else
            {
                Close();
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.ChangedButton == MouseButton.Left) && (e.ClickCount != 2))
            {
                this.DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
