/*
 * Holds the data that describes one simulation scenario: start time, description, language, panel
 * position, file paths, texts and a custom timetable. Each value sits in a protected field behind
 * a property. Some properties are read-only from outside, so only this class or a subclass can
 * change those values.
 */
using System;
using RenviRen.Infrastructure;

namespace RenviRen.Simulation.Scenarios
{
    /// <summary>
    /// Describes a scenario for the simulation.
    /// </summary>
    public class Scenario
    {
        protected string mainText;
        /// <summary>
        /// Valid starts true, and only this class or a derived one can change it, through this
        /// setter or the protected field.
        /// </summary>
        public bool Valid
        {
            get { return valid; }
            protected set { valid = value; }
        }

        /// <summary>
        /// No code in this class assigns these fields. Unless a subclass does, the strings stay
        /// null, startDateTime stays DateTime.MinValue and panelPosition stays 0.
        /// </summary>
        protected DateTime startDateTime;
        protected string description;
        protected string languageID;
        protected int panelPosition;

        protected string path;
        protected string contentsPath;
        protected string shortText;
        protected bool valid = true;
        /// <summary>
        /// This field starts as a non-null string, so CustomTimeTable returns no null unless a
        /// subclass assigns one.
        /// </summary>
        protected string customTimeTable = "";
        public string MainText
        {
            get { return mainText; }
            set { mainText = value; }
        }

        public DateTime StartDateTime
        {
            get { return startDateTime; }
        }
        public string Description
        {
            get { return description; }
        }
        /// <summary>
        /// This property is protected, so only subclasses can read the language identifier.
        /// </summary>
        protected String LanguageID
        {
            get { return languageID; }
        }
        public Int32 PanelPosition
        {
            get { return panelPosition; }
        }

        /// <summary>
        /// This is a scenario path.
        /// </summary>
        public String Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// This is a path to a file which contains contents for this scenario.
        /// </summary>
        public String ContentsPath
        {
            get { return contentsPath; }
            set { contentsPath = value; }
        }

        public String ShortText
        {
            get { return shortText; }
            set { shortText = value; }
        }

        public String CustomTimeTable
        {
            get { return customTimeTable; }
        }

    }
}
