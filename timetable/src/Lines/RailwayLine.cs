/*
 * Draws a railway time-distance graph: each location loaded for the line becomes a vertical column
 * across the width, and time runs vertically between StartTime and EndTime. LoadLocations fills
 * TimeTableLocations from an XML resource, and ConfigSize turns each location's percentage into a
 * pixel column. DrawBase paints the grid, engineering works, conflicts and the current-time line,
 * and DrawTrains collects running, scheduled and extra trains and turns their platform stops into
 * polylines through FindMinute. DrawBase sets the shared numberOfMinutes, MarginTop and
 * PixelsPerMinute that FindMinute and FindTimeFromCoordinate read, so it has to run before trains
 * are drawn or coordinates are mapped. Every drawn train is recorded in AllDrawnTrainsOnLine for
 * the hit tests, and printing runs the same drawing code through a PrintDocument, one hour per
 * page.
 */
namespace Lines
{
    using Common.Helpers;
    using RenviRen.GamePlay;
    using RenviRen.Infrastructure;
    using RenviRen.Infrastructure.Platforms;
    using RenviRen.MovementOrders;
    using RenviRen.Simulation;
    using RenviRen.TimeTable;
    using RenviRen.Vehicles;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.Linq;
    using System.Resources;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    public class RailwayLine
    {
        /// <summary>
        /// Tag background colours used by DrawTrainTag: the first pair is for trains with no
        /// running consist and the second for trains that have one. The _PRINT variants replace
        /// them when the render type is Print.
        /// </summary>
        private static System.Drawing.Color TRAINNOTINAREA = Color.FromArgb(95, 95, 95);
        private static System.Drawing.Color ACTIVETRAIN = Color.FromArgb(95, 139, 172);
        private static System.Drawing.Color TRAINNOTINAREA_PRINT = Color.Black;
        private static System.Drawing.Color ACTIVETRAIN_PRINT = Color.Black;

        /// <summary>
        /// Locations in load order. Index 0 is the leftmost column (MostLeft) and the last index is
        /// the rightmost (MostRight). ConfigSize, the engineering-work boxes and the exit-point
        /// logic in DrawTrains all rely on that order.
        /// </summary>
        public List<LocationsClass.Location> TimeTableLocations = new List<LocationsClass.Location>();
        private List<int> ColumnWidth = new List<int>();
        /// <summary>
        /// Minutes covered by the drawn window. It starts at 60 and DrawBase replaces it with the
        /// whole minutes of EndTime - StartTime. FindMinute divides by it in integers, so a window
        /// shorter than one minute makes it zero and that division throws.
        /// </summary>
        private int numberOfMinutes = 60;
        private PrintDocument printDoc = new PrintDocument();
        /// <summary>
        /// Start of the window's clock, copied from StartTime by DrawBase. startHour is then
        /// advanced each time the minute counter wraps past 59, and is written as the hour label.
        /// </summary>
        private int startMinute;
        private int startHour;
        /// <summary>
        /// Chosen through Quality and applied by SetQualityProperties before each render. Normal
        /// anti-aliases, High uses the highest smoothing and ClearType grid-fitted text, and Low
        /// turns smoothing off for speed.
        /// </summary>
        public enum DrawQuality
        {
            Normal, High, Low
        }
        /// <summary>
        /// Print and Screen draw every detail. ScreenFast skips the one-minute ticks, the
        /// ten-minute grid lines and the minute labels, and fills train tags with plain rectangles
        /// instead of rounded ones. Only the two screen types draw the current-time line.
        /// </summary>
        public enum RenderType
        {
            Screen, Print, ScreenFast
        }

        /// <summary>
        /// Display switches for the line. Delays shifts unvisited stops by the current delay and
        /// enables the delayed colour. Diesel, WithWO, EngTrains, Freight and Extra pick a train's
        /// line colour, in that order of precedence. EngWorks draws engineering-work boxes, and
        /// NormalTimeDirection makes time run upward from the bottom margin instead of downward
        /// from the top.
        /// </summary>
        public class Settings
        {
            public bool Delays { get; set; }

            public bool Freight { get; set; }

            public bool Diesel { get; set; }

            public bool AllowLocationClicking { get; set; }

            public bool WithWO { get; set; }

            public bool Extra { get; set; }

            public bool StationConflicts { get; set; }

            public bool EngWorks { get; set; }
            public bool EngTrains { get; set; }

            public bool NormalTimeDirection { get; set; }
            public bool AutoTime { get; set; }
        }

        /// <summary>
        /// Hooks the print events once for the lifetime of the object. Print(PrinterSettings)
        /// starts a job, and these handlers produce its pages.
        /// </summary>
        public RailwayLine()
        {
            printDoc.BeginPrint += printDoc_BeginPrint;
            printDoc.EndPrint += printDoc_EndPrint;
            printDoc.PrintPage += printDoc_PrintPage;
        }

        /// <summary>
        /// Page countdown for the current print job: set to 24 by printDoc_BeginPrint and
        /// decremented after each page.
        /// </summary>
        private int CurrentPrintPage;

        /// <summary>
        /// Prints one hour of the simulated day per page, counting down. Page 24 covers 23:00 to
        /// 24:00 on the date of Simulation.timer.Now and the last page, 1, covers 00:00 to 01:00,
        /// so the sheets come out in reverse time order. HasMorePages is raised while the counter
        /// is still above zero after decrementing, which gives exactly 24 pages.
        /// </summary>
        private void printDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            var n = Simulation.timer.Now;
            DateTime startTime, endTime;
            startTime = n.Date.AddHours(CurrentPrintPage - 1);
            endTime = n.Date.AddHours(CurrentPrintPage);
            Print(e.Graphics, e.PageBounds.Size, 0.05f, Simulation, startTime, endTime);
            CurrentPrintPage--;
            if (this.CurrentPrintPage > 0)
            {
                e.HasMorePages = true;
            }
        }

        private void printDoc_EndPrint(object sender, PrintEventArgs e)
        {
        }

        /// <summary>
        /// Resets the countdown so every print job starts again at page 24.
        /// </summary>
        private void printDoc_BeginPrint(object sender, PrintEventArgs e)
        {
            CurrentPrintPage = 24;
        }

        /// <summary>
        /// Cycle state for isHitWithLine. Keys are the trains under the last click, and a value is
        /// true once that train has been returned in the current round. The SortedDictionary keeps
        /// keys in sorted order, which fixes the order of the cycle.
        /// </summary>
        private SortedDictionary<string, bool> currenttClickedTrains;

        /// <summary>
        /// Paints the background grid onto bmp for the screen, with dark green lines, yellow
        /// location headers and white hour labels on black; drawFast selects ScreenFast. The window
        /// comes from the StartTime and EndTime properties. The time argument is only the text
        /// shown in the current-time label.
        /// </summary>
        public void DrawBase(Bitmap bmp, System.DateTime time, Sim Simulation, bool drawFast)
        {
            TimeSpan TotalTime = EndTime - StartTime;
            Color cMain = Color.FromArgb(0, 100, 0);
            Color cBack = Color.FromArgb(0, 50, 0);
            Color cHeader = Color.FromArgb(225, 225, 0);
            Color HourColor = Color.White;

            // rectf covers the whole bitmap, so after the engineering-work clipping DrawBase
            // restores drawing to the full image.
            Size sz = new Size(bmp.Width, bmp.Height);
            Rectangle rectf = new Rectangle(new Point(0, 0), sz);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen p = new Pen(cMain))
            using (SolidBrush b = new SolidBrush(Color.Black))
            using (Font f = new Font(FontFamily.GenericSansSerif, 12F))
            using (Font f2 = new Font(FontFamily.GenericSansSerif, 10F))
            using (Font f3 = new Font(FontFamily.GenericSansSerif, 15F))
            using (Font f4 = new Font(FontFamily.GenericSansSerif, 12F, FontStyle.Bold))
            {
                SetQualityProperties(g);

                RenderType renderType = RenderType.Screen;
                if (drawFast)
                {
                    renderType = RenderType.ScreenFast;
                }

                DrawBase(renderType, g, Simulation, time, bmp.Size, rectf, TotalTime, cMain, cBack, cHeader, HourColor, p, b, f, f2, f3, f4, EndTime, StartTime);
            }
        }
        /// <summary>
        /// Shared by screen and print. It fills the whole area with brush b, sets MarginTop to one
        /// text line of font f plus 3 so the abbreviations fit above the grid, and derives the
        /// scale from the inner height; for example, 600 px over a 120-minute window gives 5 px per
        /// minute. Then, for each location, it draws the column, ticks, grid lines, engineering
        /// works and conflicts. On screen it finishes with the current-time line.
        /// </summary>
        private void DrawBase(RenderType renderType, Graphics g, Sim Simulation, System.DateTime time, Size sz, Rectangle rectf, TimeSpan t, Color cM, Color cB, Color cHeader, Color HourColor, Pen p, SolidBrush b, Font f, Font f2, Font f3, Font f4, DateTime EndTime, DateTime StartTime)
        {
            g.FillRectangle(b, 0, 0, sz.Width, sz.Height);
            p.Color = cB;

            SizeF szF = g.MeasureString("Ag", f);
            this.MarginTop = (int)szF.Height + 3;
            g.DrawLine(p,
                    new Point(MarginLeft, MarginTop),
                    new Point(sz.Width - MarginRight, MarginTop));

            g.DrawLine(p,
                    new Point(MarginLeft, sz.Height - MarginBottom),
                    new Point(sz.Width - MarginRight, sz.Height - MarginBottom));

            int totalLength = sz.Height - MarginTop - MarginBottom;
            this.numberOfMinutes = (int)t.TotalMinutes;

            // The same integer numberOfMinutes feeds FindMinute, so grid lines and train points
            // share one scale; the float result is kept only for ticks and for mapping clicks back
            // to times.
            float pixelsPerMinute = ((float)totalLength / this.numberOfMinutes);

            this.startMinute = StartTime.Minute;
            this.startHour = StartTime.Hour;

            // Stored so FindTimeFromCoordinate maps a click back to a time with the scale of this
            // render.
            PixelsPerMinute = pixelsPerMinute;

            foreach (LocationsClass.Location l in this.TimeTableLocations)
            {
                // Restarted for every location so each column's ticks fall on the same clock
                // minutes.
                int currentMinute = this.startMinute;

                int left = l.x;
                g.DrawLine(p, left, MarginTop, left, sz.Height - MarginBottom);

                // The abbreviation is centred on the column, half its measured width left of x, at
                // y = 1 inside the space MarginTop reserves.
                SizeF width = g.MeasureString(l.Abbrev, f);
                int widthInt = (int)(width.Width);
                int hor = left - widthInt / 2;

                b.Color = cHeader;
                g.DrawString(l.Abbrev, f, b, hor, 1);

                b.Color = cM;
                // y counts minute rows. With NormalTimeDirection it runs from numberOfMinutes down
                // to 1, so the first minute sits at the bottom and later minutes climb; otherwise
                // it runs from 0 up to numberOfMinutes - 1, top to bottom. currentMinute advances
                // by one per step in both cases, so it names the clock minute at row y. For a
                // 60-minute downward window starting at 14:50, y = 10 is 15:00 and gets the hour
                // label.
                for (int y = TimeDrawStartCondition(this.numberOfMinutes); TimeDrawEndCondition(y, this.numberOfMinutes); y = TimeDrawStep(y))
                {
                    // One-minute ticks, ten-minute grid lines and minute labels are left out in
                    // ScreenFast, while five-minute ticks and hour labels are drawn in every mode.
                    bool draw = (renderType == RenderType.Print || renderType == RenderType.Screen);
                    if (draw)
                    {
                        p.Color = cB;
                        g.DrawLine(p, (left - 2), MarginTop + y * pixelsPerMinute, left + 2, MarginTop + y * pixelsPerMinute);
                    }

                    // y > 0 leaves row 0 unmarked; that row is only reached in the downward
                    // direction. Time labels go only at the location whose xPercentage is 0, once
                    // left of the grid and once past the right margin. The hour number replaces
                    // the minute label at minute 0.
                    if (currentMinute % 10 == 0 && y > 0)
                    {
                        if (l.xPercentage == 0)
                        {
                            if (currentMinute == 0)
                            {
                                b.Color = HourColor;
                                g.DrawString(this.startHour.ToString(), f3, b, MarginLeft - widthInt, MarginTop + y * pixelsPerMinute - (szF.Height) / 2);
                                g.DrawString(this.startHour.ToString(), f3, b, sz.Width - this.MarginRight + 1, MarginTop + y * pixelsPerMinute - (szF.Height) / 2);
                            }
                            else
                            {
                                if (draw)
                                {
                                    b.Color = cM;
                                    g.DrawString(currentMinute.ToString(), f2, b, MarginLeft - widthInt, MarginTop + y * pixelsPerMinute - (szF.Height) / 2);
                                    g.DrawString(currentMinute.ToString(), f2, b, sz.Width - this.MarginRight + 1, MarginTop + y * pixelsPerMinute - (szF.Height) / 2);
                                }
                            }
                        }

                        if (draw)
                        {
                            p.Color = cB;
                            g.DrawLine(p, MarginLeft, MarginTop + y * pixelsPerMinute, sz.Width - MarginRight, MarginTop + y * pixelsPerMinute);
                        }
                    }
                    else if (currentMinute % 5 == 0 && y > 0)
                    {
                        p.Color = cB;
                        g.DrawLine(p, left - 6, MarginTop + y * pixelsPerMinute, left + 6, MarginTop + y * pixelsPerMinute);
                    }

                    // Wraps the clock: after minute 59 the counter returns to 0 and the hour
                    // advances, going from 23 back to 0, so a window crossing midnight shows 0
                    // after 23.
                    currentMinute++;
                    if (currentMinute > 59)
                    {
                        currentMinute = 0;
                        this.startHour++;
                        if (this.startHour >= 24)
                        {
                            this.startHour = 0;
                        }
                    }
                }

                // Engineering works are drawn for each block track of the location, clipped to the
                // grid so boxes for works that start or end outside the window stop at the
                // margins. The clip is set back to the full rectangle after each block.
                foreach (LocationsClass.BlockTrack block in l.BlockTrack)
                {
                    if (this.DrawSettings.EngWorks)
                    {
                        Rectangle legalDrawingArea = new Rectangle(MarginLeft, MarginTop, sz.Width - MarginLeft - MarginRight, sz.Height - MarginTop - MarginBottom);
                        Region clipping = new Region(legalDrawingArea);
                        g.Clip = clipping;
                        // ToList makes the loop run over a separate list rather than the
                        // simulation's works collection itself.
                        foreach (EngineeringWorkItem item in Simulation.works.ToList())
                        {
                            if (item.Site == block.Track)
                            {
                                // Works that overlap the window are shown, including works that
                                // cover all of it.
                                if (item.StartTime < EndTime && item.EndTime > StartTime)
                                {
                                    using (var solidBrush = new SolidBrush(Color.FromArgb(75, 0, 0)))
                                    {
                                        Rectangle box = new Rectangle();
                                        string lineType = string.Empty;
                                        // A block on the left side fills the gap between the
                                        // previous column (xLeft) and this one, and a block on the
                                        // right side fills the gap to the next column (xRight),
                                        // inset 5 px at both ends. For example, x = 365 and xRight
                                        // = 590 give a box from 370, 215 px wide.
                                        if (block.SideOfLocation == LocationsClass.SideOfBlock.LeftOfLocation)
                                        {
                                            box.X = l.xLeft + 5;
                                            box.Width = l.x - l.xLeft - 10;
                                            lineType = "<<";
                                        }
                                        else
                                        {
                                            box.X = l.x + 5;
                                            box.Width = l.xRight - l.x - 10;
                                            lineType = ">>";
                                        }
                                        // The box height must be positive, so the later time gives
                                        // the top edge when time runs upward and the earlier time
                                        // gives it when time runs downward.
                                        if (this.DrawSettings.NormalTimeDirection)
                                        {
                                            box.Y = FindMinute(sz, item.EndTime, StartTime);
                                            box.Height = FindMinute(sz, item.StartTime, StartTime) - box.Y;
                                        }
                                        else
                                        {
                                            box.Y = FindMinute(sz, item.StartTime, StartTime);
                                            box.Height = FindMinute(sz, item.EndTime, StartTime) - box.Y;
                                        }
                                        g.FillRectangle(solidBrush, box);
                                        // The marker points to the side the blocked stretch lies
                                        // on, or reads "<->" when the linked section has
                                        // FullBlockCheck set; without a linked section only the
                                        // box is drawn. The text uses brush b in whatever colour
                                        // the tick labels last gave it.
                                        var section = block.Track.LinkedToSection();
                                        if (section != null)
                                        {
                                            if (!section.FullBlockCheck)
                                            {
                                                g.DrawString(lineType, f, b, box.X, box.Y);
                                            }
                                            else
                                            {
                                                g.DrawString("<->", f, b, box.X, box.Y);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        g.Clip = new Region(rectf);
                    }
                }

                // Each conflict of the location becomes a thick, translucent red bar on the
                // location's column, spanning its start and end times.
                foreach (Conflicts.Conflict conf in l.Conflicts)
                {
                    System.Drawing.Point p1 = new Point();
                    System.Drawing.Point p2 = new Point();
                    p1.X = l.x;
                    p2.X = l.x;
                    p1.Y = FindMinute(sz, conf.Start, StartTime);
                    p2.Y = FindMinute(sz, conf.End, StartTime);
                    using (Pen pTick = new Pen(Color.FromArgb(150, 255, 0, 0), 5))
                    {
                        g.DrawLine(pTick, p1, p2);
                    }
                }
            }

            // Draw TimeLine
            if (renderType == RenderType.Screen || renderType == RenderType.ScreenFast)
            {
                // If Simulation is running
                if (Simulation.timer.Now > this.StartTime && Simulation.timer.Now < this.EndTime)
                {
                    // The label is centred on the line, with vert set half a text height above y.
                    // Both label boxes show the time argument, while the line's position comes
                    // from Simulation.timer.Now.
                    SizeF textSize = g.MeasureString(time.ToString("HH:mm"), f4);
                    int textHeight = (int)(textSize.Height);
                    int textWidth = (int)textSize.Width + 1;
                    int vert = FindMinute(sz, Simulation.timer.Now, this.StartTime) - textHeight / 2;
                    int y = FindMinute(sz, Simulation.timer.Now, this.StartTime);
                    p.Color = Color.Orange;
                    p.Width = 2;
                    // The line spans the full width, margins included, so it reaches the time
                    // labels on both sides.
                    g.DrawLine(p, 0, y, sz.Width, y);

                    b.Color = Color.Orange;
                    g.FillRoundRectangle(b, MarginLeft - textWidth - 1, vert, textSize.Width, textSize.Height, 3);
                    g.FillRoundRectangle(b, sz.Width - this.MarginRight + 1, vert, textSize.Width, textSize.Height, 3);
                    b.Color = Color.Black;
                    g.DrawString(time.ToString("HH:mm"), f4, b, MarginLeft - textWidth - 2, vert);
                    g.DrawString(time.ToString("HH:mm"), f4, b, sz.Width - this.MarginRight + 1, vert);
                }
            }
        }

        /// <summary>
        /// Step for DrawBase's tick loop. Together with TimeDrawStartCondition and
        /// TimeDrawEndCondition it visits numberOfMinutes rows in either direction.
        /// </summary>
        private int TimeDrawStep(int i)
        {
            if (this.DrawSettings.NormalTimeDirection)
            {
                return i = i - 1;
            }
            else
            {
                return i = i + 1;
            }
        }
        /// <summary>
        /// Starting row: the bottom (totalSteps) when time runs upward, the top (0) otherwise.
        /// </summary>
        private int TimeDrawStartCondition(int totalSteps)
        {
            if (this.DrawSettings.NormalTimeDirection)
            {
                return totalSteps;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Continues while rows remain: down to 1 when time runs upward, up to totalSteps - 1
        /// otherwise, so both directions cover the same number of rows.
        /// </summary>
        private bool TimeDrawEndCondition(int y, int totalSteps)
        {
            if (this.DrawSettings.NormalTimeDirection)
            {
                return y > 0;
            }
            else
            {
                return (y < totalSteps);
            }
        }
        /// <summary>
        /// Set by LoadLocations. The print handler, isItInTheListAlready and FindTimeFromCoordinate
        /// read it.
        /// </summary>
        public Sim Simulation { get; set; }
        /// <summary>
        /// Builds TimeTableLocations from the XML resource named by filename, appending to any
        /// locations already present. Each Location element gives a name, abbreviation, x
        /// percentage and station type, parsed ignoring case. Track children become tracks and
        /// platform sites, and Block children become block tracks, each resolved through
        /// simulation.TrackByDescription; children whose track does not resolve are left out. If
        /// the resource can't be loaded, only the Simulation property changes.
        /// </summary>
        public void LoadLocations(string filename, RenviRen.Simulation.Sim simulation)
        {
            Simulation = simulation;
            string data;
            if (LoadXMLData(out data, filename))
            {
                XmlDataDocument m_xmld = new XmlDataDocument();
                m_xmld.LoadXml(data.ToString());
                XmlNodeList line = m_xmld.GetElementsByTagName("Line");
                // Exactly one Line element supplies FriendlyName. With zero or several, only a
                // message box appears and the locations are still read.
                if (line.Count == 1)
                {
                    this.FriendlyName = line[0].Attributes["Description"].Value;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Expected at least a line! You silly!");
                }

                XmlNodeList nodes = m_xmld.GetElementsByTagName("Location");

                foreach (XmlNode node in nodes)
                {
                    LocationsClass.Location l = new LocationsClass.Location();
                    l.Name = node.Attributes["Name"].Value;
                    l.Abbrev = node.Attributes["Abbrev"].Value;
                    // x is a percentage of the usable width, turned into pixels later by
                    // ConfigSize. It must parse as an integer, or Convert throws and loading
                    // stops.
                    l.xPercentage = Convert.ToInt32(node.Attributes["x"].Value);
                    l.StationType = (LocationsClass.StationType)Enum.Parse(typeof(LocationsClass.StationType), node.Attributes["StationType"].Value, true);

                    XmlNodeList childNodes = node.ChildNodes;
                    foreach (XmlNode childNode in childNodes)
                    {
                        if (childNode.Name == "Track")
                        {
                            // Any exception while reading a Track element is caught, so that
                            // element is skipped and the rest of the location still loads.
                            try
                            {
                                string trackname = childNode.Attributes["Name"].Value;
                                var ResultingTrack = simulation.TrackByDescription(trackname);
                                LocationsClass.StopPlace stop = new LocationsClass.StopPlace();
                                if (ResultingTrack != null)
                                {
                                    l.Tracks.Add(ResultingTrack);
                                    stop.Track = ResultingTrack;

                                    // Platform is read only when the element carries more than one
                                    // attribute and the value isn't empty; it is then parsed
                                    // ignoring case. Otherwise the side is None.
                                    if (childNode.Attributes.Count > 1 && !string.IsNullOrEmpty(childNode.Attributes["Platform"].Value))
                                    {
                                        stop.PlatFormSide = (LocationsClass.PlatformSide)Enum.Parse(typeof(LocationsClass.PlatformSide), childNode.Attributes["Platform"].Value, true);
                                    }
                                    else
                                    {
                                        stop.PlatFormSide = LocationsClass.PlatformSide.None;
                                    }
                                    l.PlatformSites.Add(stop);
                                }

                            }
                            catch (Exception)
                            {}
                        }

                        // Direction and Side accept "Left" exactly, and any other value means
                        // Right. Exceptions here are not caught, so a missing Direction or Side
                        // attribute ends loading.
                        if (childNode.Name == "Block")
                        {
                            string trackname = childNode.Attributes["Name"].Value;
                            LocationsClass.BlockTrack block = new LocationsClass.BlockTrack();
                            block.Track = simulation.TrackByDescription(trackname);
                            if (childNode.Attributes["Direction"].Value == "Left")
                            {
                                block.NormalDirection = LocationsClass.BlockNormalDirection.Left;
                            }
                            else
                            {
                                block.NormalDirection = LocationsClass.BlockNormalDirection.Right;
                            }

                            if (childNode.Attributes["Side"].Value == "Left")
                            {
                                block.SideOfLocation = LocationsClass.SideOfBlock.LeftOfLocation;
                            }
                            else
                            {
                                block.SideOfLocation = LocationsClass.SideOfBlock.RightOfLocation;
                            }

                            if (block.Track != null)
                            {
                                l.BlockTrack.Add(block);
                            }
                        }
                    }
                    this.TimeTableLocations.Add(l);
                }
            }
        }
        /// <summary>
        /// Reads the XML text from the plugin's resource table under FileName, not from disk.
        /// Returns false when the lookup throws or yields null or an empty string. data is empty
        /// after an exception and null when the resource is missing.
        /// </summary>
        public bool LoadXMLData(out string data, string FileName)
        {
            bool res = true;
            data = "";
            try
            {
                data = TimeTablePlugin.PluginResources.ResourceManager.GetString(FileName);
                if (String.IsNullOrEmpty(data))
                {
                    res = false;
                }
            }
            catch
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Rebuilt by each DrawTrains or PrintTrains call and holding only trains that got at least
        /// two points. The hit tests read it, so they reflect the last render, a printed page
        /// included.
        /// </summary>
        public List<TimeTablePlugin.DrawnTrains> AllDrawnTrainsOnLine { get; set; }

        public string Description { get; set; }

        public string FriendlyName { get; set; }

        public int TotalLength { get; set; }

        /// <summary>
        /// Set by ConfigSize; DrawBase then overwrites MarginTop with the header text height plus
        /// 3.
        /// </summary>
        public int MarginLeft { get; set; }

        public int MarginRight { get; set; }

        public int MarginBottom { get; set; }

        public int MarginTop { get; set; }

        /// <summary>
        /// All vertical positions on screen are measured from StartTime, and EndTime - StartTime
        /// fixes the scale.
        /// </summary>
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int NumberOfLocations
        {
            get
            {
                return this.TimeTableLocations.Count;
            }
        }

        public int Width { get; set; }

        /// <summary>
        /// First location by load order. Like MostRight, it throws when no locations are loaded.
        /// </summary>
        public LocationsClass.Location MostLeft()
        {
            return this.TimeTableLocations[0];
        }

        public LocationsClass.Location MostRight()
        {
            return this.TimeTableLocations[this.TimeTableLocations.Count - 1];
        }

        /// <summary>
        /// Hit test against the train number tags recorded by the last render. A point at or above
        /// MarginTop never hits. When tags overlap, the one drawn last, which lies on top, wins.
        /// Each Rect is converted with Rectangle.Ceiling before the test. Returns an empty string
        /// when nothing is hit or nothing has been drawn.
        /// </summary>
        public static string isHitWithTrain(Point p, RailwayLine l)
        {
            string result = string.Empty;
            if (p.Y > l.MarginTop && l.AllDrawnTrainsOnLine != null)
            {
                foreach (var item in l.AllDrawnTrainsOnLine)
                {
                    if (Rectangle.Ceiling(item.Rect).Contains(p))
                    {
                        result = item.TrainID;
                    }
                }
            }

            return result;
        }

        public DrawQuality Quality { get; set; }

         /// <summary>
         /// Screen layout: fixed margins of 50 px left and right and 10 px top and bottom, then a
         /// pixel column for each location. The first and last locations are pinned to the margins.
         /// The others sit at MarginLeft plus xPercentage of the usable width, computed in integers
         /// with the multiplication first; for bmpWidth 1000 the usable width is 900, so a location
         /// at 35% gets x = 50 + 900 * 35 / 100 = 365. With fewer than two locations no column is
         /// set.
         /// </summary>
         public void ConfigSize(int bmpWidth)
        {
            this.MarginLeft = 50;
            this.MarginRight = 50;
            this.MarginBottom = 10;
            this.MarginTop = 10;

            if (this.TimeTableLocations.Count == 2)
            {
                this.MostLeft().x = this.MarginLeft;
                this.MostRight().x = bmpWidth - this.MarginRight;
            }
            else if (this.TimeTableLocations.Count > 2)
            {
                this.MostLeft().x = this.MarginLeft;
                // The loop also places the last location from its percentage; the line after it
                // moves that location onto the right margin regardless.
                for (int i = 1; i < this.TimeTableLocations.Count; i++)
                {
                    int left = bmpWidth - this.MarginRight - this.MarginLeft;
                    left *= this.TimeTableLocations[i].xPercentage;
                    left /= 100;
                    this.TimeTableLocations[i].x = this.MarginLeft + left;
                }
                this.MostRight().x = bmpWidth - this.MarginRight;
            }

            // Each location records its neighbours' columns, which DrawBase uses to size
            // engineering-work boxes. The first location gets no xLeft and the last gets no
            // xRight.
            for (int i = 0; i < this.TimeTableLocations.Count; i++)
            {
                if (i < this.TimeTableLocations.Count - 1)
                {
                    this.TimeTableLocations[i].xRight = this.TimeTableLocations[i + 1].x;
                }
                if (i > 0)
                {
                    this.TimeTableLocations[i].xLeft = this.TimeTableLocations[i - 1].x;
                }
            }
        }

        
        /// <summary>
        /// Created on first use so the cycle state exists before the first click.
        /// </summary>
        private SortedDictionary<string, bool> CurrenttClickedTrains
        {
            get
            {
                return this.currenttClickedTrains ?? (this.currenttClickedTrains = new SortedDictionary<string, bool>());
            }
        }

        /// <summary>
        /// Finds every train whose drawn polyline passes within 8 px of p, in drawing order and
        /// without duplicates, and returns them in trainIDs. Without updateMultipleHits, the first
        /// hit is returned. With it, repeated clicks on one spot cycle through overlapping trains:
        /// for hits A and B, the first call returns A and the second B, and the third finds both
        /// marked and starts over with A. Returns an empty string when nothing is near or p is at
        /// or above MarginTop.
        /// </summary>
        internal static string isHitWithLine(Point p, RailwayLine line, bool updateMultipleHits, out string[] trainIDs)
        {
            string result = string.Empty;
            List<string> allHits = new List<string>();
            if (p.Y > line.MarginTop && line.AllDrawnTrainsOnLine != null)
            {
                foreach (var item in line.AllDrawnTrainsOnLine)
                {
                    for (int i = 0; i < item.Points.Count - 1; i++)
                    {
                        if (Common.Helpers.MathHelper.DistanceToLineSegment(item.Points[i], item.Points[i + 1], p) < 8
                            && !allHits.Contains(item.TrainID))
                        {
                            allHits.Add(item.TrainID);
                        }
                    }
                }
            }

            // The cycle state is synchronised with this click's hits: new trains enter unmarked
            // and trains no longer under the point leave. Clicking a different group of lines
            // therefore starts a fresh cycle.
            if (updateMultipleHits)
            {
                foreach (string item in allHits)
                {
                    if (!line.CurrenttClickedTrains.ContainsKey(item))
                    {
                        line.CurrenttClickedTrains.Add(item, false);
                    }
                }

                // Keys are copied to an array before entries are removed or changed, because a
                // SortedDictionary can't be modified while its keys are being enumerated.
                string[] itemsInDict = new string[line.CurrenttClickedTrains.Count];
                line.CurrenttClickedTrains.Keys.CopyTo(itemsInDict, 0);
                foreach (string item in itemsInDict)
                {
                    if (!allHits.Contains(item))
                    {
                        line.CurrenttClickedTrains.Remove(item);
                    }
                }
                itemsInDict = new string[line.CurrenttClickedTrains.Count];
                line.CurrenttClickedTrains.Keys.CopyTo(itemsInDict, 0);
                // The first unmarked key in sorted order is marked and returned.
                foreach (string item in itemsInDict)
                {
                    if (line.CurrenttClickedTrains[item] == false)
                    {
                        line.CurrenttClickedTrains[item] = true;
                        result = item;
                        break;
                    }
                }
                // Every candidate has already been returned, so all marks are cleared and the
                // first key is marked and returned, starting the next round.
                if (itemsInDict.Length > 0 && string.IsNullOrEmpty(result))
                {

                    bool found = false;
                    foreach (string item in itemsInDict)
                    {
                        line.CurrenttClickedTrains[item] = false;
                        if (found == false)
                        {
                            line.CurrenttClickedTrains[item] = true;
                            found = true;
                            result = item;

                        }
                    }
                }
            }
            else
            {
                if (allHits.Count > 0)
                {
                    result = allHits[0];
                }
            }

            trainIDs = allHits.ToArray();

            return result;
        }

        /// <summary>
        /// Maps a time to a y pixel using numberOfMinutes from the last DrawBase and the current
        /// margins. Minutes since StartTime are truncated to whole minutes and divided in integers.
        /// With height 700, MarginTop 23 and MarginBottom 10 the span is 667 px, so 30 minutes into
        /// a 60-minute window gives 23 + 30 * 667 / 60 = 356 downward, or 690 - 333 = 357 upward.
        /// Times outside the window map beyond the margins and are not clamped.
        /// </summary>
        internal int FindMinute(Size sz, System.DateTime time, System.DateTime StartTime)
        {
            int y = -1;
            TimeSpan t = time - StartTime;
            int totalLength = sz.Height - MarginTop - MarginBottom;
            if (this.DrawSettings.NormalTimeDirection)
            {
                y = sz.Height - MarginBottom - ((int)t.TotalMinutes * totalLength / numberOfMinutes);
            }
            else
            {
                y = MarginTop + ((int)t.TotalMinutes * totalLength / numberOfMinutes);
            }
            return y;
        }


        public float PixelsPerMinute { get; set; }

        /// <summary>
        /// Inverse of FindMinute for a click position, using the float PixelsPerMinute from the
        /// last DrawBase. The minute count is truncated toward zero and added to StartTime, so
        /// every y within one minute row maps to the same time.
        /// </summary>
        internal System.DateTime FindTimeFromCoordinate(Size sz, int y)
        {
            System.DateTime result = Simulation.timer.Now;
            float totalMinutesFromYAxis = 0;
            if (this.DrawSettings.NormalTimeDirection)
            {
                totalMinutesFromYAxis = (sz.Height - MarginBottom - y) / PixelsPerMinute;
            }
            else
            {
                totalMinutesFromYAxis = ((y - MarginTop)) / PixelsPerMinute;
            }
            result = StartTime + new TimeSpan(0, (int)totalMinutesFromYAxis, 0);

            return result;
        }

        /// <summary>
        /// Draws the trains for the screen onto bmp2, over the base drawn by DrawBase, clipped to
        /// the area inside the margins. CurrActiveTrain gets the thick yellow pen and its stop
        /// labels, and drawFast selects ScreenFast for the tags. Because it rebuilds
        /// AllDrawnTrainsOnLine, later hit tests match what this call drew.
        /// </summary>
        internal void DrawTrains(Bitmap bmp2, Sim simulation, string CurrActiveTrain, bool drawFast)
        {
            List<TimeTableItem> trains = new List<TimeTableItem>();
            AllDrawnTrainsOnLine = new List<TimeTablePlugin.DrawnTrains>();

            int height = bmp2.Height - this.MarginTop - this.MarginBottom;
            Size sz = new Size(bmp2.Width, height);
            Rectangle rectf = new Rectangle(new Point(0, MarginTop), sz);

            using (Font f = new Font(FontFamily.GenericSansSerif, 10.0f, FontStyle.Bold))
            using (SolidBrush b = new SolidBrush(Color.White))
            using (SolidBrush bg = new SolidBrush(Color.FromArgb(95, 139, 172)))
            using (Pen FreightTrain = new Pen(Color.YellowGreen))
            using (Pen Diesel = new Pen(Color.FromArgb(0, 95, 168)))
            using (Pen WrittenOrder = new Pen(Color.FromArgb(150, 150, 150)))
            using (Pen Delayed = new Pen(Color.FromArgb(120, 0, 120)))
            using (Pen Engineering = new Pen(Color.FromArgb(150, 0, 0)))
            using (Pen Extra = new Pen(Color.FromArgb(0, 0, 200)))
            using (Pen RedColor = new Pen(Color.FromArgb(200, 0, 0)))
            using (Pen v = new Pen(Color.Green))
            using (Pen va = new Pen(Color.Yellow))
            using (Graphics g = Graphics.FromImage(bmp2))
            {
                SetQualityProperties(g);
                g.Clip = new Region(new Rectangle(this.MarginLeft, this.MarginTop, bmp2.Width - MarginLeft - MarginRight, bmp2.Height - this.MarginTop - this.MarginBottom));
                v.Width = 1;
                va.Width = 3;
                // The list starts empty, so running consists come first, then scheduled trains,
                // then extras.
                this.GetCurrentTrains(simulation, trains);


                RenderType renderType = RenderType.Screen;
                if (drawFast)
                {
                    renderType = RenderType.ScreenFast;
                }

                DrawTrains(renderType, g, bmp2.Size, rectf, simulation, StartTime, EndTime, trains, CurrActiveTrain, f, b, bg, FreightTrain, Diesel, WrittenOrder, Delayed, Engineering, Extra, v, va);
            }
        }
        /// <summary>
        /// For each train this derives the drawn direction, may shift the stops by the current
        /// delay, and turns stops near the window into polyline points and label points. It then
        /// adds entry and exit points at the line's ends, picks a pen and records the result. Tags,
        /// and on paper the rotated train numbers, are drawn after all lines so they sit above
        /// every line.
        /// </summary>
        private void DrawTrains(RenderType renderType, Graphics g, Size sz, Rectangle rectf, Sim simulation, System.DateTime StartTime, System.DateTime EndTime, List<TimeTableItem> trains, string CurrActiveTrain, Font f, SolidBrush b, SolidBrush bg, Pen FreightTrain, Pen Diesel, Pen WrittenOrder, Pen Delayed, Pen Engineering, Pen Extra, Pen v, Pen va)
        {

            List<Point> Points = new List<Point>();
            List<TimeTablePlugin.ttPoint> ttPoints = new List<TimeTablePlugin.ttPoint>();
            int drawnPoints = 0;
            foreach (TimeTableItem train in trains)
            {
                Consist cons = simulation.consistList.WithTrainID(train.Train_ID);
                TimeTablePlugin.DrawnTrains dTrain = new TimeTablePlugin.DrawnTrains();
                drawnPoints = 0;
                Points = new List<Point>();
                ttPoints = new List<TimeTablePlugin.ttPoint>();
                // correctedStops is what gets drawn, and AddDelaysForShow may replace it with
                // delayed times. train.PlatformStops is kept as PlatformStopsDrawn.
                PlatformItemList correctedStops = new PlatformItemList(train.PlatformStops);
                dTrain.TrainID = train.Train_ID;
                // get spawning direction
                Track spawnTrack;
                // If the entry point doesn't resolve to a track, the train's
                // ExtraOrdinaryDirection is used. Otherwise the spawn track's SpawnDirection
                // decides, and anything other than Right counts as Left.
                spawnTrack = simulation.TrackByDescription(train.EntryPoint);
                if (spawnTrack == null)
                {
                    dTrain.Direction = train.ExtraOrdinaryDirection;
                }
                else
                {
                    if (spawnTrack.SpawnDirection == RenviRen.Direction.Right)
                    {
                        dTrain.Direction = Direction.Right;
                    }
                    else
                    {
                        dTrain.Direction = Direction.Left;
                    }
                }

                // A running consist marks the train as real, which DrawTrainTag shows with the
                // active colour. Its live delay is applied whenever it isn't zero, negative values
                // included. A consist standing still outside a platform stop is flagged Standing.
                if (cons != null)
                {
                    dTrain.IsRealTrain = true;
                    if (cons.CurrentDelay != 0)
                    {
                        this.AddDelaysForShow(ref correctedStops, cons.CurrentDelay, cons);
                    }
                    if(cons.Speed == 0 && cons.IsAtPlatformStop == false)
                    {
                        dTrain.VisualType = TimeTablePlugin.TrainVisualType.Standing;
                    }
                }
                else
                {
                    // inactive train
                    int delayInMinutes = (int)train.MinutesDelayed;
                    // A scheduled train with no consist is shifted only when it is more than 3
                    // minutes late and its expected time lies more than 10 minutes in the past;
                    // for example, delay 5 with an expected time of 09:40 qualifies at 10:00 on
                    // the clock.
                    if (delayInMinutes > 3)
                    {
                        if (train.ExpectedTime < simulation.timer.Now.AddMinutes(-10))
                        {
                            AddDelaysForShow(ref correctedStops, delayInMinutes, null);
                        }
                    }
                }

                // iterations counts every stop of the train, including stops outside this line, so
                // "first" and "last" below refer to the whole run.
                int iterations = 0;
                foreach (PlatformItem stop in correctedStops)
                {
                    iterations++;
                    LocationsClass.Location loc = LocationsClass.Location.FindMatch(this.TimeTableLocations, stop.Platform.Station);
                    dTrain.PlatformStopsDrawn = train.PlatformStops;
                    dTrain.PlatformStopsDelayed = correctedStops;
                    // is the stop represented within the current TimeTable?
                    if (loc != null)
                    {
                        // A stop is kept when its arrival or departure falls within 30 minutes
                        // either side of the window, so lines run off the edge of the grid instead
                        // of ending at the first stop inside it; the clip hides the part outside.
                        if ((stop.Arrive > StartTime.AddMinutes(-30) && stop.Arrive < EndTime.AddMinutes(30)) || (stop.Depart > StartTime.AddMinutes(-30) && stop.Depart < EndTime.AddMinutes(30)))
                        {
                            switch (stop.StopType)
                            {
                                case PlatformItem.PlatformStopType.ArriveDepart:
                                    // An arrive-and-depart stop adds two polyline points in the
                                    // same column, forming a vertical dwell segment, and label
                                    // points 5 px below them. A dwell of up to 2 minutes is a
                                    // normal stop at Full and Medium stations and a short stop
                                    // elsewhere. Longer dwells get separate arrival and departure
                                    // labels. drawnPoints rises by one per stop, not per point.
                                    Point fullArrive = new Point();
                                    Point fullDepart = new Point();
                                    TimeTablePlugin.ttPoint fullStart = new TimeTablePlugin.ttPoint();
                                    TimeTablePlugin.ttPoint fullEnd = new TimeTablePlugin.ttPoint();
                                    TimeSpan delayOfStop = stop.Depart - stop.Arrive;
                                    fullArrive.X = loc.x;
                                    fullArrive.Y = this.FindMinute(sz, stop.Arrive, StartTime);
                                    Points.Add(fullArrive);
                                    fullDepart.X = loc.x;
                                    fullDepart.Y = this.FindMinute(sz, stop.Depart, StartTime);
                                    Points.Add(fullDepart);
                                    fullStart.StationType = loc.StationType;
                                    fullStart.ArrivalString = stop.Arrive.ToString("HH:mm");
                                    fullStart.TrackUIInfo = stop.UIInfo;
                                    fullStart.Arrive = stop.Arrive;
                                    fullStart.X = loc.x;
                                    fullStart.Y = fullArrive.Y + 5;
                                    fullStart.DepartureString = stop.Depart.ToString("HH:mm");
                                    fullStart.PlatformItem = stop;
                                    ttPoints.Add(fullStart);
                                    if (delayOfStop.TotalMinutes <= 2)
                                    {
                                        if (loc.StationType == LocationsClass.StationType.Full || loc.StationType == LocationsClass.StationType.Medium)
                                        {
                                            fullStart.StopType = TimeTablePlugin.TTPointStopType.NormalStop;
                                        }
                                        else
                                        {
                                            fullStart.StopType = TimeTablePlugin.TTPointStopType.ShortStop;
                                        }
                                        
                                        fullEnd.StopType = TimeTablePlugin.TTPointStopType.ShortStop;
                                        fullEnd.DepartureString = stop.Depart.ToString("HH:mm");
                                        fullEnd.Depart = stop.Depart;
                                        fullEnd.TrackUIInfo = stop.UIInfo;
                                        fullEnd.PlatformItem = stop;
                                        fullEnd.X = loc.x;
                                        fullEnd.Y = this.FindMinute(sz, stop.Depart, StartTime) + 5;
                                        ttPoints.Add(fullEnd);
                                    }
                                    else
                                    {
                                        fullStart.StopType = TimeTablePlugin.TTPointStopType.LongStopArrival;
                                        fullEnd.StopType = TimeTablePlugin.TTPointStopType.LongStopDeparture;
                                        fullEnd.DepartureString = stop.Depart.ToString("HH:mm");
                                        fullEnd.Depart = stop.Depart;
                                        fullEnd.TrackUIInfo = stop.UIInfo;
                                        fullEnd.PlatformItem = stop;
                                        fullEnd.X = loc.x;
                                        fullEnd.Y = this.FindMinute(sz, stop.Depart, StartTime) + 5;
                                        ttPoints.Add(fullEnd);
                                    }
                                    
                                    drawnPoints++;
                                    break;

                                case PlatformItem.PlatformStopType.ArriveOnly:
                                    Point arriveOnly = new Point();
                                    TimeTablePlugin.ttPoint start = new TimeTablePlugin.ttPoint();
                                    arriveOnly.X = loc.x;
                                    arriveOnly.Y = this.FindMinute(sz, stop.Arrive, StartTime);
                                    Points.Add(arriveOnly);
                                    start.ArrivalString = stop.Arrive.ToString("HH:mm");
                                    start.Arrive = stop.Arrive;
                                    start.X = loc.x;
                                    start.Y = arriveOnly.Y + 5;
                                    // An arrival-only stop is EndsHere only when it is the train's
                                    // last stop overall.
                                    if (iterations == correctedStops.Count)
                                    {
                                        start.StopType = TimeTablePlugin.TTPointStopType.EndsHere;
                                    }
                                    else
                                    {
                                        start.StopType = TimeTablePlugin.TTPointStopType.ShortStop;
                                    }
                                    start.StationType = loc.StationType;
                                    start.TrackUIInfo = stop.UIInfo;
                                    start.PlatformItem = stop;
                                    ttPoints.Add(start);
                                    drawnPoints++;
                                    break;
                                case PlatformItem.PlatformStopType.DepartOnly:
                                    Point departOnly = new Point();
                                    TimeTablePlugin.ttPoint startDep = new TimeTablePlugin.ttPoint();
                                    departOnly.X = loc.x;
                                    departOnly.Y = this.FindMinute(sz, stop.Depart, StartTime);
                                    Points.Add(departOnly);
                                    // A departure-only stop is StartsHere when it is the train's
                                    // first stop overall; any later one is a passing point and
                                    // gets RunThrough.
                                    if (iterations == 1)
                                    {
                                        startDep.StopType = TimeTablePlugin.TTPointStopType.StartsHere;
                                    }
                                    else
                                    {
                                        startDep.StopType = TimeTablePlugin.TTPointStopType.RunThrough;
                                    }
                                    startDep.X = loc.x;
                                    startDep.DepartureString = stop.Depart.ToString("HH:mm");
                                    startDep.Depart = stop.Depart;
                                    startDep.TrackUIInfo = stop.UIInfo;
                                    startDep.PlatformItem = stop;
                                    startDep.Y = this.FindMinute(sz, stop.Depart, StartTime) + 5;
                                    ttPoints.Add(startDep);
                                    drawnPoints++;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Movement orders come from the running consist when it has any, and
                        // otherwise from the timetable entry. The first renumber order at a
                        // station whose abbreviation matches this location sets GoingOverIn, which
                        // DrawStopsForCurrentActiveTrain shows. This runs for every matched
                        // location, even when its stop lies outside the window, so a later
                        // location can overwrite an earlier one.
                        MovementOrderList movList = null;
                        if (cons != null && cons.CurrentOrders.Count > 0)
                        {
                            movList = new MovementOrderList (cons.CurrentOrders);
                        }
                        else if(train.Orders != null && train.Orders.Count > 0)
                        {
                            movList = new MovementOrderList(train.Orders);
                        }
                        if (movList != null)
                        {
                            foreach (MovementOrder item in movList)
                            {
                                if (item.MovementKind == MovementOrder.Kind.Renumber)
                                {
                                    if (loc.Abbrev == simulation.GetStationAbbr(item.Station))
                                    {
                                        dTrain.GoingOverIn = ((RenumberOrder)item).RenumberID;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }

                // Entry point: for a scheduled train, the location holding its entry track at its
                // expected time. For a running consist, the entry of its first matching schedule
                // reference, with the time written through the ref parameter. -1 means no location
                // on this line holds that track.
                int addedPoint = -1;
                DateTime addedPointTime = DateTime.MinValue;
                if (cons == null)
                {
                    addedPoint = this.FindSpawnTrack(train.EntryPoint, simulation);
                    addedPointTime = train.ExpectedTime;
                }
                else
                {
                    addedPoint = this.FindSpawnTrack(cons, simulation, ref addedPointTime);
                }
                // Entry and exit points are added only when at least one stop was placed, so a
                // train without stops near the window on this line isn't drawn.
                if (drawnPoints > 0)
                {
                    // The entry point goes first in both lists and is labelled as passing through.
                    if (addedPoint >= 0)
                    {
                        Point normPoint = new Point();
                        TimeTablePlugin.ttPoint normStart = new TimeTablePlugin.ttPoint();
                        normPoint.Y = this.FindMinute(sz, addedPointTime, StartTime);
                        normPoint.X = this.TimeTableLocations[addedPoint].x;
                        Points.Insert(0, normPoint);
                        normStart.X = normPoint.X;
                        normStart.Y = normPoint.Y;
                        normStart.StopType = TimeTablePlugin.TTPointStopType.RunThrough;
                        normStart.DepartureString = addedPointTime.ToString("HH:mm");
                        ttPoints.Insert(0,normStart);
                        drawnPoints++;
                    }

                    //check if it is a start train and draw to outside of timetable
                    if(correctedStops[correctedStops.Count - 1].StopType != PlatformItem.PlatformStopType.ArriveOnly)
                    {
                        // When the last stop isn't arrival-only, the train leaves the area. If the
                        // location held in leftMost (the last in the list) or in rightMost (the
                        // first) has a Boundary track and matches HeadedTowards, a passing point
                        // is added there 3 minutes after the last departure, drawing the line out
                        // to that end. Only the first track of each end location is checked.
                        var lastStop = correctedStops[correctedStops.Count - 1];
                        Point normPoint = new Point();
                        TimeTablePlugin.ttPoint normTT = new TimeTablePlugin.ttPoint();
                        var leftMost = this.TimeTableLocations[this.TimeTableLocations.Count - 1];
                        var rightMost = this.TimeTableLocations[0];
                        if (leftMost.Tracks[0].TrackType == Track.Type.Boundary && train.HeadedTowards == leftMost.Abbrev)
                        {
                            normPoint.X = leftMost.x;
                            normPoint.Y = this.FindMinute(sz, lastStop.Depart.AddMinutesSafe(3), StartTime);
                            Points.Add(normPoint);
                            normTT.X = normPoint.X;
                            normTT.Y = normPoint.Y;
                            normTT.StopType = TimeTablePlugin.TTPointStopType.RunThrough;
                            normTT.DepartureString = lastStop.Depart.AddMinutesSafe(3).ToString("HH:mm");
                            ttPoints.Add(normTT);
                            drawnPoints++;
                        }
                        if(rightMost.Tracks[0].TrackType == Track.Type.Boundary && train.HeadedTowards == rightMost.Abbrev)
                        {
                            normPoint.X = rightMost.x;
                            normPoint.Y = this.FindMinute(sz, lastStop.Depart.AddMinutesSafe(3), StartTime);
                            Points.Add(normPoint);
                            normTT.X = normPoint.X;
                            normTT.Y = normPoint.Y;
                            normTT.DepartureString = lastStop.Depart.AddMinutesSafe(3).ToString("HH:mm");
                            normTT.StopType = TimeTablePlugin.TTPointStopType.RunThrough;
                            ttPoints.Add(normTT);
                            drawnPoints++;
                        }
                    }
                }

                // A line needs two points. Trains with fewer are neither drawn nor recorded, so
                // the hit tests never find them.
                if (drawnPoints >= 2)
                {
                    SizeF size = g.MeasureString(train.Train_ID, f);
                    PointF pos = Points[0];
                    // The tag rectangle starts at the first point, which is the entry point when
                    // one was added.
                    RectangleF rectStart = new RectangleF(new PointF(pos.X, Points[0].Y), size);

                    // The active train always uses the thick va pen. For other trains the first
                    // matching rule picks the pen: Diesel with non-electric vehicles, WithWO with
                    // written-order crossings on a running consist, an engineering train with
                    // EngTrains, Freight with a non-passenger train, an extra train with Extra,
                    // Delays with a running consist more than 3 minutes late; otherwise the
                    // default pen v.
                    if (CurrActiveTrain == train.Train_ID)
                    {
                        this.DrawLines(g, va, Points);
                    }
                    else
                    {
                        RollingStockList vehicles;
                        if (cons != null)
                        {
                            vehicles = cons.Vehicles;
                        }
                        else
                        {
                            // Without a consist, the vehicles come from the schedule, always
                            // requested for Direction.Left.
                            vehicles = simulation.schedule.GetVehicles(train, Direction.Left);
                        }

                        if (this.DrawSettings.Diesel && !vehicles.IsElectricTrain)
                        {
                            this.DrawLines(g, Diesel, Points);
                        }
                        else if (this.DrawSettings.WithWO && cons != null && cons.WOCrossings != null && cons.WOCrossings.Count > 0)
                        {
                            this.DrawLines(g, WrittenOrder, Points);
                        }
                        else if (train.IsEngineeringTrain && this.DrawSettings.EngTrains)
                        {
                            this.DrawLines(g, Engineering, Points);
                        }
                        else if (this.DrawSettings.Freight && !(vehicles.IsPassengerTrain()))
                        {
                            this.DrawLines(g, FreightTrain, Points);
                        }
                        else if (train.Extra && this.DrawSettings.Extra)
                        {
                            this.DrawLines(g, Extra, Points);
                        }
                        else if (this.DrawSettings.Delays && cons != null && cons.CurrentDelay > 3)
                        {
                            this.DrawLines(g, Delayed, Points);
                        }
                        else
                        {
                            this.DrawLines(g, v, Points);
                        }
                    }

                    // The number tag is anchored at the first point: 2 px to its right for
                    // left-running trains, and ending 3 px to its left otherwise.
                    if (dTrain.Direction == Direction.Left)
                    {
                        rectStart.Offset(2, 0);
                    }
                    else
                    {
                        rectStart.Offset(rectStart.Width * -1 - 3, 0);
                    }
                    dTrain.Rect = rectStart;
                    dTrain.Points = Points;
                    dTrain.TimeTablePoints = ttPoints;
                    AllDrawnTrainsOnLine.Add(dTrain);
                }
            }
            // The clip widens to rectf before the tags are drawn, so tags may extend into the side
            // margins.
            g.Clip = new Region(rectf);
            foreach (var item in AllDrawnTrainsOnLine)
            {
                this.DrawTrainTag(renderType, g, CurrActiveTrain, f, b, bg, va, item);
            }

            // Only printed graphs also carry the train number along its segments.
            if (renderType == RenderType.Print)
            {
                using (Font idHint = new Font(FontFamily.GenericSansSerif, 8.0f))
                {
                    foreach (var item in this.AllDrawnTrainsOnLine)
                    {
                        DrawTrainNumbersUnderLines(g, idHint, item);
                    }
                }
            }
            g.ResetClip();
        }

        /// <summary>
        /// Fills a box one pixel larger than the recorded tag rectangle, in the colour for real or
        /// not-yet-running trains (black on paper), and writes the train number with brush b. For
        /// the active train it also overlays the stop labels. ScreenFast uses a square box; the
        /// other modes use a rounded one.
        /// </summary>
        private void DrawTrainTag(RenderType renderType, Graphics g, string CurrActiveTrain, Font f, SolidBrush b, SolidBrush bg, Pen va, TimeTablePlugin.DrawnTrains train)
        {
            if (train.IsRealTrain)
            {
                if (renderType == RenderType.Screen || renderType == RenderType.ScreenFast)
                {
                    bg.Color = ACTIVETRAIN;
                }
                else
                {
                    bg.Color = ACTIVETRAIN_PRINT;
                }
            }
            else
            {
                if (renderType == RenderType.Screen || renderType == RenderType.ScreenFast)
                {
                    bg.Color = TRAINNOTINAREA;
                }
                else
                {
                    bg.Color = TRAINNOTINAREA_PRINT;
                }
            }
            RectangleF textbox = train.Rect;
            // Inflating by one pixel on each side keeps the box from touching the text edges.
            textbox.Inflate(1, 1);
            if (renderType == RenderType.Print || renderType == RenderType.Screen)
            {
                g.FillRoundRectangle(bg, textbox, 3);
            }
            else
            {
                g.FillRectangle(bg, textbox);
            }
            g.DrawString(train.TrainID, f, b, train.Rect.Left, train.Rect.Top + 1);

            if (CurrActiveTrain == train.TrainID)
            {
                DrawStopsForCurrentActiveTrain(g, f, b, va, train);
            }
        }

        /// <summary>
        /// Writes the train number at the midpoint of segments that touch a Full or Medium station,
        /// rotated to the segment's slope converted from radians to degrees. Each point pairs with
        /// the next one, and the last pairs with the one before it. Segments whose slope comes back
        /// infinite are skipped. Recorded trains always have at least two label points, so the
        /// pairing stays in range.
        /// </summary>
        private static void DrawTrainNumbersUnderLines(Graphics g, Font idHint, TimeTablePlugin.DrawnTrains train)
        {
            for (int i = 0; i < train.TimeTablePoints.Count; i++)
            {
                TimeTablePlugin.ttPoint xA = train.TimeTablePoints[i];
                TimeTablePlugin.ttPoint xB = null;
                if (i == train.TimeTablePoints.Count - 1)
                {
                    xB = train.TimeTablePoints[i - 1];
                }
                else
                {
                    xB = train.TimeTablePoints[i + 1];
                }

                if (xA.StationType == LocationsClass.StationType.Full
                    || xA.StationType == LocationsClass.StationType.Medium
                    || xB.StationType == LocationsClass.StationType.Full
                    || xB.StationType == LocationsClass.StationType.Medium)
                {

                    System.Drawing.Point pA = new Point(xA.X, xA.Y);
                    System.Drawing.Point pB = new Point(xB.X, xB.Y);


                    var slope = pA.Slope(pB);
                    if (!float.IsInfinity(slope))
                    {
                        var midPoint = pA.ToPointF().Midpoint(pB.ToPointF());


                        float angle = (float)(Math.Atan(slope) * 180.0 / Math.PI);

                        g.DrawStringRotatedAlignedRound(train.TrainID, idHint, Brushes.White, midPoint, GraphicsExtension.Alignment.Center, angle, Brushes.Black, 2.5f);
                    }

                }
            }
        }

        /// <summary>
        /// Redraws the active train's line dashed over itself. At each label point it draws a row
        /// of boxes with arrival time, track info and departure time, chosen by stop type and
        /// placed on the side the train runs toward.
        /// </summary>
        private void DrawStopsForCurrentActiveTrain(Graphics g, Font f, SolidBrush b, Pen va, TimeTablePlugin.DrawnTrains train)
        {
            using (SolidBrush yellow = new SolidBrush(Color.Yellow))
            using (SolidBrush fuchsia = new SolidBrush(Color.Fuchsia))
            using (SolidBrush fuchsia1 = new SolidBrush(Color.Fuchsia))
            using (SolidBrush fuchsia2 = new SolidBrush(Color.Fuchsia))
            using (SolidBrush white = new SolidBrush(Color.White))
            using (Font font = new Font(FontFamily.GenericSansSerif, 8.0f))
            {
                va.DashStyle = DashStyle.Dash;
                va.DashCap = DashCap.Triangle;
                DrawLines(g, va, train.Points);
                foreach (TimeTablePlugin.ttPoint item in train.TimeTablePoints)
                {
                    // printInfo selects the layout: 1 is arrival, track and departure; 2 is
                    // arrival and track; 3 is track and departure; 4 is a single "+departure" box;
                    // 5 is arrival and track; 6 is departure only. Stop types without a case leave
                    // it at 0, so nothing is drawn. Passing points use 3 at Full and Medium
                    // stations, 6 at Small ones and 4 elsewhere.
                    int printInfo = 0;
                    switch (item.StopType)
                    {
                        case TimeTablePlugin.TTPointStopType.NormalStop:
                            // The arrival box uses brush yellow, the track box fuchsia and the
                            // departure box fuchsia1. Each stop type resets all three with alpha
                            // 200.
                            yellow.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia1.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia.Color = Color.FromArgb(200, Color.SlateGray);
                            printInfo = 1;
                            break;
                        case TimeTablePlugin.TTPointStopType.LongStopArrival:
                            yellow.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia1.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia.Color = Color.FromArgb(200, Color.SlateGray);
                            printInfo = 2;
                            break;
                        case TimeTablePlugin.TTPointStopType.RunThrough:
                            yellow.Color = Color.FromArgb(200, Color.Teal);
                            fuchsia1.Color = Color.FromArgb(200, Color.Teal);
                            fuchsia.Color = Color.FromArgb(200, Color.SlateGray);
                            if (item.StationType == LocationsClass.StationType.Full || item.StationType == LocationsClass.StationType.Medium)
                            {
                                printInfo = 3;
                            }
                            else if (item.StationType == LocationsClass.StationType.Small)
                            {
                                printInfo = 6;
                            }
                            else
                            {
                                printInfo = 4;
                            }
                            break;
                        case TimeTablePlugin.TTPointStopType.LongStopDeparture:
                            yellow.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia1.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia.Color = Color.FromArgb(200, Color.SlateGray);
                            printInfo = 3;
                            break;
                        case TimeTablePlugin.TTPointStopType.StartsHere:
                            yellow.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia1.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia.Color = Color.FromArgb(200, Color.SlateGray);
                            printInfo = 3;
                            break;
                        case TimeTablePlugin.TTPointStopType.ShortStop:
                            yellow.Color = Color.FromArgb(200, Color.Teal);
                            fuchsia1.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia.Color = Color.FromArgb(200, Color.SlateGray);
                            printInfo = 4;
                            break;
                        case TimeTablePlugin.TTPointStopType.EndsHere:
                            yellow.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia1.Color = Color.FromArgb(200, Color.Teal);
                            fuchsia.Color = Color.FromArgb(200, Color.SlateGray);
                            printInfo = 5;
                            break;
                        case TimeTablePlugin.TTPointStopType.ExecutesMovementOrders:
                            yellow.Color = Color.FromArgb(200, Color.IndianRed);
                            fuchsia1.Color = Color.FromArgb(200, Color.Teal);
                            fuchsia.Color = Color.FromArgb(200, Color.SlateGray);
                            printInfo = 5;
                            break;

                    }
                    int x = item.X;
                    int y = item.Y;
                    // Box sizes come from sample strings in the small font, so every box of one
                    // kind has the same size whatever its text: a time box fits "00:00", the
                    // passing box "+00:00", and the track box a four-character sample.
                    SizeF timeString = g.MeasureString("00:00", font);
                    int timeStringW = (int)timeString.Width + 0;
                    SizeF departString = g.MeasureString("+00:00", font);
                    int departStringW = (int)departString.Width + 0;
                    SizeF intString = g.MeasureString("202a", font);
                    int intStringW = (int)intString.Width + 0;
                    int somethingInMiddle = 2;

                    Point arrivePoint = new Point();
                    Point intPoint = new Point();
                    Point departPoint = new Point();
                    // For left-running trains the boxes end 2 px left of the point; for
                    // right-running trains they start 2 px to its right. Either way, the
                    // left-to-right order is arrival, track, departure. For example, going left
                    // with x = 400, time width 30, track width 25 and layout 1, the departure box
                    // is at 368, the track box at 343 and the arrival box at 313.
                    if (train.Direction == Direction.Left)
                    {
                        switch (printInfo)
                        {
                            case 1:
                                departPoint = new Point(x - timeStringW - somethingInMiddle, y);
                                intPoint = new Point(departPoint.X - intStringW, y);
                                arrivePoint = new Point(intPoint.X - timeStringW, y);

                                break;
                            case 2:
                                intPoint = new Point(x - intStringW - somethingInMiddle, y);
                                arrivePoint = new Point(intPoint.X - timeStringW, y);
                                break;
                            case 3:
                                departPoint = new Point(x - timeStringW - somethingInMiddle, y);
                                intPoint = new Point(departPoint.X - intStringW, y);
                                break;
                            case 4:
                                departPoint = new Point(x - departStringW - somethingInMiddle, y);
                                break;
                            case 5:
                                departPoint = new Point(x - timeStringW - somethingInMiddle, y);
                                intPoint = new Point(departPoint.X - intStringW, y);
                                arrivePoint = new Point(intPoint.X - timeStringW, y);
                                break;
                            case 6:
                                departPoint = new Point(x - timeStringW - somethingInMiddle, y);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        switch (printInfo)
                        {
                            case 1:
                                arrivePoint = new Point(x + somethingInMiddle, y);
                                intPoint = new Point(arrivePoint.X + timeStringW, y);
                                departPoint = new Point(intPoint.X + intStringW, y);
                                break;
                            case 2:
                                arrivePoint = new Point(x + somethingInMiddle, y);
                                intPoint = new Point(arrivePoint.X + timeStringW, y);
                                break;
                            case 3:
                                intPoint = new Point(x + somethingInMiddle, y);
                                departPoint = new Point(intPoint.X + intStringW, y);
                                break;
                            case 4:
                                departPoint = new Point(x + somethingInMiddle, y);
                                break;
                            case 5:
                                arrivePoint = new Point(x + somethingInMiddle, y);
                                intPoint = new Point(arrivePoint.X + timeStringW, y);
                                departPoint = new Point(intPoint.X + intStringW, y);
                                break;
                            case 6:
                                departPoint = new Point(x + somethingInMiddle, y);
                                break;
                            default:
                                break;
                        }
                    }
                    // The track info is centred in its box, shifted by half the box width less
                    // half the text width.
                    SizeF pos = g.MeasureString(item.TrackUIInfo, font);
                    int halfTextWidth = (int)(Math.Round(pos.Width / 2));
                    Point tmp = new Point(intPoint.X, intPoint.Y);
                    tmp.Offset(intStringW / 2 - halfTextWidth, 0);
                    switch (printInfo)
                    {
                        case 1:
                            g.FillRectangle(yellow, new RectangleF(arrivePoint, timeString));
                            g.FillRectangle(fuchsia, new RectangleF(intPoint, intString));
                            g.FillRectangle(fuchsia1, new RectangleF(departPoint, timeString));
                            g.DrawString(item.ArrivalString, font, white, arrivePoint);
                            g.DrawString(item.TrackUIInfo, font, white, tmp);
                            g.DrawString(item.DepartureString, font, white, departPoint);
                            break;
                        case 2:
                            g.FillRectangle(yellow, new RectangleF(arrivePoint, timeString));
                            g.FillRectangle(fuchsia, new RectangleF(intPoint, intString));
                            g.DrawString(item.ArrivalString, font, white, arrivePoint);
                            g.DrawString(item.TrackUIInfo, font, white, tmp);
                            break;
                        case 3:
                            g.FillRectangle(fuchsia, new RectangleF(intPoint, intString));
                            g.FillRectangle(fuchsia1, new RectangleF(departPoint, timeString));
                            g.DrawString(item.TrackUIInfo, font, white, tmp);
                            g.DrawString(item.DepartureString, font, white, departPoint);
                            break;
                        case 4:
                            g.FillRectangle(fuchsia1, new RectangleF(departPoint, departString));
                            g.DrawString("+" + item.DepartureString, font, white, departPoint);
                            break;
                        case 5:
                            g.FillRectangle(yellow, new RectangleF(arrivePoint, timeString));
                            g.FillRectangle(fuchsia, new RectangleF(intPoint, intString));
                            g.DrawString(item.ArrivalString, font, white, arrivePoint);
                            g.DrawString(item.TrackUIInfo, font, white, tmp);
                            break;
                        case 6:
                            g.FillRectangle(fuchsia1, new RectangleF(departPoint, timeString));
                            g.DrawString(item.DepartureString, font, white, departPoint);
                            break;

                        default:
                            break;
                    }

                }
                // A renumbering at a station on this line shows as ">" plus the new number, below
                // train.Last by the tag height plus 5 px.
                if (!String.IsNullOrEmpty(train.GoingOverIn))
                {
                    g.DrawString(">" + train.GoingOverIn, f, b, train.Last.X, train.Last.Y + train.Rect.Height + 5);
                }
            }
        }
        /// <summary>
        /// Appends to trains every running consist with at least one platform stop, skipping IDs
        /// already in the list. Then it adds each schedule reference entry that runs on today's
        /// weekday, stops at one of this line's locations and has no running consist. Finally it
        /// adds each Extra entry of schedule.Table under the same station and consist checks,
        /// without the weekday test. Scheduled entries are checked against running consists only,
        /// not against entries added before them.
        /// </summary>
        public void GetCurrentTrains(RenviRen.Simulation.Sim simulation, List<TimeTableItem> trains)
        {
            foreach (Consist train in simulation.consistList)
            {
                bool add = true;
                foreach (TimeTableItem trainres in trains)
                {
                    if (trainres.Train_ID == train.ID)
                    {
                        add = false;
                        break;
                    }
                }
                if (add)
                {
                    var item = new TimeTableItem(train);
                    if (item.PlatformStops.Count > 0)
                    {
                        trains.Add(item);
                    }
                }
            }

            foreach (var item in simulation.schedule.reference)
            {
                if (!this.isItInTheListAlready(item.Train_ID))
                {
                    if (simulation.schedule.RunsThisDay(item, DateHelper.GetDayOfWeek(simulation.timer.Now)))
                    {
                        if (this.HasStation(item.PlatformStops))
                        {
                            trains.Add(item);
                        }
                    }
                }
            }

            foreach (TimeTableItem item in simulation.schedule.Table)
            {
                if (item.Extra)
                {
                    if (!this.isItInTheListAlready(item.Train_ID))
                    {
                        if (this.HasStation(item.PlatformStops))
                        {
                            trains.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the Simulation property's running consists, not the list being built, so a
        /// running train is always taken from its consist.
        /// </summary>
        private bool isItInTheListAlready(string trainID)
        {
            bool result = false;
            foreach (Consist item in Simulation.consistList)
            {
                if (item.ID == trainID)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the index in TimeTableLocations of the first location owning a track with the
        /// same description as the one trackname resolves to. Returns -1 when the name doesn't
        /// resolve or no location owns the track.
        /// </summary>
        private int FindSpawnTrack(string trackname, Sim simulation)
        {
            int i = 0;
            foreach (LocationsClass.Location l in this.TimeTableLocations)
            {
                foreach (Track t in l.Tracks)
                {
                    var ResultingTrack = simulation.TrackByDescription(trackname);
                    if (ResultingTrack != null)
                    {
                        if (t.Description == ResultingTrack.Description)
                        {
                            return i;
                        }
                    }
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Same search for a running consist, using the entry point of the first schedule reference
        /// entry with its ID that runs today. spawningtime takes that entry's expected time as soon
        /// as the entry is found, even when no location matches. Without such an entry it is left
        /// untouched and -1 is returned.
        /// </summary>
        private int FindSpawnTrack(Consist train, Sim simulation, ref DateTime spawningtime)
        {
            string trackname = "";
            TimeTableItem nextTrain = null;
            foreach (var item in simulation.schedule.reference)
            {
                if (item.Train_ID == train.ID && simulation.schedule.RunsThisDay(item, Common.Helpers.DateHelper.GetDayOfWeek(simulation.timer.Now)))
                {
                    nextTrain = item;
                    break;
                }
            }

            if (nextTrain != null)
            {
                trackname = nextTrain.EntryPoint;
                spawningtime = nextTrain.ExpectedTime;
                int i = 0;
                foreach (LocationsClass.Location l in this.TimeTableLocations)
                {
                    foreach (Track t in l.Tracks)
                    {
                        var ResultingTrack = simulation.TrackByDescription(trackname);
                        if (ResultingTrack != null)
                        {
                            if (t.Description == ResultingTrack.Description)
                            {
                                return i;
                            }
                        }
                    }
                    i++;
                }
            }
            return -1;
        }

       

        /// <summary>
        /// Applies the Quality preset to a Graphics before drawing; every render path calls this. A
        /// value outside the three cases leaves the Graphics settings unchanged.
        /// </summary>
        private void SetQualityProperties(Graphics g)
        {
            switch (this.Quality)
            {
                case DrawQuality.Normal:
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    break;
                case DrawQuality.High:
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    break;
                case DrawQuality.Low:
                    g.SmoothingMode = SmoothingMode.None;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                    break;
            }
        }

        /// <summary>
        /// Only when the Delays setting is on, replaces correctedstops with a new list. Every
        /// unvisited stop is shifted by delayInMinutes through AddMinutesSafe, moving only the
        /// times its stop type has; 7 minutes late turns 10:02/10:04 into 10:09/10:11. A visited
        /// stop takes the consist's actual stop at the same index i when a consist with recorded
        /// stops is given, so PlatformStopsActual must line up with the stop list. Otherwise the
        /// item built from the stop is used unchanged.
        /// </summary>
        public void AddDelaysForShow(ref PlatformItemList correctedstops, int delayInMinutes, Consist consist)
        {
            if (this.DrawSettings.Delays)
            {
                PlatformItemList tempList = new PlatformItemList();
                for (int i = 0; i < correctedstops.Count; i++)
                {
                    PlatformItem p = correctedstops[i];
                    PlatformItem newP = new PlatformItem(p);

                    if (!p.Visited)
                    {
                        #region if stop hasn't been reached
                        switch (p.StopType)
                        {
                            case PlatformItem.PlatformStopType.ArriveDepart:
                                newP.Arrive = p.Arrive.AddMinutesSafe(delayInMinutes);
                                newP.Depart = p.Depart.AddMinutesSafe(delayInMinutes);
                                break;
                            case PlatformItem.PlatformStopType.ArriveOnly:
                                newP.Arrive = p.Arrive.AddMinutesSafe(delayInMinutes);
                                break;
                            case PlatformItem.PlatformStopType.DepartOnly:
                                newP.Depart = p.Depart.AddMinutesSafe(delayInMinutes);
                                break;
                            default:
                                break;
                        }
                        tempList.Add(newP);
                        #endregion
                    }
                    else
                    {
                        #region if train has visited that stop
                        if (consist != null && consist.PlatformStopsActual.Count > 0)
                        {
                            newP = consist.PlatformStopsActual[i];
                        }
                        tempList.Add(newP);
                        #endregion
                    }
                }

                correctedstops = tempList;
            }
        }

        /// <summary>
        /// Drops points outside the square from -1000 to 3999 on both axes, since times far outside
        /// the window map to very large or negative coordinates. At least two points must remain to
        /// draw a line. Dropping a middle point joins its neighbours directly.
        /// </summary>
        private void DrawLines(Graphics g, Pen pen, List<Point> p)
        {
            if (p.Count > 1)
            {
                List<Point> maxLimitedList = new List<Point>();
                Rectangle regionMax = new Rectangle(-1000, -1000, 5000, 5000);
                foreach (var item in p)
                {
                    if (regionMax.Contains(item))
                    {
                        maxLimitedList.Add(item);
                    }
                }
                if (maxLimitedList.Count > 1)
                {
                    g.DrawLines(pen, maxLimitedList.ToArray());
                }
            }
        }
        /// <summary>
        /// True when any stop names a station equal to a location's Name on this line, compared
        /// exactly and case-sensitively.
        /// </summary>
        private bool HasStation(PlatformItemList platformItemList)
        {
            bool result = false;

            foreach (LocationsClass.Location l in this.TimeTableLocations)
            {
                foreach (PlatformItem pi in platformItemList)
                {
                    if (l.Name == pi.Platform.Station)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sends the graph to the printer chosen in settings; the print events then produce the 24
        /// hourly pages.
        /// </summary>
        internal void Print(PrinterSettings settings)
        {
            printDoc.PrinterSettings = settings;
            printDoc.Print();
        }

        private RailwayLine.Settings drawSettings;

        /// <summary>
        /// Created on first read with every switch off, so drawing works before settings are
        /// assigned. Assigning null makes the next read create fresh defaults.
        /// </summary>
        public RailwayLine.Settings DrawSettings
        {
            get
            {
                return this.drawSettings ?? (this.drawSettings = new RailwayLine.Settings());
            }
            set
            {
                this.drawSettings = value;
            }
        }
        /// <summary>
        /// Draws one page in black on white. ConfigSize takes margins of 10% of the page width and
        /// 15% of its height, and DrawBase then resets MarginTop to the label height plus 3. The
        /// whole graph is shifted down by marginFactor of the page height; with 0.05 on an 850 ×
        /// 1100 page, the content rectangle starts at (42, 55) and measures 765 × 990. The
        /// transform is reset before the header and footer so they use page coordinates.
        /// </summary>
        private void Print(Graphics g, Size sz, float marginFactor, Sim Simulation, System.DateTime StartTime, System.DateTime EndTime)
        {
            Color cMain = Color.FromArgb(0, 0, 0);
            Color cBack = Color.FromArgb(0, 0, 0);
            Color cHeader = Color.FromArgb(0, 0, 0);
            Color HourColor = Color.Black;
            Size szMargins = this.ConfigMargins(sz, marginFactor);
            Rectangle rectf = new Rectangle(new Point((int)(sz.Width * marginFactor), (int)(sz.Height * marginFactor)), szMargins);

            using (Pen p = new Pen(cMain))
            using (SolidBrush b = new SolidBrush(Color.White))
            using (Font f = new Font(FontFamily.GenericSansSerif, 12F))
            using (Font f2 = new Font(FontFamily.GenericSansSerif, 10F))
            using (Font f3 = new Font(FontFamily.GenericSansSerif, 15F))
            using (Font f4 = new Font(FontFamily.GenericSansSerif, 12F))
            {
                SetQualityProperties(g);

                this.ConfigSize(sz.Width, sz);
                Matrix m = g.Transform;
                m.Translate(0, (int)(sz.Height * marginFactor));
                g.Transform = m;
                // The time argument only feeds the current-time label, which Print mode doesn't
                // draw.
                DrawBase(RenderType.Print, g, Simulation, System.DateTime.Now, sz, rectf, EndTime - StartTime, cMain, cBack, cHeader, HourColor, p, b, f, f2, f3, f4, EndTime, StartTime);
                // PrintTrains relies on the numberOfMinutes and MarginTop that DrawBase just set,
                // so these two calls must stay in this order.
                PrintTrains(g, sz, Simulation, StartTime, EndTime);
                m = g.Transform;
                m.Reset();
                g.Transform = m;
                DrawHeader(g, this.FriendlyName + "   " + StartTime.ToString("HH:mm") + " - " + EndTime.ToString("HH:mm"));
                DrawFooter(g, rectf);
            }
        }

        private void DrawFooter(Graphics g, Rectangle rectf)
        {
            using (Font footer = new Font(FontFamily.GenericSansSerif, 10F))
            using (SolidBrush footerBrush = new SolidBrush(Color.DarkGray))
            {
                SizeF szF = g.MeasureString("Ag", footer);
                g.DrawString(Application.ProductName, footer, footerBrush, new PointF(this.MarginLeft, (rectf.Bottom - szF.Height * 3)));
                g.DrawString("Copyright 2010 Northwind Transit Advisors Inc.", footer, footerBrush, new PointF(this.MarginLeft, (rectf.Bottom - szF.Height * 2)));
                g.DrawString("NOT TO BE USED FOR REAL DISPATCHING PURPOSES", footer, footerBrush, new PointF(this.MarginLeft, (rectf.Bottom - szF.Height)));
            }

        }

        /// <summary>
        /// Shows the line's name and the page's hour range at y = 25 in page coordinates.
        /// </summary>
        private void DrawHeader(Graphics g, string text)
        {
            using (Font height = new Font(FontFamily.GenericSansSerif, 12F))
            using (SolidBrush footerBrush = new SolidBrush(Color.DarkGray))
            {
                g.DrawString(text, height, footerBrush, new PointF(this.MarginLeft, 25));
            }
        }
        /// <summary>
        /// Returns the size left after removing marginFactor from each side; with 0.05 the page
        /// shrinks to 90% in both directions.
        /// </summary>
        private Size ConfigMargins(Size sz, float marginFactor)
        {
            float factor = 1 - (marginFactor * 2);
            return new Size((int)(sz.Width * factor), (int)(sz.Height * factor));
        }
        /// <summary>
        /// Print variant of ConfigSize: the side margins are 10% of the page width, the top and
        /// bottom 15% of its height, and columns are placed as on screen. An 850 px wide page gives
        /// side margins of 85, leaving 680 px for the percentages.
        /// </summary>
        public void ConfigSize(int bmpWidth, Size pageSize)
        {
            int startMarginWidth = (int)(pageSize.Width * 0.1f);
            int startMarginHeight = (int)(pageSize.Height * 0.15f);
            this.MarginLeft = startMarginWidth;
            this.MarginRight = startMarginWidth;
            this.MarginBottom = startMarginHeight;
            this.MarginTop = startMarginHeight;

            if (this.TimeTableLocations.Count == 2)
            {
                this.MostLeft().x = this.MarginLeft;
                this.MostRight().x = bmpWidth - this.MarginRight;
            }
            else if (this.TimeTableLocations.Count > 2)
            {
                this.MostLeft().x = this.MarginLeft;
                for (int i = 1; i < this.TimeTableLocations.Count; i++)
                {
                    int left = bmpWidth - this.MarginRight - this.MarginLeft;
                    left *= this.TimeTableLocations[i].xPercentage;
                    left /= 100;
                    this.TimeTableLocations[i].x = this.MarginLeft + left;
                }
                this.MostRight().x = bmpWidth - this.MarginRight;
            }

            for (int i = 0; i < this.TimeTableLocations.Count; i++)
            {
                if (i < this.TimeTableLocations.Count - 1)
                {
                    this.TimeTableLocations[i].xRight = this.TimeTableLocations[i + 1].x;
                }
                if (i > 0)
                {
                    this.TimeTableLocations[i].xLeft = this.TimeTableLocations[i - 1].x;
                }
            }
        }

        /// <summary>
        /// Print counterpart of DrawTrains: it gathers trains the same way, draws them with grey
        /// and black pens and no active train, and clips to the inner area. It also rebuilds
        /// AllDrawnTrainsOnLine, so after printing the hit tests see the last printed page until
        /// the screen is redrawn.
        /// </summary>
        internal void PrintTrains(Graphics g, Size sz, Sim simulation, System.DateTime StartTime, System.DateTime EndTime)
        {
            List<TimeTableItem> trains = new List<TimeTableItem>();
            AllDrawnTrainsOnLine = new List<TimeTablePlugin.DrawnTrains>();

            int height = sz.Height - this.MarginTop - this.MarginBottom;
            Size szInner = new Size(sz.Width, height);
            Rectangle rect = new Rectangle(new Point(0, this.MarginTop), szInner);

            using (Font f = new Font(FontFamily.GenericSansSerif, 10.0f, FontStyle.Bold))
            using (SolidBrush b = new SolidBrush(Color.White))
            using (SolidBrush bg = new SolidBrush(Color.FromArgb(172, 172, 172)))
            using (Pen FreightTrain = new Pen(Color.YellowGreen))
            using (Pen Diesel = new Pen(Color.FromArgb(40, 40, 40)))
            using (Pen WrittenOrder = new Pen(Color.FromArgb(150, 150, 150)))
            using (Pen Delayed = new Pen(Color.FromArgb(78, 78, 78)))
            using (Pen Engineering = new Pen(Color.FromArgb(96, 96, 96)))
            using (Pen Extra = new Pen(Color.FromArgb(68, 68, 68)))
            using (Pen RedColor = new Pen(Color.FromArgb(68, 68, 68)))
            using (Pen v = new Pen(Color.Black))
            using (Pen va = new Pen(Color.Black))
            {
                SetQualityProperties(g);
                g.Clip = new Region(new Rectangle(this.MarginLeft, this.MarginTop, sz.Width - MarginLeft - MarginRight, sz.Height - this.MarginTop - this.MarginBottom));
                v.Width = 1;
                va.Width = 3;
                this.GetCurrentTrains(simulation, trains);
                DrawTrains(RenderType.Print, g, sz, rect, simulation, StartTime, EndTime, trains, string.Empty, f, b, bg, FreightTrain, Diesel, WrittenOrder, Delayed, Engineering, Extra, v, va);
            }
        }
    }
}
