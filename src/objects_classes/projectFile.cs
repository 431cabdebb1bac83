/*
 * Keeps a lighting project in memory and moves it to and from an encrypted XML file. OpenProject
 * loads the file, checks its ProjectVersion, decrypts the document and fills the fields and lists
 * from it. NewProject and SaveProject write a template when needed, then rebuild each section from
 * the live data and save an encrypted copy. All of these methods share one XmlDocument, so a save
 * edits whatever document the last open or create left behind. Failures in any section reader or
 * writer are rethrown as ProjectFileErrorException.
 */
using Zenmedex.Utilities;
using Zenmedex.WND_PreviewPlayback.objects_classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;

namespace Zenmedex.objects_classes
{
    /// <summary>
    /// Holds the project details, fittings, shows and fitting-map layout, together with the XML
    /// document they are read from and written to.
    /// </summary>
    public class ProjectFile
    {
        public string ProjectName = "";
        public string ProjectBrief = "";
        /// <summary>
        /// Starts at the application's current version. SaveProject writes it back unchanged, and
        /// OpenProject accepts only files with this same value.
        /// </summary>
        public string ProjectVersion = GlobalSettings.ProjectVersion;

        /// <summary>
        /// Device login and password are stored in the Protected section as user and pass.
        /// </summary>
        public string ProjectDeviceLogin = "";
        public string ProjectDevicePassword = "";

        public string ProjectPreview_BackgroundImageLocation = "";

        /// <summary>
        /// Size and position of the preview background image. OpenProject replaces it with a new
        /// node whose UID is always 0.
        /// </summary>
        public MapNode ProjectPreview_BackgroundImageNode = new MapNode();

        /// <summary>
        /// Filled by OpenProject. SaveProject writes fittings from
        /// GlobalSettings.viewModel.List_Fittings instead of this list.
        /// </summary>
        public List<FittingDetails> fittings = new List<FittingDetails>();
        /// <summary>
        /// Fitting-map node layout read from FittingMap/Node entries. SaveProject writes the list
        /// held by GlobalSettings.projectFile.
        /// </summary>
        public List<MapNode> fittingMapNodes = new List<MapNode>();

        /// <summary>
        /// Filled by OpenProject. SaveProject writes shows from GlobalSettings.viewModel.list_Shows
        /// instead of this list.
        /// </summary>
        public List<Show> shows = new List<Show>();

        /// <summary>
        /// Path used by SaveProject. OpenProject and NewProject set it.
        /// </summary>
        public string ProjectLocation = "";

        /// <summary>
        /// Working document shared by every open and save helper. After OpenProject it holds the
        /// decrypted content, and after CreateBaseProjectFile it holds the plain template.
        /// </summary>
        private XmlDocument ProjectXMLDoc = new XmlDocument();

        /// <summary>
        /// Sets only the name. No file is read or written until OpenProject, NewProject or
        /// SaveProject is called.
        /// </summary>
        public ProjectFile(string name)
        {
            ProjectName = name;
        }

        /// <summary>
        /// ProjectLocation is set before loading, so it still points at this file even if loading
        /// fails. Errors from Load, such as a missing file or XmlException, are outside the try
        /// block and reach the caller unwrapped.
        /// </summary>
        public void OpenProject(string FileLoc)
        {
            ProjectLocation = FileLoc;
            ProjectXMLDoc.Load(FileLoc);

            // The version check runs on the document as loaded, before decryption. The stored file
            // must therefore expose a ProjectVersion element that can be read without decrypting;
            // its first match anywhere in the document is used.
            XmlElement tempxml = ProjectXMLDoc.GetElementsByTagName("ProjectVersion")[0] as XmlElement;

            // A missing element throws without showing a message. A mismatched version shows a
            // message box first and puts the found value in the exception text.
            if (tempxml == null)
            {
                throw new ProjectFileErrorException("Project File Error");
            }
            else if (tempxml.InnerText != GlobalSettings.ProjectVersion)
            {
                MessageBox.Show("Project File Not Compatable", "Error");
                throw new ProjectFileErrorException("Project File not compatable:" + tempxml.InnerText);
            }

            try
            {
                // Decrypt returns a document, which replaces the working document. Every later
                // reader and any later save work on that result.
                ProjectXMLDoc = ProjectFileSecurity.Decrypt(ProjectXMLDoc);

                projectOpen_DetailsFromXML();
                // Fittings must load before shows, because projectOpen_ShowsFromXML passes the
                // freshly filled fittings list to EnableDisableFitting.
                projectOpen_FittingsFromXML();
                projectOpen_ShowsFromXML();
                projectOpen_FittingMapNodesFromXML();
                projectOpen_FittingMapImageFromXML();
            }
            catch (Exception e) when (e is ProjectFileErrorException || e is FormatException || e is OverflowException)
            {
                MessageBox.Show("Project File Corrupted\n Contact Soldalin Technologies for support\n\n" + e.Message, "Error");
                throw new ProjectFileErrorException("Project File Corrupted", e);
            }
        }

        /// <summary>
        /// Writes the template straight away, so the file exists on disk before the first
        /// SaveProject.
        /// </summary>
        public void NewProject(string FileLoc)
        {
            ProjectLocation = FileLoc;
            this.CreateBaseProjectFile(ProjectLocation);
        }

        /// <summary>
        /// If the file is gone, it is recreated from the template, which also resets the working
        /// document. Otherwise the document from the last open or create is edited in place.
        /// </summary>
        public void SaveProject()
        {
            if (!File.Exists(ProjectLocation))
            {
                this.CreateBaseProjectFile(ProjectLocation);
            }
            // Each writer looks up its section by a fixed path under ZenmedexProject, so the
            // document must already have the template's layout. On a new or decrypted document
            // that layout comes from CreateBaseProjectFile or from the opened file.
            projectSave_DetailsToXML();

            projectSave_FittingsToXML();
            projectSave_ShowsToXML();

            projectSave_FittingMapNodesToXML();
            projectSave_FittingMapImageToXML();

            // Only the encrypted copy is written. ProjectXMLDoc itself stays as plain content for
            // the next save.
            ProjectFileSecurity.Encrypt(ProjectXMLDoc).Save(ProjectLocation);
        }

        /// <summary>
        /// Builds the empty project skeleton whose element paths every reader and writer relies on,
        /// loads it into the working document and writes it encrypted to FileLoc.
        /// </summary>
        private void CreateBaseProjectFile(string FileLoc)
        {
            try
            {
                // ProjectName is escaped because it is concatenated into raw XML; a name like
                // "A&B" would otherwise make LoadXml fail. The image coordinates start at 0, so a
                // new project reads back a 0x0 image at 0,0.
                string xmlString = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n"
                + "<ZenmedexProject>\n"
                + "<Project>\n"
                + "<ProjectName>" + System.Security.SecurityElement.Escape(ProjectName) + "</ProjectName>"
                + "<ProjectVersion>" + GlobalSettings.ProjectVersion + "</ProjectVersion>"
                + "<ProjectBrief></ProjectBrief>"
                + "</Project>\n"

                + "<Protected>"
                + "<user></user>\n"
                + "<pass></pass>"
                + "</Protected>"

                + "<Fittings>\n"
                + "</Fittings>\n"

                + "<shows>\n"
                + "</shows>\n"

                + "<FittingMap>\n"
                + "</FittingMap>\n"

                + "<FittingMapImage>\n"
                + "<ImageNode>"
                + "<FileLoc></FileLoc>\n"
                + "<Width>0</Width>\n"
                + "<Height>0</Height>\n"
                + "<X_loc>0</X_loc>\n"
                + "<Y_Loc>0</Y_Loc>\n"
                + "</ImageNode>"
                + "</FittingMapImage>\n"
                + "</ZenmedexProject>\n";

                // Replaces any earlier content of the shared document, including anything opened
                // before.
                ProjectXMLDoc.LoadXml(xmlString);
                ProjectFileSecurity.Encrypt(ProjectXMLDoc).Save(FileLoc);
            }
            catch (XmlException e)
            {
                // Only XML parse errors are wrapped here. Errors from Encrypt or Save propagate as
                // they are.
                throw new ProjectFileErrorException("Project File - Create Base File error", e);
            }
        }

        /// <summary>
        /// Each value comes from the first element with that tag anywhere in the document. If a tag
        /// is missing, the indexer gives null, the cast stays null and reading InnerText throws
        /// NullReferenceException, which is rewrapped. Fields read before the missing tag keep
        /// their new values.
        /// </summary>
        private void projectOpen_DetailsFromXML()
        {
            try
            {
                XmlElement temp;
                temp = ProjectXMLDoc.GetElementsByTagName("ProjectName")[0] as XmlElement;
                ProjectName = temp.InnerText;

                temp = ProjectXMLDoc.GetElementsByTagName("ProjectBrief")[0] as XmlElement;
                ProjectBrief = temp.InnerText;

                temp = ProjectXMLDoc.GetElementsByTagName("user")[0] as XmlElement;
                ProjectDeviceLogin = temp.InnerText;

                temp = ProjectXMLDoc.GetElementsByTagName("pass")[0] as XmlElement;
                ProjectDevicePassword = temp.InnerText;
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Details XML Field Error", e);
            }
        }

        /// <summary>
        /// Clears the list first, so reopening replaces fittings rather than appending to them. A
        /// missing child element turns into NullReferenceException and is wrapped. A bad number
        /// raises FormatException or OverflowException, which OpenProject handles.
        /// </summary>
        private void projectOpen_FittingsFromXML()
        {
            try
            {
                fittings.Clear();
                XmlNodeList fittingList;
                fittingList = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/Fittings/Fitting");
                foreach (XmlNode node in fittingList)
                {
                    // UID is parsed first because it is needed both for the constructor argument
                    // and for the UID property set in the initializer.
                    int id = int.Parse(node.SelectNodes("UID")[0].InnerText);
                    FittingDetails temp = new FittingDetails(id)
                    {
                        UID = id,
                        Name = node.SelectNodes("Name")[0].InnerText,
                        Manufacturer = node.SelectNodes("Manufacturer")[0].InnerText,
                        ChConfig = node.SelectNodes("channelConfig")[0].InnerText,
                        fittingType = node.SelectNodes("FittingType")[0].InnerText,
                        DMXStart = int.Parse(node.SelectNodes("dmxAddress")[0].InnerText),
                        DMXFootprint = int.Parse(node.SelectNodes("dmxFootprint")[0].InnerText),
                        DMXUniverse = int.Parse(node.SelectNodes("dmxUniverse")[0].InnerText)
                    };
                    // Display label; for example, Name "Spot" with UID 3 gives "Spot (ID:3)".
                    temp.NameID = temp.Name + " (ID:" + temp.UID.ToString() + ")";

                    // ChannelNames is optional. Without it, the fitting keeps whatever channel
                    // list its constructor created.
                    if (node.SelectNodes("ChannelNames")[0] != null)
                    {
                        temp.ChannelNameList.Clear();
                        XmlNode chList = node.SelectNodes("ChannelNames")[0];
                        int k = 0;
                        // Channel IDs are 1-based strings taken from document order. Three ch
                        // entries get IDs "1", "2" and "3", regardless of any IDs held before.
                        foreach (XmlNode ch in chList.ChildNodes)
                        {
                            ChannelNameInfo n = new ChannelNameInfo();
                            n.Name = ch.InnerText;
                            n.ID = (k + 1).ToString();

                            temp.ChannelNameList.Add(n);
                            k++;
                        }
                    }

                    fittings.Add(temp);
                }
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Fittings XML Field Error", e);
            }
        }

        /// <summary>
        /// Rebuilds the shows list from each shows/show element. A missing field, too few step
        /// values or an index outside the channel array is rewrapped as ProjectFileErrorException.
        /// Bad numbers, including a channel value above 255, escape as FormatException or
        /// OverflowException.
        /// </summary>
        private void projectOpen_ShowsFromXML()
        {
            try
            {
                shows.Clear();
                XmlNodeList showList;
                showList = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/shows/show");
                foreach (XmlNode node in showList)
                {
                    Show temp = new Show
                    {
                        showName = node.SelectNodes("ShowName")[0].InnerText,
                        showID = int.Parse(node.SelectNodes("ShowID")[0].InnerText),

                        DmxFootprint = int.Parse(node.SelectNodes("DMXFootprint")[0].InnerText),
                        DmxStart = int.Parse(node.SelectNodes("DMXStart")[0].InnerText),

                        showLength = int.Parse(node.SelectNodes("ShowLength")[0].InnerText),
                        showPriority = int.Parse(node.SelectNodes("ShowPriority")[0].InnerText),
                        showType = int.Parse(node.SelectNodes("ShowType")[0].InnerText)
                    };
                    // List label; for example, showID 4 with name "Intro" gives "4: Intro".
                    temp.DisplayName = temp.showID.ToString() + ": " + temp.showName;

                    // FittingEnabled is optional. Empty entries are skipped, so an empty element,
                    // which splits to a single "", enables nothing.
                    if (node.SelectNodes("FittingEnabled").Count > 0)
                    {
                        string[] fittingEnabled = node.SelectNodes("FittingEnabled")[0].InnerText.Split(",");
                        for (int f = 0; f < fittingEnabled.Length; f++)
                        {
                            if (fittingEnabled[f] != "")
                            {
                                // Looks fittings up in the list loaded by the previous step, so
                                // the order of calls in OpenProject matters here.
                                temp.EnableDisableFitting(int.Parse(fittingEnabled[f]), true, fittings);
                            }
                        }
                    }

                    int j = 0;
                    // A Steps element is required. If it is missing, reading ChildNodes on null
                    // throws and the show fails to load. Each step receives its 0-based position
                    // j.
                    foreach (XmlNode stepNode in node.SelectNodes("Steps")[0].ChildNodes)
                    {
                        ShowStep tempStep = new ShowStep(temp.DmxFootprint, j);
                        tempStep.setName(stepNode.SelectNodes("StepName")[0].InnerText);
                        // Wait and fade are parsed with the current culture, the same culture
                        // ToString uses when they are saved.
                        tempStep.setWait(double.Parse(stepNode.SelectNodes("StepWait")[0].InnerText));
                        tempStep.setFade(double.Parse(stepNode.SelectNodes("StepFade")[0].InnerText));

                        // The step is placed at the show's DMX start before its values are read,
                        // because the loop below indexes RawChVals by absolute channel.
                        tempStep.ChannelsStart = temp.DmxStart;

                        if (stepNode.SelectNodes("StepValues").Count > 0)
                        {
                            string[] values = stepNode.SelectNodes("StepValues")[0].InnerText.Split(',');
                            // StepValues stores only the show's own channels, starting at index 0,
                            // while RawChVals is indexed by absolute channel minus one. With
                            // DmxStart 10 and numChannels 3, RawChVals[9], [10] and [11] take
                            // values[0], [1] and [2]. Too few values throws
                            // IndexOutOfRangeException.
                            for (int v = tempStep.ChannelsStart - 1; v < tempStep.numChannels + tempStep.ChannelsStart - 1; v++)
                            {
                                tempStep.RawChVals[v] = byte.Parse(values[v - (tempStep.ChannelsStart - 1)]);
                            }
                        }
                        temp.showSteps.Add(tempStep);
                        j++;
                    }

                    shows.Add(temp);
                }
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Show XML Field Error", e);
            }
            catch (IndexOutOfRangeException e)
            {
                throw new ProjectFileErrorException("Project File - Show XML Field Error", e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new ProjectFileErrorException("Project File - Show XML Field Error", e);
            }
        }

        /// <summary>
        /// Replaces fittingMapNodes with one MapNode per FittingMap/Node element. The tags X_loc
        /// and Y_Loc differ in case, and XPath matching is case-sensitive, so these names must stay
        /// identical to those used when saving.
        /// </summary>
        private void projectOpen_FittingMapNodesFromXML()
        {
            try
            {
                fittingMapNodes.Clear();
                XmlNodeList mapList;
                mapList = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/FittingMap/Node");
                foreach (XmlNode node in mapList)
                {
                    int id = int.Parse(node.SelectNodes("UID")[0].InnerText);
                    MapNode temp = new MapNode
                    {
                        UID = id,
                        Width = double.Parse(node.SelectNodes("Width")[0].InnerText),
                        Height = double.Parse(node.SelectNodes("Height")[0].InnerText),
                        X = double.Parse(node.SelectNodes("X_loc")[0].InnerText),
                        Y = double.Parse(node.SelectNodes("Y_Loc")[0].InnerText),
                    };
                    fittingMapNodes.Add(temp);
                }
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Fitting Map Nodes XML Field Error", e);
            }
        }

        /// <summary>
        /// Reads only the first ImageNode. If it or any child is missing, the result is a wrapped
        /// NullReferenceException. The location string is assigned before the numbers are parsed,
        /// so a parse failure leaves the new location with the old node.
        /// </summary>
        private void projectOpen_FittingMapImageFromXML()
        {
            try
            {
                XmlNode node;
                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/FittingMapImage/ImageNode")[0];

                ProjectPreview_BackgroundImageLocation = node.SelectNodes("FileLoc")[0].InnerText;
                MapNode tempNode = new MapNode
                {
                    UID = 0,

                    Width = double.Parse(node.SelectNodes("Width")[0].InnerText),
                    Height = double.Parse(node.SelectNodes("Height")[0].InnerText),
                    X = double.Parse(node.SelectNodes("X_loc")[0].InnerText),
                    Y = double.Parse(node.SelectNodes("Y_Loc")[0].InnerText),
                };
                ProjectPreview_BackgroundImageNode = tempNode;
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Fitting Map image XML Field Error", e);
            }
        }


        /// <summary>
        /// Writes the detail fields into the template elements found by absolute path. A missing
        /// element yields a null node, and the resulting NullReferenceException is wrapped.
        /// </summary>
        private void projectSave_DetailsToXML()
        {
            try
            {
                XmlNode node;
                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/Project/ProjectName")[0];
                node.InnerText = ProjectName;

                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/Project/ProjectVersion")[0];
                node.InnerText = ProjectVersion;
                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/Project/ProjectBrief")[0];
                node.InnerText = ProjectBrief;

                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/Protected/user")[0];
                node.InnerText = ProjectDeviceLogin;
                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/Protected/pass")[0];
                node.InnerText = ProjectDevicePassword;
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Details XML Field Error", e);
            }
        }

        /// <summary>
        /// Setting InnerText to "" removes every existing Fitting child, so the section is rebuilt
        /// from scratch each save. Element order differs from the reader's, which does not matter
        /// because the reader selects children by name.
        /// </summary>
        private void projectSave_FittingsToXML()
        {
            try
            {
                XmlNode node;
                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/Fittings")[0];
                node.InnerText = "";
                // The data comes from the view model's fitting list, not from this object's
                // fittings field.
                foreach (FittingDetails tempFitting in GlobalSettings.viewModel.List_Fittings)
                {
                    XmlElement fittingNode = ProjectXMLDoc.CreateElement(string.Empty, "Fitting", string.Empty);
                    node.AppendChild(fittingNode);
                    {
                        XmlElement newElem;
                        XmlText newText;

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "UID", string.Empty);
                        // Text nodes are escaped when the document is serialized, so names
                        // containing markup characters are written as text.
                        newText = ProjectXMLDoc.CreateTextNode(tempFitting.UID.ToString());
                        newElem.AppendChild(newText);
                        fittingNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "Name", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempFitting.Name);
                        newElem.AppendChild(newText);
                        fittingNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "Manufacturer", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempFitting.Manufacturer);
                        newElem.AppendChild(newText);
                        fittingNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "dmxFootprint", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempFitting.DMXFootprint.ToString());
                        newElem.AppendChild(newText);
                        fittingNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "dmxAddress", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempFitting.DMXStart.ToString());
                        newElem.AppendChild(newText);
                        fittingNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "dmxUniverse", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempFitting.DMXUniverse.ToString());
                        newElem.AppendChild(newText);
                        fittingNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "channelConfig", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempFitting.ChConfig);
                        newElem.AppendChild(newText);
                        fittingNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "FittingType", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempFitting.fittingType);
                        newElem.AppendChild(newText);
                        fittingNode.AppendChild(newElem);

                        // ChannelNames is always written, even when empty. On reopen an empty
                        // element clears the channel list and leaves it empty.
                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "ChannelNames", string.Empty);
                        foreach (ChannelNameInfo n in tempFitting.ChannelNameList)
                        {
                            XmlElement tempitem = ProjectXMLDoc.CreateElement(string.Empty, "ch", string.Empty);
                            XmlText tempitemText = ProjectXMLDoc.CreateTextNode(n.Name);
                            tempitem.AppendChild(tempitemText);
                            newElem.AppendChild(tempitem);
                        }
                        fittingNode.AppendChild(newElem);
                    }
                }
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Fittings XML Field Error", e);
            }
        }

        /// <summary>
        /// Rebuilds the shows section from the view model's show list in the same way: it clears
        /// the children, then adds one show element per entry.
        /// </summary>
        private void projectSave_ShowsToXML()
        {
            try
            {
                XmlNode node;
                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/shows")[0];
                node.InnerText = "";
                foreach (Show tempShow in GlobalSettings.viewModel.list_Shows)
                {
                    XmlElement showNode = ProjectXMLDoc.CreateElement(string.Empty, "show", string.Empty);
                    node.AppendChild(showNode);
                    {
                        XmlElement newElem;
                        XmlText newText;

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "ShowName", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempShow.showName);
                        newElem.AppendChild(newText);
                        showNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "ShowID", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempShow.showID.ToString());
                        newElem.AppendChild(newText);
                        showNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "DMXStart", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempShow.DmxStart.ToString());
                        newElem.AppendChild(newText);
                        showNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "DMXFootprint", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempShow.DmxFootprint.ToString());
                        newElem.AppendChild(newText);
                        showNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "ShowPriority", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempShow.showPriority.ToString());
                        newElem.AppendChild(newText);
                        showNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "ShowLength", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempShow.showLength.ToString());
                        newElem.AppendChild(newText);
                        showNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "ShowType", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempShow.showType.ToString());
                        newElem.AppendChild(newText);
                        showNode.AppendChild(newElem);

                        // MemUsage is written, but projectOpen_ShowsFromXML never reads it.
                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "MemUsage", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempShow.memoryUsed.ToString());
                        newElem.AppendChild(newText);
                        showNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "FittingEnabled", string.Empty);
                        string FittingsEnabled = "";
                        foreach (int fitId in tempShow.GetEnabledFittingsList())
                        {
                            // Every ID is followed by a comma, and the last comma is then removed.
                            // For example, IDs 2 and 5 give "2,5," and then "2,5". With no IDs the
                            // string stays "", which the reader skips.
                            FittingsEnabled = FittingsEnabled + fitId.ToString() + ",";
                        }
                        if (FittingsEnabled.Length > 1)
                            FittingsEnabled = FittingsEnabled.Remove(FittingsEnabled.Length - 1);

                        newText = ProjectXMLDoc.CreateTextNode(FittingsEnabled);
                        newElem.AppendChild(newText);
                        showNode.AppendChild(newElem);

                        XmlElement stepNode = ProjectXMLDoc.CreateElement(string.Empty, "Steps", string.Empty);

                        foreach (ShowStep tempStep in tempShow.showSteps)
                        {
                            // Each step is aligned to the show's current footprint and start
                            // before writing, so the saved values always cover the show's channel
                            // range, even if the show was moved.
                            tempStep.numChannels = tempShow.DmxFootprint;
                            tempStep.ChannelsStart = tempShow.DmxStart;

                            XmlElement singleStepNode = ProjectXMLDoc.CreateElement(string.Empty, "Step", string.Empty);

                            XmlElement stepNameNode = ProjectXMLDoc.CreateElement(string.Empty, "StepName", string.Empty);
                            XmlText stepNameText = ProjectXMLDoc.CreateTextNode(tempStep.StepName);
                            stepNameNode.AppendChild(stepNameText);
                            singleStepNode.AppendChild(stepNameNode);

                            XmlElement stepFadeNode = ProjectXMLDoc.CreateElement(string.Empty, "StepFade", string.Empty);
                            XmlText stepFadeText = ProjectXMLDoc.CreateTextNode(tempStep.fadeSec.ToString());
                            stepFadeNode.AppendChild(stepFadeText);
                            singleStepNode.AppendChild(stepFadeNode);

                            XmlElement stepWaitNode = ProjectXMLDoc.CreateElement(string.Empty, "StepWait", string.Empty);
                            XmlText stepWaitText = ProjectXMLDoc.CreateTextNode(tempStep.waitSec.ToString());
                            stepWaitNode.AppendChild(stepWaitText);
                            singleStepNode.AppendChild(stepWaitNode);

                            //Channel Values At Step
                            string channelVals = "";
                            // Writes the show's channels only, starting from absolute index
                            // ChannelsStart - 1. With start 10 and footprint 3 it joins
                            // RawChVals[9], [10] and [11] as "a,b,c", which is the layout the
                            // reader expects.
                            for (int i = 0; i < tempStep.numChannels; i++)
                            {
                                channelVals += tempStep.RawChVals[i + tempStep.ChannelsStart - 1].ToString();
                                if (i < tempStep.numChannels - 1)
                                {
                                    channelVals += ",";
                                }
                            }
                            XmlElement stepValuesNode = ProjectXMLDoc.CreateElement(string.Empty, "StepValues", string.Empty);
                            XmlText stepValuesText = ProjectXMLDoc.CreateTextNode(channelVals);
                            stepValuesNode.AppendChild(stepValuesText);
                            singleStepNode.AppendChild(stepValuesNode);

                            stepNode.AppendChild(singleStepNode);
                        }
                        showNode.AppendChild(stepNode);
                    }
                }
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Fittings XML Field Error", e);
            }
        }

        /// <summary>
        /// Writes the map nodes held by GlobalSettings.projectFile, replacing all existing Node
        /// children. The tag names must match what projectOpen_FittingMapNodesFromXML selects.
        /// </summary>
        private void projectSave_FittingMapNodesToXML()
        {
            try
            {
                XmlNode node;
                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/FittingMap")[0];

                node.InnerText = "";
                foreach (MapNode tempMap in GlobalSettings.projectFile.fittingMapNodes)
                {
                    XmlElement newNode = ProjectXMLDoc.CreateElement(string.Empty, "Node", string.Empty);
                    node.AppendChild(newNode);
                    {
                        XmlElement newElem;
                        XmlText newText;

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "UID", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempMap.UID.ToString());
                        newElem.AppendChild(newText);
                        newNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "Width", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempMap.Width.ToString());
                        newElem.AppendChild(newText);
                        newNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "Height", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempMap.Height.ToString());
                        newElem.AppendChild(newText);
                        newNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "X_loc", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempMap.X.ToString());
                        newElem.AppendChild(newText);
                        newNode.AppendChild(newElem);

                        newElem = ProjectXMLDoc.CreateElement(string.Empty, "Y_Loc", string.Empty);
                        newText = ProjectXMLDoc.CreateTextNode(tempMap.Y.ToString());
                        newElem.AppendChild(newText);
                        newNode.AppendChild(newElem);
                    }
                }
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Fitting Map Nodes XML Field Error", e);
            }
        }

        /// <summary>
        /// Replaces the whole FittingMapImage content with a single rebuilt ImageNode, so any extra
        /// image nodes are dropped. Width, height and position are written with the current
        /// culture, the same one used to parse them back.
        /// </summary>
        private void projectSave_FittingMapImageToXML()
        {
            try
            {
                XmlNode node;
                node = ProjectXMLDoc.DocumentElement.SelectNodes("//ZenmedexProject/FittingMapImage")[0];

                node.InnerText = "";

                XmlElement newNode = ProjectXMLDoc.CreateElement(string.Empty, "ImageNode", string.Empty);
                node.AppendChild(newNode);
                {
                    XmlElement newElem;
                    XmlText newText;
                    newElem = ProjectXMLDoc.CreateElement(string.Empty, "FileLoc", string.Empty);
                    newText = ProjectXMLDoc.CreateTextNode(ProjectPreview_BackgroundImageLocation);
                    newElem.AppendChild(newText);
                    newNode.AppendChild(newElem);

                    newElem = ProjectXMLDoc.CreateElement(string.Empty, "Width", string.Empty);
                    newText = ProjectXMLDoc.CreateTextNode(ProjectPreview_BackgroundImageNode.Width.ToString());
                    newElem.AppendChild(newText);
                    newNode.AppendChild(newElem);

                    newElem = ProjectXMLDoc.CreateElement(string.Empty, "Height", string.Empty);
                    newText = ProjectXMLDoc.CreateTextNode(ProjectPreview_BackgroundImageNode.Height.ToString());
                    newElem.AppendChild(newText);
                    newNode.AppendChild(newElem);

                    newElem = ProjectXMLDoc.CreateElement(string.Empty, "X_loc", string.Empty);
                    newText = ProjectXMLDoc.CreateTextNode(ProjectPreview_BackgroundImageNode.X.ToString());
                    newElem.AppendChild(newText);
                    newNode.AppendChild(newElem);

                    newElem = ProjectXMLDoc.CreateElement(string.Empty, "Y_Loc", string.Empty);
                    newText = ProjectXMLDoc.CreateTextNode(ProjectPreview_BackgroundImageNode.Y.ToString());
                    newElem.AppendChild(newText);
                    newNode.AppendChild(newElem);
                }
            }
            catch (NullReferenceException e)
            {
                throw new ProjectFileErrorException("Project File - Fitting Map XML Field Error", e);
            }
        }
    }
}
