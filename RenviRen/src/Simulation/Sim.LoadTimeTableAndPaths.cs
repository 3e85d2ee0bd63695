/*
 * Loads a timetable database into the simulation in a fixed sequence of stages over one shared
 * DBXFer connection: metadata check, expert-level choice, track aliases, vehicles and consists,
 * schedule, orders, helpers, stabled trains, paths, platform item templates and bridge rules.
 * Later stages rely on earlier ones, since paths and path templates attach themselves to timetable
 * items that only exist once the Schedule is built. When Loading is set, the metadata must match
 * the stored copy and the stabled-train, path-template and path stages are skipped. Path rows are
 * read into tempPath records, grouped by path id, and turned into Path objects made of PathItems.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Common.Parsing;


using RenviRen.Simulation.Scenarios;
using RenviRen.TimeTable;
using RenviRen.Plugins;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using RenviRen.Prespawning;
using RenviRen.UI;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Infrastructure.Bridges;

namespace RenviRen.Simulation {
   public partial class Sim {

      /// <summary>
      /// Runs every load stage in order over one connection; most stage failures are shown in a
      /// message box, logged, and followed by Application.Exit.
      /// </summary>
      private void LoadTimeTableFromDisk( string path, SituationScenario scenario ) {

            // Only the file name part of the path is kept, and only when the current name is not
            // the internal timetable marker, which is left unchanged.
            if (timeTableFileName != INTERNAL_TIMETABLE_FILENAME) {
                timeTableFileName = System.IO.Path.GetFileName(path);
            }

            // The connection string is the JET_OLEDB prefix followed by the database path and a
            // closing semicolon.
            string connectionString = JET_OLEDB + path + ";";

            DBXFer transfer = null;

            try {
                transfer = new DBXFer( connectionString );
            }
            catch {
               // The original exception is discarded; the message carries the full connection
               // string so the failing path can be seen.
               throw new Exception( "There was a problem connecting to the timetable, using connection string: \r\n\r\n" + connectionString );
            }

            // On a fresh load the file's metadata becomes the reference copy; when Loading is set
            // it must instead match the copy already held.
            if( !Loading ) {
               try {
                  timeTableMetaData = GetTimeTableMetaData( transfer );
               }
               catch(TimeTableException e) {
                   // Rethrown with the same message but typed as MetaTableError, whatever type the
                   // inner exception had.
                   throw new TimeTableException(e.Message, TimeTableException.Type.MetaTableError);
               }
            }
            else {
               try {
                  TimeTableMetaData metaData = GetTimeTableMetaData( transfer );
                  // IsValidTimeTable requires author, date stamp and guid to all be equal; a
                  // single difference rejects the file.
                  if( !IsValidTimeTable( timeTableMetaData, metaData ) ) {
                     throw new TimeTableException( "Metatable data does not match!", TimeTableException.Type.MetaTableError );
                  }
               }
               catch(TimeTableException e) {
                   throw new TimeTableException(e.Message, TimeTableException.Type.MetaTableError);
               }
            }



            TimetableExpertLevels = new TimetableExpertLevels(transfer, this);

            // A scenario whose settings hold ShowExpertLevelsExpert set to false suppresses the
            // expert-level dialog; a missing key leaves it allowed.
            bool override_expert = false;
            if (Scenario != null) {
                if (Scenario.Settings.ContainsKey("ShowExpertLevelsExpert")) {
                    if (!(bool)Scenario.Settings["ShowExpertLevelsExpert"]) {
                        override_expert = true;
                    }
                }
            }

            // The dialog appears only when the timetable defines levels, the user has not hidden
            // it, this is not a Loading pass and the scenario does not suppress it.
            if (TimetableExpertLevels.HasValues && !HideExpertLevels && !Loading && !override_expert)
            {
                Screen scr = null;
                // scr starts null and is passed by reference, so a subscriber must supply the
                // screen here or the positioning below fails on scr.Bounds.
                BeginGetUserAttention(ref scr);
                using (ExpertLevelForm expertLevelForm = new ExpertLevelForm(TimetableExpertLevels))
                {
                    expertLevelForm.Icon = ParentIcon;
                    // Centres the form on the chosen screen, e.g. a 1920-wide screen at left 0 and
                    // a 400-wide form gives x = 960 - 200 + 0 = 760.
                    expertLevelForm.Location = new Point(scr.Bounds.Width / 2 - expertLevelForm.Width / 2 + scr.Bounds.Left, scr.Bounds.Height / 2 - expertLevelForm.Height / 2 + scr.Bounds.Top);
                    expertLevelForm.TopMost = true;
                    if (expertLevelForm.ShowDialog() == DialogResult.OK)
                    {
                        // CurrentExpertLevel changes only when the dialog closes with OK;
                        // cancelling keeps the previous level.
                        CurrentExpertLevel = expertLevelForm.SelectedLevel;
                    }
                    if (expertLevelForm.DoNotShowAgain)
                    {
                        // Once set, HideExpertLevels stops the dialog from appearing on later
                        // loads in this session.
                        HideExpertLevels = true;
                    }
                    Application.DoEvents();

                }
                // Called with the same scr reference so the subscriber gets back the screen it
                // handed out in the begin call.
                EndGetUserAttention(ref scr);
            }



            TrackAliases = new TrackAliases(transfer, this);
   
         try {
            LoadVehicleTemplates( transfer );

            
         }
         catch(TimeTableException ex) {
             // TimeTableException shows only its message, while the general handler below shows
             // the full exception text. Application.Exit returns to the caller, so the stages
             // after this one still run.
             MessageBox.Show(ex.Message, "Vehicle Template Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Log.Write(ex.Message);
             Application.Exit();
         }
         catch(Exception ex) {
             MessageBox.Show(ex.ToString(), "Vehicle Template Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Log.Write(ex.Message);
             Application.Exit();
         }

         // loadPosition advances by one after each stage, so the progress value grows stage by
         // stage against numProgBarUpdates.
         UpdateLoadValue( loadPosition++ / numProgBarUpdates );

         try {
            LoadVehicles( transfer );
         }
         catch(TimeTableException ex) {
             MessageBox.Show(ex.Message, "Vehicle Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Log.Write(ex.Message);
             Application.Exit();
         }
         catch(Exception ex) {
             MessageBox.Show(ex.ToString(), "Vehicle Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Log.Write(ex.Message);
             Application.Exit();
         }

         UpdateLoadValue( loadPosition++ / numProgBarUpdates );

         try {
            LoadTemplateVehicles( transfer );
         }
         catch(TimeTableException ex) {
             MessageBox.Show(ex.Message, "Consist Template Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Log.Write(ex.Message);
             Application.Exit();
         }
         catch(Exception ex) {
             MessageBox.Show(ex.ToString(), "Consist Template Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Log.Write(ex.Message);
             Application.Exit();
         }

         UpdateLoadValue( loadPosition++ / numProgBarUpdates );

         try {
            consistList.LoadConsistPhysics( transfer );
         }
         catch(TimeTableException ex) {
             MessageBox.Show(ex.Message, "Physics Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Log.Write(ex.Message);
             Application.Exit();
         }
         catch(Exception ex) {
             Log.Write(ex.Message);
             MessageBox.Show(ex.ToString(), "Physics Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Application.Exit();
         }
         UpdateLoadValue( loadPosition++ / numProgBarUpdates );

         // The Schedule must exist before LoadPaths and LoadPathTemplates, which look up timetable
         // items through it to attach their paths.
         schedule = new Schedule( transfer, scenario, this );

         UpdateLoadValue( loadPosition++ / numProgBarUpdates );
         // Uses the scenario argument, while the expert-level check above reads the Scenario
         // property.
         LoadOrders( scenario, transfer );
         UpdateLoadValue( loadPosition++ / numProgBarUpdates );

         try {
             LoadStackHelpers(transfer);
         }
         catch (TimeTableException ex) {
             Log.Write(ex.ToString());
             MessageBox.Show(ex.ToString(), "Stack Helper Train Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Application.Exit();
         }

         UpdateLoadValue(loadPosition++ / numProgBarUpdates);

         try {
             // Stabled trains load only when the STABLEDTRAINSEXPERT setting is true and this is
             // not a Loading pass.
             if ((bool)Settings["STABLEDTRAINSEXPERT"])
                if(!Loading)
                 LoadStabledTrains(transfer);
         }
         catch (TimeTableException ex) {
             Log.Write(ex.ToString());
             MessageBox.Show(ex.ToString(), "StabledTrains Train Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Application.Exit();
         }

         UpdateLoadValue( loadPosition++ / numProgBarUpdates );

         try {
            // Path templates and paths are skipped when Loading, so items keep whatever paths they
            // already hold.
            if( !Loading ) LoadPathTemplates( transfer );
         }
         catch(TimeTableException ex) {
            Log.Write( ex.ToString() );
            MessageBox.Show(ex.ToString(), "Path Template Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Exit();
         }

         UpdateLoadValue( loadPosition++ / numProgBarUpdates );

         try {
            if( !Loading ) LoadPaths( transfer );
         }
         catch(TimeTableException ex) {
            Log.Write( ex.ToString() );
            MessageBox.Show(ex.ToString(), "Path Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Exit();
         }

         UpdateLoadValue( loadPosition++ / numProgBarUpdates );
         try {
             LoadPlatformItemListTemplates(transfer);
         }
         catch (Exception ex) {
             Log.Write( ex.ToString() );
             MessageBox.Show(ex.ToString(), "LoadPlatformItemListTemplates Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             Application.Exit();
         }

         UpdateLoadValue( loadPosition++ / numProgBarUpdates );
         // Unlike the other stages, a failure here is reported and logged but does not call
         // Application.Exit.
         try {
            LoadBridgeRules( transfer );
         }
         catch (Exception ex) {
            Log.Write(ex.ToString());
            MessageBox.Show( ex.ToString(), "LoadBridgeRules Loading Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
         }


         // Closes the shared connection; every stage above must have finished its reads before
         // this point.
         transfer.Dispose();


      }


      public bool HideExpertLevels { get; set; }

      /// <summary>
      /// Handlers receive the screen by reference and a flag that is true when attention is
      /// requested and false when it is released.
      /// </summary>
      public delegate void GetUserAttention( ref Screen scr, bool begin );

      /// <summary>
      /// Add and remove are synchronized so handlers can be attached from more than one thread;
      /// both combine into the je delegate.
      /// </summary>
      public event GetUserAttention OnGetUserAttention {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add {
            je += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove {
            je -= value;
         }
      }

      private void BeginGetUserAttention(ref Screen scr)
      {
          // Invokes je directly, so at least one handler must be attached before a dialog is
          // shown.
          je(ref scr, true);
      }

      private void EndGetUserAttention( ref Screen scr)
      {
          je( ref scr, false );
      }


      /// <summary>
      /// Builds one PlatformItemListTemplate per row of TimeTablePathTemplates and registers it
      /// under its ID in the lazily created manager.
      /// </summary>
      private void LoadPlatformItemListTemplates( DBXFer transfer ) {
         string sTableName = "TimeTablePathTemplates";
         DbDataReader rs = transfer.Command( "SELECT * FROM " + sTableName );



         while( rs.Read() ) {
            int ID = -1;
            string descEN = string.Empty, descNL = string.Empty, descDE = string.Empty, stopTemplateDescription = string.Empty;
            string type = string.Empty, destination = string.Empty, routeString = string.Empty;

            // Fresh per row so each template gets its own language map keyed EN, NL and DE.
            Dictionary<string, string> testdict = new Dictionary<string,string>() { 
               {"EN", string.Empty}, {"NL", string.Empty}, {"DE", string.Empty}
            };

            GetInt32( rs, out ID, "ID", sTableName, true );
            GetString( rs, out descEN, "TrainPathDescriptionEN", sTableName, true );
            GetString( rs, out descNL, "TrainPathDescriptionNL", sTableName, true );
            GetString( rs, out descDE, "TrainPathDescriptionDE", sTableName, true );
            GetString( rs, out stopTemplateDescription, "TimeTableStopTemplate", sTableName, true );
            GetString( rs, out type, "TrainPathTrainType", sTableName, true );
            GetString( rs, out destination, "TrainPathDestination", sTableName, true );
            GetString( rs, out routeString, "Itinerary", sTableName, true );


            testdict[ "EN" ] = descEN;
            testdict[ "NL" ] = descNL;
            testdict[ "DE" ] = descDE;

            // The template receives the Itinerary text as its route and this Sim, from which it
            // can reach the rest of the loaded model.
            this.PlatformItemListTemplates.Add( ID, new PlatformItemListTemplate( ID, routeString, type, destination, stopTemplateDescription, testdict, this ) );
         }
      }

      public PlatformItemListTemplateManager PlatformItemListTemplates {
         get {
            // Created on first access, so the loader and any other caller share the same manager
            // instance.
            return platformItemListTemplates ?? ( platformItemListTemplates = new PlatformItemListTemplateManager() );
         }
      }

      private void LoadBridgeRules( DBXFer transfer ) {
            // Builds the bridge schedule from the already loaded simulation; the database
            // connection is not read here.
            BridgeSchedule = new BridgeSchedule(this);
      }

      /// <summary>
      /// Returns true only when author, date stamp and guid all match; the checks do not stop at
      /// the first difference.
      /// </summary>
      private static bool IsValidTimeTable( TimeTableMetaData required, TimeTableMetaData candidate ) {

         bool returnValue = true;

         if( required.author != candidate.author )  returnValue = false;
         if( required.dateStamp != candidate.dateStamp )  returnValue = false;
         if( required.guid != candidate.guid )  returnValue = false;

         return returnValue;

      }

      /// <summary>
      /// Loads paths from the database
      /// </summary>
      /// <param name="transfer"></param>
      private void LoadPaths( DBXFer transfer ) {

         // Rows are collected first so they can be grouped by path id before any Path is built.
         LinkedList<tempPath> paths = new LinkedList<tempPath>();
         DbDataReader rs = transfer.Command("SELECT * FROM Paths");
         
         
         while(rs.Read()) {
            tempPath temp = new tempPath();
            try {
               if( !rs.IsDBNull( rs.GetOrdinal( "TrackID" ) ) ) {
                  temp.TrackID = rs.GetString( rs.GetOrdinal( "TrackID" ) );
               }
               else {
                  throw new TimeTableException( "Field 'TrackID' cannot have a null value.", TimeTableException.Type.MissingData );
               }
            }
            catch {
               throw new TimeTableException("Field 'TrackID' not found in table 'Paths'", TimeTableException.Type.MissingField);
            }

            try {
               if( !rs.IsDBNull( rs.GetOrdinal( "TimeTableID" ) ) ) {
                  temp.pathID = rs.GetInt32( rs.GetOrdinal( "TimeTableID" ) );
               }
               else {
                  throw new TimeTableException( "Field 'TimeTableID' cannot have a null value.", TimeTableException.Type.MissingData );
               }
            }
            catch {

               throw new TimeTableException("Field 'TimeTableID' not found in table 'Paths'", TimeTableException.Type.MissingField);
            }

            try {
               if( !rs.IsDBNull( rs.GetOrdinal( "IsPlatform" ) ) ) {
                  temp.isPlatform = rs.GetBoolean( rs.GetOrdinal( "IsPlatform" ) );
               }
               else {
                  throw new TimeTableException( "Field 'IsPlatform' cannot have a null value.", TimeTableException.Type.MissingData );
               }
            }
            catch {

               throw new TimeTableException("Field 'IsPlatform' not found in table 'Paths'", TimeTableException.Type.MissingField);
            }

            try {
               if( !rs.IsDBNull( rs.GetOrdinal( "Direction" ) ) ) {
                  temp.direction = rs.GetBoolean( rs.GetOrdinal( "Direction" ) );
               }
               else {
                  throw new TimeTableException( "Field 'Direction' cannot have a null value.", TimeTableException.Type.MissingData );
               }
            }
            catch {

               throw new TimeTableException("Field 'Direction' not found in table 'Paths'", TimeTableException.Type.MissingField);
            }

            paths.AddLast( temp );
         }

         // Groups rows by TimeTableID, keeping their read order, e.g. rows for ids 7, 7, 9 give 7
         // with two rows and 9 with one.
         Dictionary<int, List<tempPath>> ends = new Dictionary<int, List<tempPath>>();
         int currentPath;
         while( paths.Count > 0 ) {
            currentPath = paths.First.Value.pathID;
            if( !ends.ContainsKey( currentPath ) ) ends.Add( currentPath, new List<tempPath>() );
            ends[currentPath].Add( paths.First.Value );
            paths.RemoveFirst();
         }

         foreach(KeyValuePair<int, List<tempPath>> pair in ends) {
            List<tempPath> lp = pair.Value;
            Vehicles.Direction direction = Vehicles.Direction.Left;
            // The direction of the whole path comes from its first row; the Direction values of
            // later rows are not used.
            if(lp[0].direction) direction = Vehicles.Direction.Right;
            // Paths here are named by their timetable id and built with 0 as the third argument,
            // unlike templates, which take it from the track id.
            Path np = new Path(pair.Key.ToString(), direction, 0);
            // Every row, the first included, becomes a PathItem, in the order the rows were read.
            for(int i = 0; i < lp.Count; i++) {
               Track track = TrackByDescription(lp[i].TrackID);
               np.Add( new PathItem(np, track, lp[i].isPlatform) );
            }
            TimeTableItem taggedItem = schedule.FindItem(pair.Key);
            // A path whose id matches no timetable item is built and then dropped.
            if(taggedItem != null) taggedItem.Path = np;
         }
      }

      /// <summary>
      ///    Loads path templates into this object model.
      /// </summary>
      /// <param name="transfer">A valid database connection to a .mdb file.</param>
      private void LoadPathTemplates( DBXFer transfer ) {
         // Replaces any earlier template list, so this method rebuilds templates from scratch.
         pathTemplates = new List<Path>();
         DbDataReader rs = transfer.Command( "SELECT * FROM PathTemplates");
         
         
         LinkedList<tempPath> ends = new LinkedList<tempPath>();
         while(rs.Read()) {
            tempPath end = new tempPath();

            try {
               if( !rs.IsDBNull( rs.GetOrdinal( "ID" ) ) )
                  end.ID = rs.GetInt32( rs.GetOrdinal( "ID" ) );
               else
                  throw new TimeTableException( "Field 'ID' cannot have a null value.",
                     TimeTableException.Type.MissingData );
            }
            catch { throw new TimeTableException( "Field 'ID' not found in table 'PathTemplates'", TimeTableException.Type.MissingField ); }

            try {
               if( !rs.IsDBNull( rs.GetOrdinal( "TrackID" ) ) )
                  end.TrackID = rs.GetString( rs.GetOrdinal( "TrackID" ) );
               else
                  throw new TimeTableException( "Field 'TrackID' cannot have a null value.",
                     TimeTableException.Type.MissingData );
            }
            catch { throw new TimeTableException( "Field 'TrackID' not found in table 'PathTemplates'", TimeTableException.Type.MissingField ); }

            try {
               if( !rs.IsDBNull( rs.GetOrdinal( "PathID" ) ) )
                  end.pathID = rs.GetInt32( rs.GetOrdinal( "PathID" ) );
               else
                  throw new TimeTableException( "Field 'PathID' cannot have a null value.",
                     TimeTableException.Type.MissingData );
            }
            catch { throw new TimeTableException( "Field 'PathID' not found in table 'PathTemplates'", TimeTableException.Type.MissingField ); }

            try {
               if( !rs.IsDBNull( rs.GetOrdinal( "IsPlatform" ) ) )
                  end.isPlatform = rs.GetBoolean( rs.GetOrdinal( "IsPlatform" ) );
               else
                  throw new TimeTableException( "Field 'IsPlatform' cannot have a null value.",
                     TimeTableException.Type.MissingData );
            }
            catch { throw new TimeTableException( "Field 'IsPlatform' not found in table 'PathTemplates'", TimeTableException.Type.MissingField ); }

            try {
               if( !rs.IsDBNull( rs.GetOrdinal( "Direction" ) ) )
                  end.direction = rs.GetBoolean( rs.GetOrdinal( "Direction" ) );
               else
                  throw new TimeTableException( "Field 'Direction' cannot have a null value.",
                     TimeTableException.Type.MissingData );
            }
            catch { throw new TimeTableException( "Field 'Direction' not found in table 'Paths'", TimeTableException.Type.MissingField ); }

            ends.AddLast( end );
         }

         // Groups template rows by PathID in read order, as LoadPaths does by TimeTableID.
         Dictionary<int, List<tempPath>> entries = new Dictionary<int, List<tempPath>>();
         int current;
         while( ends.Count > 0 ) {
            current = ends.First.Value.pathID;
            if( !entries.ContainsKey( current ) ) entries.Add( current, new List<tempPath>() );
            entries[current].Add( ends.First.Value );
            ends.RemoveFirst();
         }

         foreach(KeyValuePair<int, List<tempPath>> pair in entries) {
            List<tempPath> lp = pair.Value;
            // The first row of each group names the start of the template and supplies its
            // direction; it does not become a PathItem.
            string trackid = lp[0].TrackID;
            Vehicles.Direction direction = Vehicles.Direction.Left;
            if(lp[0].direction) direction = Vehicles.Direction.Right;
            // The track id must contain '_' followed by an unsigned number; e.g. "ABC_12" gives
            // last_ = 3, tr = "ABC" and num = "12". An id without '_' makes Substring throw.
            int last_ = trackid.LastIndexOf( '_' );
            string tr = trackid.Substring( 0, last_ );
            string num = trackid.Substring( last_ + 1, trackid.Length - last_ - 1 );
            Path np = new Path(tr, direction, Convert.ToUInt32( num ));
            // DB_ID keeps the PathID so timetable items can be matched to this template.
            np.DB_ID = pair.Key;
            // Starts at 1 because row 0 was used for the name, direction and number above.
            for(int i = 1; i < lp.Count; i++) {
               Track track = TrackByDescription(lp[i].TrackID);
               np.Add( new PathItem(np, track, lp[i].isPlatform) );
            }
            // Every matching schedule item gets this same Path instance, so they share it.
            List<TimeTableItem> items = schedule.Find( np.DB_ID );
            foreach( TimeTableItem item in items ) {
               item.Path = np;
            }
            // Items found through FindInReference are given the same template as the ones found by
            // Find.
            List<TimeTableItem> refItems = schedule.FindInReference( np.DB_ID );
            foreach( TimeTableItem item in refItems ) {
               item.Path = np;
            }
            pathTemplates.Add( np );
         }
      }

   }

}
