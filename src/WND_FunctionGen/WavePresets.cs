/*
 * Saves the wave rows as a preset, lists the saved presets and loads one back into FG_VM's rows.
 * Each row becomes one Wave element whose attributes hold its settings, and elements are read back
 * by position. Saving and loading must therefore use the same attribute names, and the name list
 * must come from the same folder that loading reads.
 */
using Zenmedex.WND_FunctionGen.User_Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Xml;

namespace Zenmedex.WND_FunctionGen
{
    // Waveform presets: one XML file per preset, in a folder beside the Fitting Library.
    public class WavePresets
    {
        /// <summary>
        /// Presets sit in a fixed folder under the user's roaming application data.
        /// </summary>
        string presetPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
            + "\\Soldalin Technologies Australia\\Zenmedex\\Waveform Presets\\";

        // 0 = saved, 1 = failed
        public int saveWaveformsToDisk(string presetName, List<WaveFormParams> waves)
        {
            try
            {
                Directory.CreateDirectory(presetPath);
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("WavePreset");
                doc.AppendChild(root);
                foreach (WaveFormParams wave in waves)
                {
                    XmlElement node = doc.CreateElement("Wave");
                    // XmlConvert writes culture-invariant text, so a preset saved under one number
                    // format reads back under another.
                    node.SetAttribute("WaveEnable", XmlConvert.ToString(wave.WaveEnable));
                    node.SetAttribute("Wavetype", wave.Wavetype);
                    node.SetAttribute("MinPer", XmlConvert.ToString(wave.MinPer));
                    node.SetAttribute("MaxPer", XmlConvert.ToString(wave.MaxPer));
                    node.SetAttribute("NumWaves", XmlConvert.ToString(wave.NumWaves));
                    node.SetAttribute("Wavelength", XmlConvert.ToString(wave.Wavelength));
                    node.SetAttribute("WaveShift", XmlConvert.ToString(wave.WaveShift));
                    node.SetAttribute("Channel", XmlConvert.ToString(wave.Channel));
                    // Colour text is in #AARRGGBB form, which ColorConverter parses again on load.
                    node.SetAttribute("colour", wave.colour.ToString());
                    node.SetAttribute("ControlType", XmlConvert.ToString(wave.ControlType));
                    node.SetAttribute("Math", wave.Math);
                    root.AppendChild(node);
                }
                // An existing preset of the same name is overwritten.
                doc.Save(presetPath + presetName + ".xml");
            }
            catch (Exception)
            {
                return 1;
            }
            return 0;
        }

        // reads the saved preset names into FG_VM.List_PresetNames
        public void listPresets()
        {
            // Cleared first so that repeated calls do not add names twice; if the folder does not
            // exist, the list stays empty.
            GlobalSettings.FG_VM.List_PresetNames.Clear();
            if (!Directory.Exists(presetPath))
                return;
            // Names are file names without .xml, which loadPreset appends again to open the chosen
            // file.
            foreach (string file in Directory.GetFiles(presetPath, "*.xml"))
                GlobalSettings.FG_VM.List_PresetNames.Add(Path.GetFileNameWithoutExtension(file));
        }

        // loads the preset at FG_VM.PresetSelectedIndex into the rows of FG_VM.WavesParamsList
        public void loadPreset()
        {
            FunctionGen_VM vm = GlobalSettings.FG_VM;
            // No selection (index -1) or an out-of-range index loads nothing.
            if (vm.PresetSelectedIndex < 0 || vm.PresetSelectedIndex >= vm.List_PresetNames.Count)
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(presetPath + vm.List_PresetNames[vm.PresetSelectedIndex] + ".xml");
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("Wave");
            // Matched by position: surplus Wave elements are ignored, and rows beyond the preset's
            // waves keep their current settings.
            for (int i = 0; i < nodes.Count && i < vm.WavesParamsList.Count; i++)
            {
                XmlElement node = (XmlElement)nodes[i];
                WaveFormParams wave = vm.WavesParamsList[i];
                // Malformed attribute text throws out of this method, leaving earlier rows already
                // changed.
                wave.WaveEnable = XmlConvert.ToBoolean(node.GetAttribute("WaveEnable"));
                wave.Wavetype = node.GetAttribute("Wavetype");
                wave.MinPer = XmlConvert.ToDouble(node.GetAttribute("MinPer"));
                wave.MaxPer = XmlConvert.ToDouble(node.GetAttribute("MaxPer"));
                wave.NumWaves = XmlConvert.ToDouble(node.GetAttribute("NumWaves"));
                wave.Wavelength = XmlConvert.ToDouble(node.GetAttribute("Wavelength"));
                wave.WaveShift = XmlConvert.ToDouble(node.GetAttribute("WaveShift"));
                wave.Channel = XmlConvert.ToInt32(node.GetAttribute("Channel"));
                wave.colour = (Color)ColorConverter.ConvertFromString(node.GetAttribute("colour"));
                wave.ControlType = XmlConvert.ToInt32(node.GetAttribute("ControlType"));
                wave.Math = node.GetAttribute("Math");
            }
            // The mode is taken from the first row alone.
            vm.ChannelWaves = vm.WavesParamsList[0].ControlType == 1;   // the window's one mode control shows the preset's
        }
    }
}
