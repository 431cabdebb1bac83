/*
 * Holds one fitting definition for the view model: its name, maker, DMX footprint, channel layout
 * and per-channel names, with a small ChannelNameInfo record for each channel. A fitting is built
 * as a default, from a FittingDef XML document, or as a copy of another fitting, each under a new
 * app-internal UID that also feeds the NameID display string. Setting DMXFootprint resizes
 * ChannelNameList, so the list has to exist before the footprint is assigned. FittingToXMLDoc
 * writes the same FittingDef layout back out, and the XML constructor reads it again.
 */
using Zenmedex;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Xml;

namespace Zenmedex.objects_classes
{
    /// <summary>
    /// One named channel of a fitting; ID holds the 1-based channel number as a string, as the
    /// constructors and setChannelWidth below assign it.
    /// </summary>
    public class ChannelNameInfo
    {
        public string Name { get; set; }
        public string ID { get; set; }

        /// <summary>
        /// Gives the list label, e.g. ID "3" and Name "Red" become "CH3-Red".
        /// </summary>
        public override string ToString()
        {
            return "CH" + ID + "-" + Name;

        }
    }


    /// <summary>
    /// Name and NameID go through ViewModelBase's SetProperty; the other properties are plain
    /// auto-properties or write their backing fields directly.
    /// </summary>
    public class FittingDetails : ViewModelBase
    {
        private string _Name;
        private string _NameID;

        /// <summary>
        /// Backing field for DMXFootprint, written only through the property so the channel list is
        /// resized along with it.
        /// </summary>
        private int _DMXFootprint;

        private string _ChConfig;
        /// <summary>
        /// Numeric twin of _ChConfig; the two setters below keep them matched for the five listed
        /// values.
        /// </summary>
        private int _ChConfig_ID;
        
        //===================================================================
        //No Matter Where we load this object from - we need a new UID 
        //This is a UID internal to the app.
        public FittingDetails(int UID)
        {
            this.UID = UID;
            //build a basic "fitting"
            this.Name = "New Fitting";
            Manufacturer = "Generic";
            // Must be created before DMXFootprint is set on the next line, because that setter
            // resizes this list; with footprint 1 it ends up holding a single entry named "CH:1"
            // with ID "1".
            ChannelNameList = new ObservableCollection<ChannelNameInfo>();
            DMXFootprint = 1;
            ChConfig = "SC";
            fittingType = "SC";
            NameID = Name + " (ID:" + this.UID + ")";
            DMXStart = 1;
            DMXUniverse = 1;
            isEnabled = true;
        }
        //=============================================================
        //Generate a new Fitting Details From an XML Doc
        //=============================================================
        public FittingDetails(XmlDocument xmldoc, int UID)
        {
            this.UID = UID;
            // Created before DMXFootprint is read below, since the footprint setter fills this
            // list with default entries.
            ChannelNameList = new ObservableCollection<ChannelNameInfo>();

            //Generate a new Fitting Details From an XML Doc
            XmlNode  node = xmldoc.DocumentElement.SelectSingleNode("/FittingDef/Name");
            // Name is required: if the element is missing, node is null and InnerText throws.
            this.Name = node.InnerText;

            // Files written by FittingToXMLDoc without colour settings use the tag Manufacture and
            // those with them use Manufacturer, so both are tried; if neither exists the InnerText
            // below throws.
            node = xmldoc.DocumentElement.SelectSingleNode("/FittingDef/Manufacture");
            if (node == null)
                node = xmldoc.DocumentElement.SelectSingleNode("/FittingDef/Manufacturer");
            Manufacturer = node.InnerText;

            node = xmldoc.DocumentElement.SelectSingleNode("/FittingDef/dmxFootprint");
            // int.Parse throws on a non-numeric footprint; a value of N fills the list with
            // default names "CH:1" to "CH:N".
            DMXFootprint = int.Parse(node.InnerText);
           
            node = xmldoc.DocumentElement.SelectSingleNode("/FittingDef/channelConfig");
            ChConfig = node.InnerText;

            node = xmldoc.DocumentElement.SelectSingleNode("/FittingDef/FittingType");
            fittingType = node.InnerText;

            NameID = Name + " (ID:" + this.UID + ")";
            DMXStart = 1;
            DMXUniverse = 1;
            isEnabled = true;
            
            // Read after the footprint so stored names overwrite the defaults in order. Example:
            // footprint 3 with two ch children gives file names for channels 1 and 2 while channel
            // 3 keeps "CH:3"; four children would append a fourth entry with ID "4", leaving the
            // list longer than the footprint.
            node = xmldoc.DocumentElement.SelectSingleNode("/FittingDef/ChannelNames");
            if (node != null && node.ChildNodes.Count > 0)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (i < ChannelNameList.Count)
                        ChannelNameList[i].Name = node.ChildNodes[i].InnerText;
                    else
                    {
                        ChannelNameInfo ch = new ChannelNameInfo();
                        ch.Name = node.ChildNodes[i].InnerText;
                        ch.ID = (i + 1).ToString();
                        ChannelNameList.Add(ch);
                    }
                }
            }

        }

        //==================================================================
        //Copy an existing fitting under a new UID
        //==================================================================
        public FittingDetails(FittingDetails fittingDetails , int UID)
        {
            this.UID = UID;

            ChannelNameList = new ObservableCollection<ChannelNameInfo>();
            // Each entry is copied into a new ChannelNameInfo so renaming a channel on the copy
            // leaves the source untouched. The list is filled before DMXFootprint is assigned, so
            // the setter only trims or pads it.
            foreach (ChannelNameInfo ch in fittingDetails.ChannelNameList)
                ChannelNameList.Add(new ChannelNameInfo { Name = ch.Name, ID = ch.ID });

            Name = fittingDetails.Name;
            NameID = Name + " (ID:" + this.UID + ")";
            Manufacturer = fittingDetails.Manufacturer;
            DMXFootprint = fittingDetails.DMXFootprint;
            ChConfig = fittingDetails.ChConfig;
            fittingType = fittingDetails.fittingType;
            DMXStart = fittingDetails.DMXStart;
            DMXUniverse = fittingDetails.DMXUniverse;
            // isEnabled is set to true whatever the source held, and ColorSettings is left unset,
            // so FittingToXMLDoc writes zero CIE values for the copy.
            isEnabled = true;
        }

        //====================================================================
        //Primarily called from the database when we change the fixture name.
        //====================================================================
        public void setName(string name)
        {
            // Assigning Name already rebuilds NameID through its setter, e.g. "Wash" with UID 7
            // gives "Wash (ID:7)".
            this.Name = name;
            NameID = Name + " (ID:" + this.UID + ")";
        }
        //========================================================
        //Generate and load the xmldoc
        //========================================================
        public XmlDocument FittingToXMLDoc()
        {
            XmlDocument doc = new XmlDocument();
            string xmlcode = "";
            
            // Without colour settings every CIE value is written as 0 and the maker goes under the
            // Manufacture tag; the other branch uses Manufacturer and the real values.
            if (this.ColorSettings == null)
            {
                //Dummy Files....
                xmlcode = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n" +
                          "<FittingDef>\n" +
                            "<Name>" + SecurityElement.Escape(this.Name) + "</Name>" +
                            "<Manufacture>" + SecurityElement.Escape(this.Manufacturer) + "</Manufacture>" +
                            "<dmxFootprint>" + this.DMXFootprint + "</dmxFootprint>" +
                            "<channelConfig>" + SecurityElement.Escape(ChConfig) + "</channelConfig>" +
                            "<FittingType>" + SecurityElement.Escape(fittingType) + "</FittingType>" +
                            "<CIE><RED-X>0</RED-X><RED-Y>0</RED-Y><RED-LUX>0</RED-LUX><GREEN-X>0</GREEN-X><GREEN-Y>0</GREEN-Y><GREEN-LUX>0</GREEN-LUX><BLUE-X>0</BLUE-X><BLUE-Y>0</BLUE-Y><BLUE-LUX>0</BLUE-LUX><WHITE-X>0</WHITE-X><WHITE-Y>0</WHITE-Y><WHITE-LUX>0</WHITE-LUX><CCT-WARM>0</CCT-WARM><CCT-COOL>0</CCT-COOL></CIE>" +
                            "<ChannelNames>";

                // SecurityElement.Escape turns characters such as < and & into entities so LoadXml
                // below can parse names containing them.
                if (ChannelNameList != null)
                    foreach (ChannelNameInfo name in ChannelNameList)
                        xmlcode += "<ch>" + SecurityElement.Escape(name.Name) + "</ch>";

                xmlcode += "</ChannelNames>" +
                    "</FittingDef>\n";
            }
            else
            {
                xmlcode = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n" +
                        "<FittingDef>\n" +
                          "<Name>" + SecurityElement.Escape(this.Name) + "</Name>" +
                          "<Manufacturer>" + SecurityElement.Escape(this.Manufacturer) + "</Manufacturer>" +
                          "<dmxFootprint>" + this.DMXFootprint + "</dmxFootprint>" +
                          "<channelConfig>" + SecurityElement.Escape(ChConfig) + "</channelConfig>" +
                          "<FittingType>" + SecurityElement.Escape(fittingType) + "</FittingType>" +
                          "<CIE>" +
                          "<RED-X>" + ColorSettings.RED_X + "</RED-X>" +
                          "<RED-Y>" + ColorSettings.RED_Y + "</RED-Y>" +
                          "<RED-LUX>" + ColorSettings.RED_LUX + "</RED-LUX>" +
                          "<GREEN-X>" + ColorSettings.GREEN_X + "</GREEN-X>" +
                          "<GREEN-Y>" + ColorSettings.GREEN_Y + "</GREEN-Y>" +
                          "<GREEN-LUX>" + ColorSettings.GREEN_LUX + "</GREEN-LUX>" +
                          "<BLUE-X>" + ColorSettings.BLUE_X + "</BLUE-X>" +
                          "<BLUE-Y>" + ColorSettings.BLUE_Y + "</BLUE-Y>" +
                          "<BLUE-LUX>" + ColorSettings.BLUE_LUX + "</BLUE-LUX>" +
                          "<WHITE-X>" + ColorSettings.WHITE_X + "</WHITE-X>" +
                          "<WHITE-Y>" + ColorSettings.WHITE_Y + "</WHITE-Y>" +
                          "<WHITE-LUX>" + ColorSettings.WHITE_LUX + "</WHITE-LUX>" +
                          "<CCT-WARM>" + ColorSettings.CCT_WARM + "</CCT-WARM>" +
                          "<CCT-COOL>" + ColorSettings.CCT_COOL + "</CCT-COOL>" +
                          "</CIE>" +
                          "<ChannelNames>";

                if (ChannelNameList != null)
                    foreach (ChannelNameInfo name in ChannelNameList)
                        xmlcode += "<ch>" + SecurityElement.Escape(name.Name) + "</ch>";

                xmlcode += "</ChannelNames>" +
                    "</FittingDef>\n";
            }

            // LoadXml parses the built text and throws XmlException if the string is not
            // well-formed.
            doc.LoadXml(xmlcode);

            return doc;
        }


        //======================================================================
        //Reset the Channel Count
        //======================================================================
        private void setChannelWidth()
        {
            //trim the list
            if (DMXFootprint != ChannelNameList.Count)
            {
                //Trim
                while (DMXFootprint < ChannelNameList.Count)
                    ChannelNameList.RemoveAt(ChannelNameList.Count - 1);

                //Expand
                while (DMXFootprint > ChannelNameList.Count)
                {
                    // Padding names each new channel by its 1-based position: a list of 2 grown to
                    // footprint 4 gains "CH:3"/ID "3" and "CH:4"/ID "4", while shrinking from 5 to
                    // 3 drops the last two entries instead. ChannelNameList must not be null when
                    // this runs.
                    ChannelNameInfo ch = new ChannelNameInfo();
                    ch.Name = "CH:" + (ChannelNameList.Count + 1).ToString();
                    ch.ID = (ChannelNameList.Count + 1).ToString();
                    ChannelNameList.Add(ch);
                }

            }
        }


        //===================================================================
        //ID - Internal ID Value
        //
        //===================================================================
        public string Name
        {
            get { return _Name; }
            set
            {
                // NameID is rebuilt from the incoming value and the current UID before the name is
                // stored, so UID must be set first for the label to be right.
                NameID = value + " (ID:" + UID + ")";
                SetProperty(ref _Name, value);
            }
        }
        public string NameID
        {
            get { return _NameID; }
            set
            {
                SetProperty(ref _NameID, value);
            }
        }
        public string Manufacturer { get; set; }
        public int DMXUniverse { get; set; }
        public int DMXFootprint
        {
            get => _DMXFootprint;
            set
            {
                // The field is stored before setChannelWidth runs because that method reads
                // DMXFootprint to decide how far to trim or pad.
                _DMXFootprint = value;
                setChannelWidth();
            }
        }
        public bool isEnabled { get; set; }
        public int DMXStart { get; set; }

        /// <summary>
        /// When null, FittingToXMLDoc takes its zero-CIE branch.
        /// </summary>
        public CieColorSettings ColorSettings { get; set; }
        public int UID { get; set; }

        public string ChConfig
        {
            set
            {
                _ChConfig = value;
                // An unlisted string is stored as is while _ChConfig_ID keeps its previous number.
                switch (value)
                {
                    case "SC":
                        _ChConfig_ID = 0;
                        break;
                    case "VW":
                        _ChConfig_ID = 1;
                        break;
                    case "RGB":
                        _ChConfig_ID = 2;
                        break;
                    case "RGBW":
                        _ChConfig_ID = 3;
                        break;
                    case "Custom":
                        _ChConfig_ID = 4;
                        break;
                }
            }
            get { return _ChConfig; }
        }

        public int ChConfig_ID
        {
            set
            {
                _ChConfig_ID = value;
                // Inverse of the ChConfig mapping: 0 SC, 1 VW, 2 RGB, 3 RGBW, 4 Custom; any other
                // number is stored while _ChConfig keeps its previous text.
                switch (value)
                {
                    case 0:
                        _ChConfig = "SC";
                        break;
                    case 1:
                        _ChConfig = "VW";
                        break;
                    case 2:
                        _ChConfig = "RGB";
                        break;
                    case 3:
                        _ChConfig = "RGBW";
                        break;
                    case 4:
                        _ChConfig = "Custom";
                        break;
                }
            }
            get { return _ChConfig_ID; }
        }

        public string fittingType { get; set; }

        /// <summary>
        /// Kept in step with DMXFootprint by setChannelWidth, except that the XML constructor can
        /// append more entries than the footprint.
        /// </summary>
        public ObservableCollection<ChannelNameInfo> ChannelNameList { get; set; }
    }

}
