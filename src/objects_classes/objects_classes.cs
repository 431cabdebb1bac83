/*
 * Holds the show model: a Show with its header fields, steps and per-channel enable mask; ShowStep
 * records of channel values and timings; and ShowFileInfo entries naming shows stored on the
 * device. exportShowToArbiterShow writes a .ns file made of two '#' comment lines, one
 * '$'-separated header line whose last field is the byte offset of the step data, and then one
 * fixed-size binary record per step. importArbiterShow reads only that header line back.
 * EnabledDMXChannel, filled by EnableDisableFitting from fitting addresses, decides which channel
 * values reach the file. ShowStep's setters keep seconds and raw 25 ms tick counts in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Zenmedex.objects_classes
{

    /// <summary>
    /// Of its properties only DisplayName goes through SetProperty; the others are plain
    /// auto-properties.
    /// </summary>
    public class Show : ViewModelBase
    {
        private string _DisplayName;
        public string showName { get; set; }
        public string DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                SetProperty(ref _DisplayName, value);
            }
        }

        public int showID { get; set; }

        public int DmxFootprint { get; set; }

        public int DmxStart { get; set; }

        public int showPriority { get; set; }   

        public int showLength { get; set; }

        public int showType { get; set; }

        public int memoryUsed { get; set; }

        /// <summary>
        /// Byte offset of the first step record, as read from the header by importArbiterShow;
        /// CopyShowWithNewShowID shifts it when an ID changes length.
        /// </summary>
        public int StepDataIdx { get; set; }

        public ObservableCollection<ShowStep> showSteps = new ObservableCollection<ShowStep>();

        private List<int> EnabledFittings = new List<int>();
        /// <summary>
        /// One flag per channel across two 512-channel universes, at index 512 * (universe - 1) +
        /// channel - 1.
        /// </summary>
        private bool[] EnabledDMXChannel = new bool[1024];

        /// <summary>
        /// Indexed by showType, so the order must match the showTypes enum: STATIC is S, DYNAMIC is
        /// D, TRANSPARENT is T.
        /// </summary>
        public string[] showTypeChars = new string[] {"S", "D", "T" };

        public enum showTypes
        {
            STATIC,
            DYNAMIC,
            TRANSPARENT
        }

        public Show()
        {
            string[] adjs = { "Bright", "Glorious", "Shining", "Flashy", "Dancing", "Sparkly", "Artistic", "Luminous", "Radiant", "Lustrous" };
            string[] nouns = { "Glitz", "Eclipse", "Beams", "Sparkle", "Spots", "Aura", "Lights", "Luminance", "Starlight", "Flashes" };
            // A random default name built from the two word lists; showID stays 0 until it is set.
            Random rand = new Random();
            showName = adjs[rand.Next(0, adjs.Length)] + " " + nouns[rand.Next(0, nouns.Length)];
            DmxStart = 1;
            showType = (int)showTypes.DYNAMIC;
        }

        /// <summary>
        /// The copy gets new step objects, a new fittings list and a cloned channel mask, so
        /// editing it leaves the source show unchanged.
        /// </summary>
        public Show(Show show)
        {
            showName = show.showName + " copy";
            showID = show.showID;
            DmxFootprint = show.DmxFootprint;
            DmxStart = show.DmxStart;
            showPriority = show.showPriority;
            showLength= show.showLength;
            showType = show.showType;
            memoryUsed = show.memoryUsed;
            foreach (ShowStep ss in show.showSteps)
            {
                ShowStep step = new ShowStep(ss);
                showSteps.Add(step);
            }
            foreach (int i in show.EnabledFittings)
                EnabledFittings.Add(i);
            EnabledDMXChannel = (bool[])show.EnabledDMXChannel.Clone();
        }

        public List<int> GetEnabledFittingsList()
        {
            // Returns the internal list itself, so changes made by the caller change this show.
            return EnabledFittings;
        }

        public bool IsFittingEnabled(int UID)
        {
            return EnabledFittings.Contains(UID);
        }

        /// <summary>
        /// Enabling adds the UID once and sets the flags of the first fitting with that UID;
        /// disabling does nothing unless the UID is enabled, and otherwise removes it and clears
        /// that fitting's flags.
        /// </summary>
        public void EnableDisableFitting(int UID, bool Enable, List<FittingDetails> fittingDetailsList)
        {
            if (Enable)
            {
                if(!EnabledFittings.Contains(UID))
                    EnabledFittings.Add(UID);
                foreach(FittingDetails fitting in fittingDetailsList)
                {
                    // Fitting channels are 1-based and array indices 0-based; for example,
                    // universe 2, DMXStart 10 and footprint 3 set indices 521 to 523.
                    int universeOffset = 512 * (fitting.DMXUniverse - 1);
                    if (fitting.UID == UID)
                    {
                        for (int i = (fitting.DMXStart - 1); i < (fitting.DMXStart + fitting.DMXFootprint - 1); i++)                        
                            EnabledDMXChannel[i + universeOffset] = true;                        
                        break;
                    }
                }
            }
            else
            {
                if (!EnabledFittings.Contains(UID))
                    return;
                EnabledFittings.Remove(UID);
                foreach (FittingDetails fitting in fittingDetailsList)
                {
                    int universeOffset = 512 * (fitting.DMXUniverse - 1);
                    if (fitting.UID == UID)
                    {
                        for (int i = (fitting.DMXStart - 1); i < (fitting.DMXStart + fitting.DMXFootprint - 1); i++)
                            EnabledDMXChannel[i + universeOffset] = false;
                        break;
                    }
                }
            }
        }

        public void exportShowToArbiterShow(string saveLoc)
        {
            if (!Directory.Exists(saveLoc + "\\showExport\\"))
                Directory.CreateDirectory(saveLoc + "\\showExport\\");
            string file_loc = saveLoc + "\\showExport\\" + showID.ToString() + ".ns";
            // showLength is recomputed from the step list so the header count matches the records
            // written below.
            showLength = showSteps.Count;
            BinaryWriter bw = new BinaryWriter(new FileStream(file_loc, FileMode.Create), Encoding.Default);
            //build the header
            string sHeader = "#ShowName|ShowID|MEMusuage|DMXStart|DMXFoot|SHOWLength|Priority|Type|DataIdx\n";
            sHeader += "#fade_MSB|fade_LSB|Wait_MSB|Wait_LSB|Channale_vals\n";
            string sDataInfo = "$" + showName;
            sDataInfo += "$" + showID.ToString();
            sDataInfo += "$" + memoryUsed.ToString();
            sDataInfo += "$" + DmxStart.ToString();
            sDataInfo += "$" + DmxFootprint.ToString();
            sDataInfo += "$" + showLength.ToString();
            sDataInfo += "$" + showPriority.ToString();
            sDataInfo += "$" + showTypeChars[showType] + "$";
            // The four-digit index plus "$\n" still to be appended adds six characters, so this is
            // the offset of the first step record, which equals the byte offset for the
            // ASCII-encoded header. Example: 90 header and 40 data characters so far give 0136.
            int DataIdx = sHeader.Length+ sDataInfo.Length+6;//overhead for overwriting the 4char data field
            
            sDataInfo+= DataIdx.ToString("0000")+"$\n";            

            byte[] buf_Header = Encoding.ASCII.GetBytes(sHeader + sDataInfo);
            bw.Write(buf_Header);

            //now writing data forall steps
            byte[] buf_Data = new byte[DmxFootprint + 4]; //room for chalvals, fade and wait             
            foreach (ShowStep step in showSteps)
            {
                //write wait fade
                buf_Data[2] = (byte)(step.RawWaitTime >> 8);//wait MSB
                buf_Data[3] = (byte)(step.RawWaitTime);//wait LSB
                buf_Data[0] = (byte)(step.RawFadeTime >> 8);//fade MSB
                buf_Data[1] = (byte)(step.RawFadeTime);//LSB
                //format show data into array with footprint of data we are writing
                for (int i = 0; i < DmxFootprint; i++)
                {
                    // Only the show's own channel window starting at DmxStart is written, so
                    // DmxStart 5 with footprint 3 takes RawChVals[4] to [6]; a channel whose flag
                    // is clear is written as 0.
                    if (EnabledDMXChannel[i + DmxStart - 1])
                    {
                        buf_Data[i + 4] = step.RawChVals[i + DmxStart - 1];
                    }
                    else
                        buf_Data[i + 4] = 0;//black out this channel
                }               
                bw.Write(buf_Data);//write it!
            }
            bw.Close();
        }

        




        public void importArbiterShow(string FileLoc)
        {
            // A missing file leaves the show unchanged.
            if (!File.Exists(FileLoc))
                return;

            using StreamReader sr = new StreamReader(FileLoc);
            sr.ReadLine(); sr.ReadLine();//skip header
            string HeaderLine = sr.ReadLine();
            // The line starts with '$', so Header[0] is empty and the fields run from index 1:
            // name, ID, memory, DMX start, footprint, length, priority, type letter and data
            // index.
            string[] Header = HeaderLine.Split("$");
            
            showName = Header[1];
            // Int32.Parse throws on a malformed number, and the fields parsed before it stay
            // overwritten.
            showID = Int32.Parse(Header[2]);
            memoryUsed = Int32.Parse(Header[3]);
            DmxStart = Int32.Parse(Header[4]);
            DmxFootprint = Int32.Parse(Header[5]);
            showLength = Int32.Parse(Header[6]);
            showPriority = Int32.Parse(Header[7]);
            StepDataIdx = Int32.Parse(Header[9]);

            DisplayName = showID.ToString() +" :"+ showName;

       

            switch (Header[8])
            {
                case "S":
                    showType = (int)showTypes.STATIC;
                    break;
                case "D":
                    showType = (int)showTypes.DYNAMIC;
                    break;
                case "T":
                    showType = (int)showTypes.TRANSPARENT;
                    break;
                default:
                    // An unknown type letter leaves showType at its previous value.
                    return;
            }
        }



        




        
    }


    /// <summary>
    /// One show stored on the device; its ID is kept as text and compared as text by the upload
    /// dialog.
    /// </summary>
    public class ShowFileInfo
    {
        public string Name { get; set; }
        public string ID { get; set; }

        public override string ToString()
        {
            return ID + "-" + Name;
        }

    }



    public class ShowStep
    {
        private const int FadeTime_ByteSize = 2;
        private const int WaitTime_ByteSize = 2;
        public Guid ID { get; set; }
        public byte[] RawChVals { get; set; }
        /// <summary>
        /// Fade and wait as 25 ms ticks, written big-endian into each step record; setFade and
        /// setWait keep them matched to the seconds fields.
        /// </summary>
        public ushort RawFadeTime { get; set; }
        public ushort RawWaitTime { get; set; }
        public int numChannels { get; set; }
        public int ChannelsStart { get; set; }
        public string StepName { get; set; }
        public string StepDisplayName { get; set; }
        /// <summary>
        /// Seconds as entered, kept beside the raw ticks and used in StepDisplayName.
        /// </summary>
        public double fadeSec = 0;
        public double waitSec = 0;
        public int step = 0;

        public ShowStep(int numChannels, int stepIdx)
        {
            ID = Guid.NewGuid();
            this.numChannels = numChannels;
            ChannelsStart = 0;
            step = stepIdx;
            StepName = "STEP";
            StepDisplayName = stepIdx.ToString() + ": " + StepName + " Hold: " + waitSec.ToString() + "s Fade: " + fadeSec.ToString() + "s";
            // Always 1024 channel values whatever numChannels is, so that it matches the size of
            // the show's channel mask.
            RawChVals = new byte[1024];
            RawFadeTime = 0;
            RawWaitTime = 0;
            for (int i = 0; i < RawChVals.Length; i++)
            {
                RawChVals[i] = 0;
            }
            
        }

        public ShowStep(ShowStep ss)
        {
            ID = Guid.NewGuid();
            RawChVals = new byte[1024];            
            RawFadeTime = 0;
            RawWaitTime = 0;
            numChannels = ss.numChannels;
            ChannelsStart = ss.ChannelsStart;
            StepName = ss.StepName;
            StepDisplayName = ss.StepDisplayName;
            fadeSec = ss.fadeSec;
            waitSec = ss.waitSec;
            step = ss.step;
            // The raw times are recomputed from the copied seconds, not copied, so a value placed
            // directly in RawFadeTime or RawWaitTime of the source is not carried over.
            setFade(fadeSec);
            setWait(waitSec);
            for (int i = 0; i < 1024; i++)
            {
                RawChVals[i] = ss.RawChVals[i];
            }
        }

        /// <summary>
        /// Clamps to 1500 s, then converts to 25 ms ticks: 2.5 s gives 100 and 1500 s gives 60000,
        /// inside the 16-bit range. A negative input gives 0 ticks but is kept as negative seconds.
        /// </summary>
        public void setFade(double fade_sec)
        {
            if(fade_sec > 1500)
            {
                fade_sec = 1500.0;
            }
            fadeSec = fade_sec;
            StepDisplayName = step.ToString() + ": " + StepName + " Hold: " + waitSec.ToString() + "s Fade: " + fadeSec.ToString() + "s";
            int RawFade = (int)Math.Round(fade_sec / 0.025);
            if (RawFade < 0)
                RawFade = 0;
            if (RawFade > 65535)
                RawFade = 65535;
            RawFadeTime = (ushort)RawFade;
        }

        public ushort getFade()
        {
            return RawFadeTime; 
        }

        public double getFade_seconds()
        {
            return fadeSec;
        }

        /// <summary>
        /// Same clamp and tick conversion as setFade, applied to the hold time.
        /// </summary>
        public void setWait(double wait_sec)
        {
            if (wait_sec > 1500)
            {
                 wait_sec = 1500;
            }
            waitSec = wait_sec;
            StepDisplayName = step.ToString() + ": " + StepName + " Hold: " + waitSec.ToString() + "s Fade: " + fadeSec.ToString() + "s";
            int RawWait = (int)Math.Round(wait_sec / 0.025);
            if (RawWait < 0)
                RawWait = 0;
            if (RawWait > 65535)
                RawWait = 65535;
            RawWaitTime = (ushort)RawWait;
        }

        public int getWait()
        {
            return RawWaitTime;
        }

        public double getWait_seconds()
        {
            return waitSec;
        }

        /// <summary>
        /// Each setter rebuilds StepDisplayName, so it shows the current index, name, hold and fade
        /// after any change.
        /// </summary>
        public void setName(string name)
        {
            StepName = name;
            StepDisplayName = step.ToString() + ": " + StepName + " Hold: " + waitSec.ToString() + "s Fade: " + fadeSec.ToString() + "s";
        }

        public void setStepIdx(int stepIdx)
        {
            step = stepIdx;
            StepDisplayName = stepIdx.ToString() + ": " + StepName + " Hold: " + waitSec.ToString() + "s Fade: " + fadeSec.ToString() + "s";
        }
    }


    



    
}
