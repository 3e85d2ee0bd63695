using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using RenviRen.Infrastructure;

namespace RenviRen.Vehicles
{
    /// <summary>
    /// This class is to hold a list of incremeental step from current train station to all observed signals
    /// In other words, a list a signal to next profile item
    /// Use to render the split screen (how fast you can go until the next signal you observed?)
    /// </summary>
    public class TrackProfile
    {
        /// <summary>
        /// Kept in ascending Distance order by Add; Render and the FindPosition search both rely on
        /// that order. Index 0 is always the train front at distance 0.
        /// </summary>
        List<ProfileItem> profile;
        bool above = true;
        /// <summary>
        /// Metres spanned by the drawing width; ScaleX divides the usable width by this.
        /// </summary>
        private float horzScale = 1500;
        public float HorzScale
        {
            get { return horzScale; }
            set { horzScale = value; }
        }
        /// <summary>
        /// Speed spanned by the drawing height; ScaleY divides the height by this.
        /// </summary>
        private float vertScale = 150;
        public float VertScale
        {
            get { return vertScale; }
            set { vertScale = value; }
        }
        
        /// <summary>
        /// Starts with the train front at distance 0 and speed 0, so Render never sees an empty
        /// list.
        /// </summary>
        public TrackProfile() 
        {
            profile = new List<ProfileItem>();
            profile.Add(new ProfileItem(0, 0, "FrontOfTrain"));

            // Marker for the current speed: a 10 by 6 pixel triangle pointing right, with its tip
            // at y = 3.
            trianglePoints = new Point[3];
            trianglePoints[0] = new Point(0, 0);
            trianglePoints[1] = new Point(0, 6);
            trianglePoints[2] = new Point(10, 3);
        }

        /// <summary>
        /// Pixels per metre. Example: width 1520 and HorzScale 1500 give (1520 - 20) / 1500 = 1
        /// pixel per metre.
        /// </summary>
        private double ScaleX(int Width)
        {
            //meter to pixel
            //allow 10 pixel horizontal
            if (profile.Count == 1) { return 1;  }

            double converter = (Width - 20d) / HorzScale; 
            return converter; 
        }

        /// <summary>
        /// Pixels per speed unit. Example: height 150 and VertScale 150 give 1 pixel per unit.
        /// </summary>
        private double ScaleY(int Height)
        {
            //m/s to pixel
            //allow 10 pixel vertical
            if (profile.Count == 1)
            { return 1; }


            double converter = Height / (double)VertScale; 
            return converter; 
        }
        public ProfileItem this[int index]
        {
            get { return profile[index]; }
        }

        public int Count
        {
            get { return profile.Count; }
        }

        /// <summary>
        /// This method is to clear the profile, except the first one should be the train itself, not train station
        /// </summary>
        /// <param name="speed">ms from the vehicle</param>
        public void Clear(double speed)
        {
            // Every item is removed, including the old front entry, and a new front is added at
            // the given speed so index 0 is still the train.
            profile.Clear();
            profile.Add(new ProfileItem(0, speed, "FrontOfTrain"));
        }

        /// <summary>
        /// Negative distances are ignored. A name already in the list is only updated in place, and
        /// only when its position matches and the new speed is not higher.
        /// </summary>
        public void Add(double distance, double speed, string name)
        {
            //must add positive distance (infront of the vehicle, not behind)
            if (distance >= 0)
            {
                //search and see if there is any same position as this one
                FindPosition seachPosition = new FindPosition(distance);
                FindName seachName = new FindName(name);

                // FindIndex returns the first item at or beyond distance. Because the list is
                // sorted, that is the insert point that keeps it sorted.
                int index = profile.FindIndex(seachPosition.Match);
                bool isNameInList = (profile.FindIndex(seachName.Match) == -1) ? false : true;

                if (!isNameInList)
                {
                    if (index >= 0)
                    {
                        //found the match, insert at its position
                        //check if there is any item after exactly the same position, replace if the speed is lower
                        if (profile.Count > index)
                        {
                            // When an item already sits at exactly this distance, the lower speed
                            // wins. Otherwise the new item goes in front of the existing one.
                            if (profile[index].Distance == distance)
                            {
                                if (speed < profile[index].Speed)
                                {
                                    profile[index].Speed = speed;
                                    profile[index].Name = name;
                                    profile[index].Distance = distance;
                                }
                                else
                                { profile.Insert(index, new ProfileItem(distance, speed, name)); }
                            }
                            else
                            {
                                profile.Insert(index, new ProfileItem(distance, speed, name));
                            }
                        }
                        else
                        { profile.Insert(index, new ProfileItem(distance, speed, name)); }
                    }
                    else //no match, add to the end
                    { profile.Insert(profile.Count, new ProfileItem(distance, speed, name)); }
                }
                else if (index >= 0 && Math.Abs(profile[index].Distance.CompareTo(distance)) < 1 && profile[index].Speed >= speed)
                {
                    profile.RemoveAt(index);
                    profile.Insert(index, new ProfileItem(distance, speed, name));
                }
            }
        }

        /// <summary>
        /// This method is to add a new profile, then render out in a graphic
        /// </summary>
        /// <param name="distance">there distance between the Vehicle and the profile</param>
        /// <param name="speed">the limitation sepeed allowed for this profile</param>
        /// <param name="name">label</param>
        public void Add(double distance, int speed, string name, object signalObs)
        {
            try
            {
                //must add positive distance (infront of the vehicle, not behind)
                if (distance >= 0)
                {
                    //search and see if there is any same position as this one
                    FindPosition seachPosition = new FindPosition(distance);
                    FindName seachName = new FindName(name);

                    int index = profile.FindIndex(seachPosition.Match);
                    bool isNameInList = (profile.FindIndex(seachName.Match) == -1) ? false : true;

                    if (!isNameInList)
                    {
                        if (index >= 0)
                        {
                            //found the match, insert at its position
                            //check if there is any item after exactly the same position, replace if the speed is lower
                            if (profile.Count > index)
                            {
                                if (profile[index].Distance == distance)
                                {
                                    if (speed < profile[index].Speed)
                                    {
                                        profile[index].Speed = speed;
                                        profile[index].Name = name;
                                        profile[index].Distance = distance;
                                        profile[index].Observed = signalObs;
                                    }
                                    else
                                    { profile.Insert(index, new ProfileItem(distance, speed, name, signalObs)); }
                                }
                                else
                                {
                                    profile.Insert(index, new ProfileItem(distance, speed, name, signalObs));
                                }
                            }
                            else
                            { profile.Insert(index, new ProfileItem(distance, speed, name, signalObs)); }
                        }
                        else //no match, add to the end
                        { profile.Insert(profile.Count, new ProfileItem(distance, speed, name, signalObs)); }
                    }
                    else if (Math.Abs(profile[index].Distance.CompareTo(distance)) < 1 && profile[index].Speed >= speed)
                    {
                        profile.RemoveAt(index);
                        profile.Insert(index, new ProfileItem(distance, speed, name, signalObs));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// This method is to render out in a graphic
        /// </summary>
        /// <param name="canvas"></param>
        public void Render(PictureBox canvas, int currentSpeed)
        {
            // The font is 10 pixels. Labels are lifted 15 pixels or dropped 10, switching each
            // time, so neighbouring labels don't overlap.
            Font f = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular, GraphicsUnit.Pixel);
            above = true;

            // The bitmap is made only once, at the canvas size at that time. A later resize of the
            // canvas does not enlarge it.
            if (canvas.Image == null)
            {
                canvas.Image = new Bitmap(canvas.Width, canvas.Height);
            }
            Graphics bmpGrf = Graphics.FromImage(canvas.Image);
            bmpGrf.Clear(Color.White);

            bmpGrf.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
           
            for (int i = 0; i < profile.Count; i++)
            {
                // With only the train front, only its marker and label are drawn, at x = 0.
                if (profile.Count == 1)
                {
                    Point startPoint = ScalePoint(0, profile[i].Speed, canvas.Width, canvas.Height);
                    bmpGrf.DrawRectangle(Pens.Black, new Rectangle(startPoint.X - 2, startPoint.Y - 2, 4, 4));

                    SizeF strSize = bmpGrf.MeasureString(profile[i].Name, f);
                    startPoint.Offset((int)strSize.Width * -1, (above == true) ? -15 : 10);
                    above = !above;
                    bmpGrf.DrawString(profile[i].Name, f, new SolidBrush(Color.Black), startPoint);
                }
                else if (i < profile.Count - 1)
                {
                    // When speed drops or stays the same, the line holds the current speed up to
                    // the next item, then steps down. When speed rises, it steps up at the current
                    // item first. Either way the higher limit is kept only over the stretch before
                    // the change.
                    if (profile[i].Speed >= profile[i + 1].Speed)
                    {
                        Point startPoint = ScalePoint(profile[i].Distance, profile[i].Speed, canvas.Width, canvas.Height);
                        Point middlePoint = ScalePoint(profile[i + 1].Distance, profile[i].Speed, canvas.Width, canvas.Height);
                        Point endPoint = ScalePoint(profile[i + 1].Distance, profile[i + 1].Speed, canvas.Width, canvas.Height);

                        bmpGrf.DrawLine(Pens.Black, startPoint, middlePoint);
                        bmpGrf.DrawLine(Pens.Black, middlePoint, endPoint);
                        bmpGrf.DrawRectangle(Pens.Black, new Rectangle(endPoint.X - 2, endPoint.Y - 2, 4, 4));

                        // don't draw the name of the last track
                        SizeF strSize = bmpGrf.MeasureString(profile[i + 1].Name, f);
                        endPoint.Offset((int)strSize.Width * -1, (above == true) ? -15 : 10);

                        // The label of the last item is left out here. The final branch draws it,
                        // so it is not drawn twice.
                        if (i < profile.Count - 2)
                        {
                            bmpGrf.DrawString(profile[i + 1].Name, f, new SolidBrush(Color.Black), endPoint);
                        }
                    }
                    else
                    {
                        Point startPoint = ScalePoint(profile[i].Distance, profile[i].Speed, canvas.Width, canvas.Height);
                        Point middlePoint = ScalePoint(profile[i].Distance, profile[i + 1].Speed, canvas.Width, canvas.Height);
                        Point endPoint = ScalePoint(profile[i + 1].Distance, profile[i + 1].Speed, canvas.Width, canvas.Height);

                        bmpGrf.DrawLine(Pens.Black, startPoint, middlePoint);
                        bmpGrf.DrawLine(Pens.Black, middlePoint, endPoint);
                        bmpGrf.DrawRectangle(Pens.Black, new Rectangle(endPoint.X - 2, endPoint.Y - 2, 4, 4));

                        SizeF strSize = bmpGrf.MeasureString(profile[i + 1].Name, f);
                        endPoint.Offset((int)strSize.Width * -1, (above == true) ? -15 : 10);
                        if (i < profile.Count - 2)
                        {
                            bmpGrf.DrawString(profile[i + 1].Name, f, new SolidBrush(Color.Black), endPoint);
                        }
                    }

                    above = !above;
                }
                else //this is last profile
                {
                    // The last item is drawn as a vertical step from the previous speed down or up
                    // to its own speed.
                    Point startPoint = ScalePoint(profile[i].Distance, profile[i - 1].Speed, canvas.Width, canvas.Height);
                    Point middlePoint = ScalePoint(profile[i].Distance, profile[i].Speed, canvas.Width, canvas.Height);

                    bmpGrf.DrawLine(Pens.Black, startPoint, middlePoint);
                    bmpGrf.DrawRectangle(Pens.Black, new Rectangle(middlePoint.X - 2, middlePoint.Y - 2, 4, 4));

                    SizeF strSize = bmpGrf.MeasureString(profile[i].Name, f);
                    middlePoint.Offset((int)strSize.Width * -1, (above == true) ? -15 : 10);
                    bmpGrf.DrawString(profile[i].Name, f, new SolidBrush(Color.Black), middlePoint);

                    above = !above;
                }
            }
            
            //ScaleY(canvas.Height) => convert the speed to screen's height
            GraphicsPath trianglePath = new GraphicsPath();
            trianglePath.StartFigure();

            // currentSpeed is multiplied by 3.6 before scaling, while profile points are not, so
            // the triangle and the profile line use different speed units. y is measured down from
            // the bottom edge: height minus the scaled speed.
            int yOffSet = (int)(-1 * (currentSpeed * 3.6 * ScaleY(canvas.Height))) + canvas.Height;
            
            trianglePath.AddLine(Offset(trianglePoints[0], 0, yOffSet), Offset(trianglePoints[1], 0, yOffSet));
            trianglePath.AddLine(Offset(trianglePoints[1], 0, yOffSet), Offset(trianglePoints[2], 0, yOffSet));
            trianglePath.AddLine(Offset(trianglePoints[2], 0, yOffSet), Offset(trianglePoints[0], 0, yOffSet));

            trianglePath.CloseFigure();
            bmpGrf.FillPath(Brushes.Black, trianglePath);

            //clear GDI
            bmpGrf.Dispose();
            // Marks the PictureBox for repaint so the new bitmap content is shown.
            canvas.Invalidate();
        }

        /// <summary>
        /// This method is to offset the point to have a cutsom location
        /// </summary>
        /// <param name="point"></param>
        /// <param name="p"></param>
        /// <param name="p_3"></param>
        /// <returns>a new point with offset</returns>
        private Point Offset(Point point, int p, int p_3)
        {
            Point temp = new Point(point.X, point.Y);
            temp.Offset(p, p_3);
            return temp;
        }

        /// <summary>
        /// This method is to plot a scene from speed (m/s) and distance (m) to a co-ordination (pixel),
        /// zero zero (0,0) is always the bottom left corner of the screen
        /// </summary>
        /// <param name="distance">from where you are to the station(meter)</param>
        /// <param name="speed">your speed (meter/second)</param>
        /// <param name="width">your screen size (pixel)</param>
        /// <param name="height">your screen size (pixel)</param>
        /// <returns></returns>
        private Point ScalePoint(double distance, double speed, int width, int height)
        {
            int x, speedInPixel, y;

            speedInPixel = (int)(speed * ScaleY(height));
            x = (int)(distance * ScaleX(width - 20));

            y = (-1 * speedInPixel + height);
            return new Point(x, y);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (ProfileItem item in profile)
            {
                builder.Append(item.ToString());
                builder.Append("  ");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the speed of the first item whose name equals the track description, or 0 when
        /// none matches.
        /// </summary>
        internal double Track(Track aheadPeeked)
        {
            double result = 0;
            foreach (ProfileItem item in profile)
            {
                if (aheadPeeked.Description == item.Name)
                {
                    result = item.Speed;
                    break;
                }
            }
            return result;
        }

        internal bool Contains(string item)
        {
            bool result = false;
            for (int i = 0; i < profile.Count; i++)
            {
                if (item == profile[i].Name)
                { result = true; }
            }
            return result;
        }

        private Point[] trianglePoints;
    }
    /// <summary>
    /// Predicate for List.FindIndex that matches the first item at or beyond the given distance.
    /// </summary>
    public class FindPosition
    {
        private double distance;
        public FindPosition(double distance)
        {
            Distance = distance;
        }
        public double Distance
        {
            get { return distance; }
            set { distance = value; }
        }
        public Predicate<ProfileItem> Match
        {
            get
            {
                return new Predicate<ProfileItem>(IsMatch);
            }
        }
        private bool IsMatch(ProfileItem profileItem)
        {
            // The comparison is inclusive, so an item at exactly the same distance matches. Add
            // relies on this to detect an equal position.
            if (profileItem.Distance < distance)
                return false;
            else
                return true;
        }
    }
    /// <summary>
    /// Predicate that matches items by exact, case-sensitive name.
    /// </summary>
    public class FindName
    {
        private string name;
        public FindName(string name)
        {
            Name = name;
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public Predicate<ProfileItem> Match
        {
            get
            {
                return new Predicate<ProfileItem>(IsMatch);
            }
        }
        private bool IsMatch(ProfileItem profileItem)
        {
            if (profileItem.Name == Name)
                return true;
            else
                return false;
        }
    }

    public class ProfileItem
    {
        /// <summary>
        /// Not read or written anywhere in this file.
        /// </summary>
        public double maxSpeedToItem = 0;

        private double distance;

        public object Observed
        {
            get { return observed; }
            set { observed = value; }
        }

        private double speed;
        private string name;

        private object observed;
        
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public double Speed
        {
            get { return speed; }
            set { speed = value; }
        }
        public double Distance
        {
            get { return distance; }
            set { distance = value; }
        }
        public ProfileItem(double distance, double speed, string name)
        {
            Distance = distance;
            Speed = speed;
            Name = name;
        }
        public ProfileItem(double distance, double speed, string name, object observed)
        {
            Distance = distance;
            Speed = speed;
            Name = name;
            Observed = observed;
        }

        public override string ToString()
        {
            return "{" + Name + " " + Distance + " " + Speed + "}";
        }
    }
}
