/*
 * Holds a complete simulation state as plain data records and converts it to and from a
 * SerializationInfo by hand. GetObjectData writes a major and minor version, the running product
 * name and then each state field under a fixed string key. The protected deserialization
 * constructor reads the version keys and the product first, throws when the file's major version
 * is older or the product differs, and only then reads the data keys back into their fields.
 * Nearly all fields are lists, string-keyed dictionaries or structs of the nested [Serializable]
 * record types declared below, which carry data only and no behaviour.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using Common;
using static RenviRen.Infrastructure.Track;
using System.Security.Permissions;
using RenviRen.Simulation;
using RenviRen.MovementOrders;
using RenviRen.GamePlay;
using RenviRen.UI.HengeloComm;
using RenviRen.TimeTable;
using RenviRen.Infrastructure.Crossings;
using RenviRen.UI.Buttons;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Interlocking;
using RenviRen.Comm;
using RenviRen.Infrastructure;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.GamePlay.FreeShunting;

using ObjMetaData = RenviRen.Serialization.SimLoadSave.ObjMetaData;

namespace RenviRen.Serialization
{
    /// <summary>
    /// Implements ISerializable, so only the keys named in GetObjectData are stored, and only the
    /// keys the load constructor asks for come back. The nested record types do not implement
    /// ISerializable. The formatter stores each of them with all its instance fields under their
    /// field names, public or not. Every type reachable from a saved field must be serializable, or
    /// the whole save fails.
    /// </summary>
    [Serializable]
    public class SimLoadSave : ISerializable
    {
        /// <summary>
        /// Field initializers run before every constructor body, including the deserialization
        /// constructor, so this value is always the running application's ProductName. A save
        /// stores it under PRODUCT. A load compares the stored text with it exactly, so a file
        /// written by an application with another product name is rejected.
        /// </summary>
        readonly string product = System.Windows.Forms.Application.ProductName;

        #region Variables

        /// <summary>
        /// A human readable string describing the save location and time (only for presentation)
        /// </summary>
        public string fileName;

        /// <summary>
        /// A flag that, if is true, signifies an error during the loading of the Save file (only for internal use by the game)
        /// </summary>
        private bool error;
        /// <summary>
        /// The default constructor never sets this, so a new instance reports false; only the end
        /// of the load constructor assigns it.
        /// </summary>
        public bool Error { get { return this.error; } set { this.error = value; } }


        /// <summary>
        /// Signifies the beta version that created the save file
        /// </summary>
        public string BETA_CODE;

        /// <summary>
        /// savedTime, VersionMajor, VersionMinor, BETA_CODE and fileName have no key in
        /// GetObjectData. They are not saved, and after a load they hold their defaults unless
        /// other code fills them.
        /// </summary>
        public DateTime savedTime;

        /// <summary>
        /// The version numbers a save writes come from the MAJOR_VERSION and MINOR_VERSION
        /// constants. The numbers a load reads go into locals, so these two public fields take part
        /// in neither step.
        /// </summary>
        public int VersionMajor;
        public int VersionMinor;

        /// <summary>
        /// Saved under settingsData. The default constructor sets it to a zeroed SettingsData, so
        /// every probability, range, path and expert flag starts at 0, false or null until
        /// something assigns it.
        /// </summary>
        public SettingsData settingsData;


        /// <summary>
        /// Written as MAJORVERSION on every save. A load accepts a file only when its stored major
        /// number is at least this value. A file marked 29 is rejected, while files marked 30 or 31
        /// both pass this test.
        /// </summary>
        private const int MAJOR_VERSION = 30;
        /// <summary>
        /// Written as MINORVERSION. A load needs the key to be present, since reading it is part of
        /// the version check, but its value is not compared with anything.
        /// </summary>
        private const int MINOR_VERSION = 0;
        /// <summary>
        /// Saved and restored as a raw byte array under panelImage. A null array is written as null
        /// and comes back as null.
        /// </summary>
        public byte[] panelImage;



        /// <summary>
        /// Relative to PRACTICE_EPOCH
        /// </summary>
        public DateTime StartTime;

        /// <summary>
        /// TimerSpeed, TimerPaused and TimerTime are saved under their own names and restored one
        /// by one. The code checks no relation between them, so any double, including 0, is kept as
        /// it is.
        /// </summary>
        public double TimerSpeed;
        public bool TimerPaused;
        /// <summary>
        /// Relative to PRACTICE_EPOCH
        /// </summary>
        public DateTime TimerTime;

        /// <summary>
        /// Starts as an empty string, both for a new instance and before the load body runs. A load
        /// then replaces it through GetString with whatever was stored, including null.
        /// </summary>
        public string timeTableFileName = "";
        /// <summary>
        /// The default constructor does not assign this, so a new instance holds the type's default
        /// until it is set before saving.
        /// </summary>
        public Sim.TimeTableMetaData timeTableMetaData;

        /// <summary>
        /// Four independent flags, each saved and restored under its own key. Nothing here limits
        /// how many can be true at once.
        /// </summary>
        public bool placingDangerHook = false;
        public bool removingDangerHook = false;
        public bool placingDangerLabel = false;
        public bool removingDangerLabel = false;

        /// <summary>
        /// Each list from here on is saved as one whole object under a single key, so the formatter
        /// writes the list together with every record in it. An empty list comes back empty, and a
        /// null list comes back null.
        /// </summary>
        public List<VisibilityGroupData> visibilityGroupData;

        public List<TrackData> trackData;
        public List<SwitchData> switchData;
        public List<AutomaticBlockData> automaticBlockData;
        public List<SwitchKeyData> switchKeyData;
        public List<SectionData> sectionData;
        public List<SignalData> signalData;
        /// <summary>
        /// GetObjectData writes both bridge lists, but the load constructor gives these two fields
        /// new empty lists. After a load they never hold records from the file.
        /// </summary>
        public List<BridgeData> bridgeData;
        public List<BridgeGroupData> bridgeGroupData;
        public List<EndButtonData> endbuttonData;
        
        /// <summary>
        /// Saved under SalaryUpdates and CurrentSalary. These keys differ in case from the field
        /// names, and a load looks them up by the key names.
        /// </summary>
        public List<GamePlay.SalaryItem> salaryUpdates;
        public int CurrentSalary;

        public List<TrackIrregularityData> trackIrregularityData;
        public List<GreaseTourData> greaseTourData;
        /// <summary>
        /// Stored under the key engineeringWorksData rather than the field name. Renaming the key
        /// in only one of GetObjectData or the load constructor makes every later load fail at this
        /// read.
        /// </summary>
        public List<EngWorkData> engineeringWorks;
        public List<AnnounceButtonData> announceButtonData;

        /// <summary>
        /// Keyed by string, so a lookup by key reaches one RouteData. Each RouteData also stores
        /// its own hash string.
        /// </summary>
        public SerializableDictionary<string, RouteData> routeData;
        /// <summary>
        /// Holds RouteCompleteData instances, which are class objects. Each element, and each
        /// OverlapRoute inside one, is a reference rather than a copy.
        /// </summary>
        public List<RouteCompleteData> routeCompleteData;

        public List<SerialConnectorData> serialConnectorData;
        public List<ParallelConnectorData> parallelConnectorData;
        public List<CatenaryGroupData> catenaryGroupData;
        public List<CatenarySuperGroupData> catenarySuperGroupData;
        public List<StackData> stackData;
        /// <summary>
        /// The one key the load constructor reads inside its own try. A file without it still
        /// loads, with an empty list.
        /// </summary>
        public List<NetworkStackData> networkStackData;

        /// <summary>
        /// Saved under the key ConsistData. Values are ConsistData structs, so the dictionary holds
        /// its own copies of the consist records.
        /// </summary>
        public SerializableDictionary<string, ConsistData> consists;
        
        /// <summary>
        /// A single struct of simulation-wide state. The default constructor creates it and then
        /// gives only activeRoutes and activeSignals new lists, so every other list and dictionary
        /// inside it stays null until assigned.
        /// </summary>
        public CoreSimData coreSimData;
        public List<AIDispatcherData> aiDispatcherData;
        /// <summary>
        /// Not assigned by the default constructor, so a new instance holds a default
        /// CommSystemData whose queues and dictionary are null.
        /// </summary>
        public CommSystemData commSystemData;
        public HglCommModelData hglCommModelData;

        /// <summary>
        /// Each DelegateObj describes a call by strings and ObjMetaData values, so what is saved is
        /// text and data, not a delegate.
        /// </summary>
        public List<DelegateObj> delegateObjs;

        /// <summary>
        /// timeTableItemData and referenceTableItemData share the TimeTableItemData type but go
        /// under separate keys. They are restored as two independent lists.
        /// </summary>
        public List<TimeTableItemData> timeTableItemData;
        public List<TimeTableItemData> referenceTableItemData;
        public ScheduleData scheduleData;

        public List<CrossingGroupData> crossingGroupData;
        public List<RRCrossingBoxData> crossingBoxData;

        public List<FreeShuntingRegionData> freeShuntingData;
        public List<FreeShuntSwitchData> freeShuntSwitchData;


        public List<GLockData> glockData;
        public List<PlatformStopButtonData> platformStopButtonData;

        public List<PowerCycleManagerData> powerCycleManagerData;

        public List<VCVLSwitchKeyData> vcvlSwitchKeyData;
        public List<VCVLSignalSelectorData> vcvlSignalSelectorData;
        public List<VCVLSmallSignalSelectorData> vcvlSmallSignalSelectorData;

        public List<RedCapData> redCapData;

        public List<StopThruData> stopthruData;
        public List<PlatformAnnounceSystemData> pasData;

        public List<SharedLightData> sharedLightData;


        #endregion

        /// <summary>
        /// Prepares an empty state to be filled before a save. Every top-level list and dictionary
        /// field gets a new empty instance, so records can be added without null checks. The fields
        /// it leaves at their defaults are panelImage, the timer values, timeTableMetaData,
        /// commSystemData and the fields that are never saved. This body does not run when the
        /// formatter rebuilds an instance; the load constructor assigns the fields then.
        /// </summary>
        public SimLoadSave()
        {
            this.visibilityGroupData = new List<VisibilityGroupData>();

            this.trackData = new List<TrackData>();
            this.sectionData = new List<SectionData>();
            this.switchData = new List<SwitchData>();
            this.switchKeyData = new List<SwitchKeyData>();
            this.signalData = new List<SignalData>();
            this.bridgeData = new List<BridgeData>();
            this.bridgeGroupData = new List<BridgeGroupData>();
            this.endbuttonData = new List<EndButtonData>();



            this.consists = new SerializableDictionary<string, ConsistData>();

            this.salaryUpdates = new List<GamePlay.SalaryItem>();

            this.trackIrregularityData = new List<TrackIrregularityData>();
            this.greaseTourData = new List<GreaseTourData>();

            this.announceButtonData = new List<AnnounceButtonData>();

            this.settingsData = new SettingsData();

            this.engineeringWorks = new List<EngWorkData>();

            this.routeData = new SerializableDictionary<string,RouteData>();
            this.routeCompleteData = new List<RouteCompleteData>();

            this.catenaryGroupData = new List<CatenaryGroupData>();
            this.catenarySuperGroupData = new List<CatenarySuperGroupData>();
            this.parallelConnectorData = new List<ParallelConnectorData>();
            this.serialConnectorData = new List<SerialConnectorData>();

            this.stackData = new List<StackData>();
            this.networkStackData = new List<NetworkStackData>();

            this.coreSimData = new CoreSimData();
            // coreSimData is a struct field, so these assignments change the stored value in
            // place. They are the only inner lists of CoreSimData created here.
            this.coreSimData.activeRoutes = new List<string>();
            this.coreSimData.activeSignals = new List<string>();

            this.delegateObjs = new List<DelegateObj>();

            // A zeroed ScheduleData, so its dictionaries and spawnLog start as null.
            this.scheduleData = new ScheduleData();

            this.timeTableItemData = new List<TimeTableItemData>();
            this.referenceTableItemData = new List<TimeTableItemData>();

            this.crossingGroupData = new List<CrossingGroupData>();
            this.crossingBoxData = new List<RRCrossingBoxData>();

            this.glockData = new List<GLockData>();
            this.platformStopButtonData = new List<PlatformStopButtonData>();

            this.freeShuntingData = new List<FreeShuntingRegionData>();
            this.freeShuntSwitchData = new List<FreeShuntSwitchData>();

            this.powerCycleManagerData = new List<PowerCycleManagerData>();

            this.vcvlSignalSelectorData = new List<VCVLSignalSelectorData>();
            this.vcvlSmallSignalSelectorData = new List<VCVLSmallSignalSelectorData>();
            this.vcvlSwitchKeyData = new List<VCVLSwitchKeyData>();

            this.redCapData = new List<RedCapData>();

            this.stopthruData = new List<StopThruData>();
            this.pasData = new List<PlatformAnnounceSystemData>();

            this.sharedLightData = new List<SharedLightData>();

            // new HglCommModelData() is the struct's default value, so every ButtonState field is
            // its default and recentTrains is null.
            this.hglCommModelData = new HglCommModelData();

            this.aiDispatcherData = new List<AIDispatcherData>();

            this.automaticBlockData = new List<AutomaticBlockData>();
        }


        /// <summary>
        /// Writes every saved field under a fixed key. A load looks keys up by name, so the order
        /// of the AddValue calls does not matter. Each name must be unique within one call, because
        /// SerializationInfo.AddValue throws when a name is added twice. A key added here must also
        /// be read in the load constructor. Older files that lack it will make that read throw
        /// unless it is wrapped the way networkStackData is. The attribute requires callers to hold
        /// the serialization formatter permission.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            
            // These three keys are the first a load reads. If any of them is missing or of the
            // wrong type, the load fails with SimLoadSaveInvalidDataException before any data key
            // is touched.
            info.AddValue("MAJORVERSION", SimLoadSave.MAJOR_VERSION);
            info.AddValue("MINORVERSION", SimLoadSave.MINOR_VERSION);
            info.AddValue("PRODUCT", this.product);


            info.AddValue("StartTime", this.StartTime);

            info.AddValue("TimerSpeed", this.TimerSpeed);
            info.AddValue("TimerPaused", this.TimerPaused);
            info.AddValue("TimerTime", this.TimerTime);

            // The array is added as it is; a null image is stored as null.
            info.AddValue("panelImage", this.panelImage);

            info.AddValue("timeTableFileName", this.timeTableFileName);
            // Written without the this prefix, but it is the same instance field as the others.
            info.AddValue("timeTableMetaData", timeTableMetaData);

            info.AddValue("placingDangerHook", this.placingDangerHook);
            info.AddValue("removingDangerHook", this.removingDangerHook);
            info.AddValue("placingDangerLabel", this.placingDangerLabel);
            info.AddValue("removingDangerLabel", this.removingDangerLabel);
            // From here each list is added as a single value, so every record type reached through
            // it must be serializable.
            info.AddValue("VisibilityGroupData", this.visibilityGroupData);
            info.AddValue("TrackData", this.trackData);
            info.AddValue("SwitchData", this.switchData);
            info.AddValue("SwitchKeyData", this.switchKeyData);
            info.AddValue("SectionData", this.sectionData);
            info.AddValue("SignalData", this.signalData);
            // These two keys are written, but the load constructor does not read them back.
            info.AddValue("BridgeData", this.bridgeData);
            info.AddValue("BridgeGroupData", this.bridgeGroupData);
            info.AddValue("EndButtonData", this.endbuttonData);
            

            // The field is consists, but the key is ConsistData; a load must use the key name.
            info.AddValue("ConsistData", this.consists);


            info.AddValue("CurrentSalary", this.CurrentSalary);
            info.AddValue("SalaryUpdates", this.salaryUpdates);

            info.AddValue("trackIrregularityData", this.trackIrregularityData);
            info.AddValue("greaseTourData", this.greaseTourData);

            info.AddValue("announceButtonData", this.announceButtonData);



            info.AddValue("settingsData", this.settingsData);

            // The key adds a Data suffix that the field name lacks.
            info.AddValue("engineeringWorksData", this.engineeringWorks);

            info.AddValue("routeData", this.routeData);

            info.AddValue("routeCompleteData", this.routeCompleteData);

            info.AddValue("catenaryGroupData", this.catenaryGroupData);
            info.AddValue("catenarySuperGroupData", this.catenarySuperGroupData);
            info.AddValue("serialConnectorData", this.serialConnectorData);
            info.AddValue("parallelConnectorData", this.parallelConnectorData);


            info.AddValue("stackData", this.stackData);
            info.AddValue("networkStackData", this.networkStackData);


            // AddValue boxes the struct, so its plain fields are copied at this point. Its lists
            // and dictionaries are still the same objects, so changes made to them before the
            // formatter runs would be written.
            info.AddValue("coreSimData", this.coreSimData);

            info.AddValue("delegateObjs", this.delegateObjs);

            info.AddValue("timeTableItemData", this.timeTableItemData);
            info.AddValue("scheduleData", this.scheduleData);
            info.AddValue("referenceTableItemData", this.referenceTableItemData);

            info.AddValue("commSystemData", this.commSystemData);

            info.AddValue("crossingGroupData", this.crossingGroupData);

            info.AddValue("crossingBoxData", this.crossingBoxData);

            info.AddValue("glockData", this.glockData);
            info.AddValue("platformStopButtonData", this.platformStopButtonData);

            // The field is freeShuntingData, but the key is freeShuntingRegionData.
            info.AddValue("freeShuntingRegionData", this.freeShuntingData);
            info.AddValue("freeShuntSwitchData", this.freeShuntSwitchData);


            info.AddValue("powerCycleManagerData", this.powerCycleManagerData);

            info.AddValue("vcvlSignalSelectorData", this.vcvlSignalSelectorData);
            info.AddValue("vcvlSmallSignalSelectorData", this.vcvlSmallSignalSelectorData);
            info.AddValue("vcvlSwitchKeyData", this.vcvlSwitchKeyData);

            info.AddValue("redCapData", this.redCapData);

            info.AddValue("stopthruData", this.stopthruData);
            info.AddValue("pasData", this.pasData);

            info.AddValue("sharedLightData", this.sharedLightData);

            info.AddValue("hglCommModelData", this.hglCommModelData);

            info.AddValue("aiDispatcherData", this.aiDispatcherData);

            // The last key written; the load constructor also reads it last.
            info.AddValue("automaticBlockData", this.automaticBlockData);
        }  


        /// <summary>
        /// Called by the formatter to rebuild an instance. It first reads the version and product
        /// keys and turns any failure there into SimLoadSaveInvalidDataException. It then rejects
        /// older major versions and other products with SimLoadSaveIncorrectVersionException. Only
        /// after that does it read the data keys. Apart from networkStackData, a missing key or a
        /// stored value of another type makes a read throw, and the exception leaves the
        /// constructor, so no partly loaded instance reaches the caller.
        /// </summary>
        protected SimLoadSave(SerializationInfo info, StreamingContext context)
        {
            bool migrateFlag = false;
            int major = int.MaxValue;

            string prod = "UNKNOWN";
            // All three reads share one try. A missing key, a failed type conversion or a failed
            // cast in any of them reaches the catch, which throws SimLoadSaveInvalidDataException
            // in place of the original exception.
            try
            {
                major = (int)info.GetValue("MAJORVERSION", typeof(int));
                int minor = (int)info.GetValue("MINORVERSION", typeof(int));
                prod = (string)info.GetValue("PRODUCT", typeof(string));
            }
            catch
            {
                throw new SimLoadSaveInvalidDataException("Simulation version info not found.");
            }

            // With MAJOR_VERSION at 30, a file storing 29 gives 30 > 29 and throws, while a file
            // storing 30 or 31 passes this half. The product test is an exact, case-sensitive
            // string comparison, so a different name or a stored null throws even when the version
            // passes. The exception carries both major numbers and both product names.
            if (MAJOR_VERSION > major || this.product != prod)
            {
                migrateFlag = false;
                throw new SimLoadSaveIncorrectVersionException("Product Name or version does not match!", major, MAJOR_VERSION, prod, this.product);
            }

            // Every file that got past the check above reaches this point with migrateFlag false,
            // so this block runs for each one.
            if (!migrateFlag)
            {

                // From here every read is a lookup by key name and need not follow the order of
                // GetObjectData. Each GetValue asks for a type, and the cast then unboxes or
                // converts the returned object.
                this.panelImage = (byte[])info.GetValue("panelImage", typeof(Byte[]));

                // SettingsData is a struct, so the cast unboxes it. A stored null or a value of
                // another type makes this line throw.
                this.settingsData = (SettingsData)info.GetValue("settingsData", typeof(SettingsData));

                this.StartTime = (DateTime)info.GetValue("StartTime", typeof(DateTime));

                this.TimerSpeed = (double)info.GetValue("TimerSpeed", typeof(double));
                this.TimerPaused = (bool)info.GetValue("TimerPaused", typeof(bool));
                this.TimerTime = (DateTime)info.GetValue("TimerTime", typeof(DateTime));


                this.placingDangerHook = (bool)info.GetValue("placingDangerHook", typeof(bool));
                this.removingDangerHook = (bool)info.GetValue("removingDangerHook", typeof(bool));
                this.placingDangerLabel = (bool)info.GetValue("placingDangerLabel", typeof(bool));
                this.removingDangerLabel = (bool)info.GetValue("removingDangerLabel", typeof(bool));

                // Uses GetString instead of GetValue with a cast, but like every other read it
                // looks the key up by name and throws when the key is absent.
                this.timeTableFileName = info.GetString("timeTableFileName");
                this.timeTableMetaData = (Sim.TimeTableMetaData)info.GetValue("timeTableMetaData", typeof(Sim.TimeTableMetaData));

                this.visibilityGroupData = (List<VisibilityGroupData>)info.GetValue("VisibilityGroupData", typeof(List<VisibilityGroupData>));

                this.trackData = (List<TrackData>)info.GetValue("TrackData", typeof(List<TrackData>));
                this.switchData = (List<SwitchData>)info.GetValue("SwitchData", typeof(List<SwitchData>));
                this.switchKeyData = (List<SwitchKeyData>)info.GetValue("SwitchKeyData", typeof(List<SwitchKeyData>));
                this.sectionData = (List<SectionData>)info.GetValue("SectionData", typeof(List<SectionData>));
                this.signalData = (List<SignalData>)info.GetValue("SignalData", typeof(List<SignalData>));
                // These two fields get fresh empty lists rather than the BridgeData and
                // BridgeGroupData values stored in the file.
                this.bridgeData = new List<BridgeData>();
                this.bridgeGroupData = new List<BridgeGroupData>();
                this.endbuttonData = (List<EndButtonData>)info.GetValue("EndButtonData", typeof(List<EndButtonData>));
                

                // Read under the key ConsistData, matching the name GetObjectData used for the
                // consists field.
                this.consists = (SerializableDictionary<string, ConsistData>)info.GetValue("ConsistData", typeof(SerializableDictionary<string, ConsistData>));

                this.CurrentSalary = (int)info.GetValue("CurrentSalary", typeof(int));
                this.salaryUpdates = (List<GamePlay.SalaryItem>)info.GetValue("SalaryUpdates", typeof(List<GamePlay.SalaryItem>));

                this.trackIrregularityData = (List<TrackIrregularityData>)info.GetValue("trackIrregularityData", typeof(List<TrackIrregularityData>));
                this.greaseTourData = (List<GreaseTourData>)info.GetValue("greaseTourData", typeof(List<GreaseTourData>));

                this.announceButtonData = (List<AnnounceButtonData>)info.GetValue("announceButtonData", typeof(List<AnnounceButtonData>));


                // Read under engineeringWorksData, the key GetObjectData uses for this field.
                this.engineeringWorks = (List<EngWorkData>)info.GetValue("engineeringWorksData", typeof(List<EngWorkData>));

                this.routeData = (SerializableDictionary<string, RouteData>)info.GetValue("routeData", typeof(SerializableDictionary<string, RouteData>));

                this.routeCompleteData = (List<RouteCompleteData>)info.GetValue("routeCompleteData", typeof(List<RouteCompleteData>));

                this.catenaryGroupData = (List<CatenaryGroupData>)info.GetValue("catenaryGroupData", typeof(List<CatenaryGroupData>));
                this.catenarySuperGroupData = (List<CatenarySuperGroupData>)info.GetValue("catenarySuperGroupData", typeof(List<CatenarySuperGroupData>));

                this.parallelConnectorData = (List<ParallelConnectorData>)info.GetValue("parallelConnectorData", typeof(List<ParallelConnectorData>));
                this.serialConnectorData = (List<SerialConnectorData>)info.GetValue("serialConnectorData", typeof(List<SerialConnectorData>));

                this.stackData = (List<StackData>)info.GetValue("stackData", typeof(List<StackData>));
                
                // Unlike the other keys, a failed read here is caught and replaced by an empty
                // list. The catch takes any exception, so a file with no networkStackData key and
                // a file whose stored value cannot be read as this list type both load with an
                // empty list.
                try
                {
                    this.networkStackData = (List<NetworkStackData>)info.GetValue("networkStackData", typeof(List<NetworkStackData>));
                }
                catch
                {
                    this.networkStackData = new List<NetworkStackData>();
                }

                // Restores the whole CoreSimData as saved. An inner list that was null at save
                // time comes back null, because the default constructor's list setup does not run
                // during a load.
                this.coreSimData = (CoreSimData)info.GetValue("coreSimData", typeof(CoreSimData));

                this.delegateObjs = (List<DelegateObj>)info.GetValue("delegateObjs", typeof(List<DelegateObj>));

                this.timeTableItemData = (List<TimeTableItemData>)info.GetValue("timeTableItemData", typeof(List<TimeTableItemData>));
                this.scheduleData = (ScheduleData)info.GetValue("scheduleData", typeof(ScheduleData));
                this.referenceTableItemData = (List<TimeTableItemData>)info.GetValue("referenceTableItemData", typeof(List<TimeTableItemData>));

                // Read as a whole struct, so its queues come back as they were saved, including
                // null.
                this.commSystemData = (CommSystemData)info.GetValue("commSystemData", typeof(CommSystemData));
                this.crossingGroupData = (List<CrossingGroupData>)info.GetValue("crossingGroupData", typeof(List<CrossingGroupData>));

                this.crossingBoxData = (List<RRCrossingBoxData>)info.GetValue("crossingBoxData", typeof(List<RRCrossingBoxData>));

                this.glockData = (List<GLockData>)info.GetValue("glockData", typeof(List<GLockData>));
                this.platformStopButtonData = (List<PlatformStopButtonData>)info.GetValue("platformStopButtonData", typeof(List<PlatformStopButtonData>));

                // Read under freeShuntingRegionData, the key used when writing freeShuntingData.
                this.freeShuntingData = (List<FreeShuntingRegionData>)info.GetValue("freeShuntingRegionData", typeof(List<FreeShuntingRegionData>));
                this.freeShuntSwitchData = (List<FreeShuntSwitchData>)info.GetValue("freeShuntSwitchData", typeof(List<FreeShuntSwitchData>));

                this.powerCycleManagerData = (List<PowerCycleManagerData>)info.GetValue("powerCycleManagerData", typeof(List<PowerCycleManagerData>));

                this.vcvlSwitchKeyData = (List<VCVLSwitchKeyData>)info.GetValue("vcvlSwitchKeyData", typeof(List<VCVLSwitchKeyData>));
                this.vcvlSignalSelectorData = (List<VCVLSignalSelectorData>)info.GetValue("vcvlSignalSelectorData", typeof(List<VCVLSignalSelectorData>));
                this.vcvlSmallSignalSelectorData = (List<VCVLSmallSignalSelectorData>)info.GetValue("vcvlSmallSignalSelectorData", typeof(List<VCVLSmallSignalSelectorData>));

                this.redCapData = (List<RedCapData>)info.GetValue("redCapData", typeof(List<RedCapData>));

                this.stopthruData = (List<StopThruData>)info.GetValue("stopthruData", typeof(List<StopThruData>));
                this.pasData = (List<PlatformAnnounceSystemData>)info.GetValue("pasData", typeof(List<PlatformAnnounceSystemData>));

                this.sharedLightData = (List<SharedLightData>)info.GetValue("sharedLightData", typeof(List<SharedLightData>));

                this.hglCommModelData = (HglCommModelData)info.GetValue("hglCommModelData", typeof(HglCommModelData));

                this.aiDispatcherData = (List<AIDispatcherData>)info.GetValue("aiDispatcherData", typeof(List<AIDispatcherData>));

                // With this read, every data field except the two bridge lists and
                // networkStackData has been taken straight from the file.
                this.automaticBlockData = (List<AutomaticBlockData>)info.GetValue("automaticBlockData", typeof(List<AutomaticBlockData>));
            }
                // The flag mirrors migrateFlag, so after a successful read it is always
                // false. Code that reads Error as meaning a failed load will see false for every
                // file that loads.
                this.Error = migrateFlag;

        }


        /// <summary>
        /// The one nested record declared as a class rather than a struct. Its OverlapRoute field
        /// can therefore hold another RouteCompleteData, forming a chain, or be null. Its items
        /// list holds RouteItemData entries, each tagged as a track, switch or signal by
        /// RouteItemDataType.
        /// </summary>
        [Serializable]
        public class RouteCompleteData
        {
            public List<RouteItemData> items;
            public string startSignal;
            public string endButtonForRoute;
            public string endSignal;
            public bool needsToBeep;
            public int maxSpeed;
            public bool auto;
            public bool fleetable;
            public DateTime revokeTarget;
            public string automaticBlockSection;
            public bool active;
            public string hash;
            public bool ManualVCVL;
            public int OverlapDistance;
            public RouteCompleteData OverlapRoute;
            public bool NoOverlapsExist;
            public int Priority;
            public bool IsGoingToCatlessTrack;
            public RenviRen.Interlocking.Route.RouteType TypeOfRoute;
        }

        /// <summary>
        /// Used as the elements of GLockData.tracks. The constructor sets all three fields. A
        /// default value made without it has lockTime 0, a null track and an UnlockTime of
        /// DateTime.MinValue.
        /// </summary>
        [Serializable]
        public struct GLockItemData
        {
            public int lockTime;
            public string track;
            public DateTime UnlockTime;

            public GLockItemData(int lockTime, string track, DateTime UnlockTime)
            {
                this.lockTime = lockTime;
                this.track = track;
                this.UnlockTime = UnlockTime;
            }
        }

        [Serializable]
        public struct AIDispatcherData
        {
            public string ID;
            public DateTime TimeToDoCalls;
            public List<AI_RouteActionData> ToDoList;
            public List<AIDispatcherTrackData> ConnectingTracks;
            public List<string> TrainsThatCanRunEarly;
            public List<string> TrainsToBeHeldBack;
            public List<string> TrainsToBeStopped;
        }

        /// <summary>
        /// Only used inside AIDispatcherData.ConnectingTracks. Direction is an enum, so it is saved
        /// as its numeric value.
        /// </summary>
        [Serializable]
        public struct AIDispatcherTrackData
        {
            public string AlternativeTrackName;
            public Direction Direction;
            public bool DoNotSendTrains;
            public bool IsWrongLine;
            public string TrackName;
        }

        [Serializable]
        public struct AI_RouteActionData
        {
            public int Attempts;
            public DateTime CreationTime;
            public string DispatcherID;
            public string EndSignalName;
            public bool HasPermission;
            public bool IsAltRoute;
            public DateTime NextActionTime;
            public bool NoFurtherActionNeeded;
            public int Priority;
            public string StartSignalName;
            public AI_RouteAction.ActionStatus Status;
            public string TargetTrackName;
            public DateTime TimeCallStarted;
            public DateTime TimeToCallCourtesy;
            public DateTime TimeToCallForPermission;
            public string TrainGUID;
            public Signal.AutoHandler.HandleType HandleType;
            public string UniqueID;
        }

        /// <summary>
        /// Announcements is a Queue, saved together with its items, so the Announcement type must
        /// be serializable for any save to succeed.
        /// </summary>
        [Serializable]
        public struct AnnounceButtonData
        {
            public int state;
            public int stateInternal;
            public string track;
            public DateTime targetTime;
            public Queue<Announcement> Announcements;
        }

        /// <summary>
        /// Embedded by value in ConsistData.antsNestData, so it is saved with each consist rather
        /// than in a list of its own.
        /// </summary>
        [Serializable]
        public struct AntsNestData
        {
            public bool DriverManaged;
            public string Target;
        }

        /// <summary>
        /// Kept in automaticBlockData and restored by the last read of the load constructor.
        /// DirectionFlag is an enum saved as its numeric value.
        /// </summary>
        [Serializable]
        public struct AutomaticBlockData
        {
            public string description;
            public string Abbr;
            public string ConditionalTrain;
            public string TrainToSendToNeighbour;
            public string TrainToReceiveFromNeighbour;
            public DateTime TimeToSetDirection;
            public Direction DirectionFlag;
            public string LastVisitedTrain;
        }

        /// <summary>
        /// Records of this type are written into bridgeData, but a load does not bring them back.
        /// PhysicalState and LogicalState are enums declared on the Bridge class.
        /// </summary>
        [Serializable]
        public struct BridgeData
        {
            public string name;
            public bool dangerlabel;
            public Infrastructure.Bridges.Bridge.PhysicalState PhysicalState;
            public Infrastructure.Bridges.Bridge.LogicalState LogicalState;
            public bool PreviousLocked;
        }

        /// <summary>
        /// Stored in CoreSimData.BridgeEvents, not in the bridge lists. Unlike BridgeData and
        /// BridgeGroupData records, these come back on load together with coreSimData.
        /// </summary>
        [Serializable]
        public struct BridgeEventData
        {
            public string ID;
            public DateTime OpenTime;
            public DateTime CloseTime;
            public string BridgeGroup;
            public Infrastructure.Bridges.BridgeEventState CurrentState;
        }

        /// <summary>
        /// Holds a group's calling flag, its current event as a string and five timers. It is saved
        /// in bridgeGroupData, which a load replaces with an empty list.
        /// </summary>
        [Serializable]
        public struct BridgeGroupData
        {
            public string name;
            public bool Calling;
            public string CurrentEvent;
            public DateTime TimeToCallComplainWait;
            public DateTime TimeToCallComplete;
            public DateTime TimeToCallRequestOpening;
            public DateTime TimeToReturn;
            public DateTime TimeToTake;
        }

        /// <summary>
        /// Saved in catenaryGroupData. distanceToSubstation is a plain int with no range enforced
        /// here.
        /// </summary>
        [Serializable]
        public struct CatenaryGroupData
        {
            public bool earthed;
            public bool powered;
            public int distanceToSubstation;
            public string name;
        }

        /// <summary>
        /// Saved in catenarySuperGroupData, with a powered flag and a toResume time per named
        /// group.
        /// </summary>
        [Serializable]
        public struct CatenarySuperGroupData
        {
            public DateTime toResume;
            public bool powered;
            public string name;
        }

        /// <summary>
        /// Holds the communication queues. outgoing and incoming are queues of ConversationData,
        /// and dynamicIncoming maps a string key to a queue of its own. ConversationData is a
        /// struct, so each queue holds copies of the records, not references to them.
        /// </summary>
        [Serializable]
        public struct CommSystemData
        {
            public bool ringRepeat;
            public DateTime ringTarget;
            public DateTime timeToAutoKillConversation;
            public DateTime timeToTryAnswer;
            public Queue<ConversationData> outgoing;
            public Queue<ConversationData> incoming;
            public SerializableDictionary<string, Queue<ConversationData>> dynamicIncoming;
            public bool ringingActive;
            public bool callAttemptedAndNotAnswered;
            public bool autoSilencedTelerail;
            public bool autoSilencedCPZ;
        }

        /// <summary>
        /// The largest record: one per consist, held by value in the consists dictionary and also
        /// embedded whole in FreeShuntingRegionData.currentTrain. It reaches many types from other
        /// namespaces, among them MovementOrder, VehiclePhysics, RollingStockList, FreeShuntOrder
        /// and PathData. Every object in that graph must be serializable, or saving any consist
        /// fails. Its List and dictionary fields are references, so copying this struct shares them
        /// rather than duplicating them.
        /// </summary>
        [Serializable]
        public struct ConsistData
        {
            /// <summary>
            /// the unique ID for this consist in relation to the Steering ID stored in the Timetable DB
            /// </summary>
            public string SteeringID;

            public double acceleration;
            public List<string> ahead;
            public int backValueOfNextSignalTargetSpeed;
            public List<string> behind;
            public DateTime brakesAreNotReleasedBeforeTime;
            public bool callingAboutSignalWrongExit;
            public bool commCycle;
            /// <summary>
            /// Indicated whether this train will start counting down the wait when it is at platforms.
            /// </summary>
            public bool coupledPlatformStop;
            public string coupleTarget;
            public double CurrentDistancePerceived;
            public List<MovementOrder> currentOrders;
            public string CurrentSectionPerceived;
            public string CurrentSignalPerceived;
            public double currentSignalSpeed;
            public double CurrentTargetSpeedPerceived;
            public bool DefectiveEmergencyBrake;
            public bool departureApprovedAfterMO;
            public DateTime departureProcedureDelay;
            public bool didRunAwayFromCatenary;
            public bool didRunIntoEarthedCatenary;
            public bool didRunIntoPossession;
            public int direction;
            public double distance;
            public bool DoingCallOrder;
            public bool driverCommunication;
            public bool emergencyBrakeTriggered;
            public string exitFullName;
            public DateTime expectedTime;
            public bool fac;
            public DateTime failureTime;
            public bool FullPowerLoss;
            public string guid;
            public bool hasDriver;
            public bool hasPassedSignal;
            public string headedTowards;
            public string id;
            public double interval;
            public bool isAtPlatformStop;
            public bool isEngineeringTrain;
            public DateTime lastUpdate;
            public int length;
            /// <summary>
            /// Each marker is a MovementMarkerData holding a track name, a distance, a numeric
            /// reason and two strings.
            /// </summary>
            public List<SimLoadSave.MovementMarkerData> markers;
            public double maxTechAllowed;
            public bool mayProceedOutOfPossession;
            public int mode;
            public bool myLastSignalWasAYellowSignal;
            public bool needsToExecuteDepartureProcedure;
            public int nextSignalTargetSpeed;
            /// <summary>
            /// the track section that the train occupies at presentation time (with visibility effects)
            /// </summary>
            public string observedBlockOccupation;
            /// <summary>
            /// the name of the track section to which the consist believes that the signal which is visibile from its position belongs, as well as the visibility data
            /// </summary>
            public string observedBlockSectionIncVisibility;
            /// <summary>
            /// the name of the consist that is observed at the end of the train. If this is equal to the train ID, the train is visible and the whole thing is just to cache the result to avoid doing full searches
            /// </summary>
            public string observedConsist;
            /// <summary>
            /// the name of the last non-grey track element that is observed. If this is the same as 'blockOccupation', the train is visible (again, avoiding full searches)
            /// </summary>
            public string observedMarker;
            /// <summary>
            /// the name of the signal observed from the train. Does not respect the type of the track under the train, or the direction of the train.
            /// </summary>
            public string observedSignal;
            /// <summary>
            /// the visible signal distance at presentation time
            /// </summary>
            public string observedSignalDistanceIncVisibility;
            /// <summary>
            /// the visible signal name at presentation time
            /// </summary>
            public string observedSignalIncVisibility;
            public List<string> on;
            public List<string> onNetwork;
            public bool ordersLocked;
            public int overNextSignalTargetSpeed;
            public bool PartialPowerLoss;
            public double permitted;
            /// <summary>
            /// A VehiclePhysics object saved inside each consist; its own fields are stored by the
            /// formatter too.
            /// </summary>
            public Vehicles.VehiclePhysics physics;
            /// <summary>
            /// Contains the key for the station, and the platform at which the train is/will be.
            /// Migrated to V4: No longer used
            /// </summary>
            public List<PlatformItemData> platformStops;
            /// <summary>
            /// Contains the key for the station, and the platform at which the train has stopped, and the time of arriving and departing.
            /// </summary>
            public List<PlatformItemData> platformStopsActual;
            public List<PlatformItemData> platformStopsHistory;
            /// <summary>
            /// Contains the computed platform stop locations
            /// </summary>
            public SerializableDictionary<string, List<string>> platformCache;

            public int currentDelay;
            public List<MovementOrder> preparedOrders;
            public int previousNextSignalTargetSpeed;
            public List<StopTrackData> stopTracks;
            public bool readyToDie;
            public string route;
            public bool runningOnSight;
            public string signalAhead;
            public int spawnDirection;
            public DateTime spawnTime;
            public int spawnOnce;
            public string spawnTrack;
            public bool specialPullForwardTurnAround;
            public string specialPullForwardTurnAroundSignal;
            public bool specialReverseTurnAround;
            public double speed;
            public bool StackTrainHasReachedOfferPoint;
            public string stackWaitForSignal;
            public DateTime stationDepartTime;
            public DateTime timeAtWhichTrainStopped;
            public DateTime timeOut;
            public DateTime TimeTargetTrainCallsInForPower;
            public DateTime timeToBlowTrainWhistle;
            public DateTime timeToCallAboutBeingStopped;
            public DateTime TimeToCallAboutBeingStoppedAtVirtualSignal;
            public DateTime timeToCallAboutBeingStoppedforWrongSignalDirection;
            public DateTime timeToCallReadyForDeparture;
            public DateTime timeToTransferPreparedOrders;
            public string train_Type;
            public bool trainContinuesinWrongDirection;
            public string trainInstructions;
            public bool trainIsSendInWrongDirection;
            public Vehicles.RollingStockList vehicles;
            public bool waitForSignalAheadOfPlatform;
            public bool waitingOnStack;
            public bool waitingToCallAboutBeingStopped;
            public bool WarnOnceSetRouteBeforeReady;
            public bool wasInOverSpeedSituation;
            public bool wasStanding;
            public string wrongLineTargetTrack;
            public int driverType;

            public string startNX;
            public string endNX;

            public bool ForcedMoveToSuitablePlace;
            public int ForcedMoveDirectionOriginal;
            public int ForcedMoveDirection;

            public DateTime timeToExecuteSpurOrder;
            public DateTime timeToRequestSpurExit;
            public DateTime timeToTrySpurExit;

            public DateTime timeToTryTakeFreeShunt;
            public DateTime timeToCallRequestFreeShunt;
            public DateTime timeFreeShuntingWasAllowed;
            public RenviRen.MovementOrders.FreeShunting.FreeShuntOrder currentFreeShuntOrder;
            public Vehicles.Mode consistModeSetting;
            public bool iSeeATrainAheadBeforeFirstSignal;
            public int minutesDelayed;
            public Infrastructure.Spur.State spurState;
            public bool isStoppingAtStopLight;
            public bool hasStoppedAtStopLight;
            public string lastUILocation;
            public string extendedUIName;
            public List<string> woCrossings;
            public List<string> woCrossingsPrepared;
            public string currentDelayLocation;
            public DateTime timeToCallRequestExitFromNetworkStack;
            public DateTime timeToCallForShunting;
            public DateTime timetoCallRequestGLock;
            public DateTime timeToTakeGLock;
            public DateTime timetoCallAboutUnableToSetupGLock;
            public DateTime timeToCallAboutNocatenaryPower;
            public DateTime timeToCallAboutBeingRepaired;
            public DateTime timeToCallAboutSupervisorArrival;
            public DateTime timeToCallAboutSupervisorCompletion;
            public DateTime timeToCallAboutCrossingCrash;
            public double distanceToNextSignal;
            public Vehicles.AlarmState currentAlarmState;
            public bool independentAlarmStop;
            public DateTime timeFullPowerReturns;

            public string OriginalSpawnTrack;
            public bool isCrashedatCrossing;

            public string mostRecentRRCrossingCrashName;

            public int unit;

            public string RecentGLock;

            public string ExecutingGLockExitNewID;
            public bool ExecutingGLockExit;
            public int currentGLockLength;
            public string ExecutingGLockEntryGLockID;
            public bool ExecutingGLockEntry;
            public DateTime timeToCallInitialExternalEmergency;
            public DateTime timeToCallCompleteExternalEmergency;
            public DateTime timetoTriggerExternalEmergency;
            public bool CalledAboutShortPlatform;
            public Vehicles.WaitState waitingReason;
            public string callingOnFromSignal;
            public bool derailed;
            public AntsNestData antsNestData;
            public PathData CurrentRoutingPath;
            public PathData RoutingPath;

            public bool isTrainMovement;
            public bool turnAroundWhenStopped;
            public bool isBackingUp;
            public bool IsRequestedToStopASAP;
            public bool forceDriverToMoveToSignal;
            public List<string> woSignals;
        }

        /// <summary>
        /// Records one step of a conversation and is held in the CommSystemData queues. tag is
        /// typed object with tagType as a separate string, so any value put in tag must itself be
        /// serializable when the conversation is saved.
        /// </summary>
        [Serializable]
        public struct ConversationData
        {
            public CommConversation.CommSenderReceiver CommSender;
            public string guid;
            public string[] altTrains;
            public bool answered;
            public string calledTrain;
            public bool callingOutq;
            public string channel;
            public int decisionResult;
            public string endPointName;
            public bool handled;
            public bool hasPickupConditions;
            public string id; //this is the guid that links a complete conversation together
            public SerializableDictionary<string, string> macros;
            public bool option;
            public string selectedTrack;
            public string selectedTrain;
            public string startPointName;
            public int state;
            public DateTime target;
            public object tag;
            public string tagType;
            public string thisName;
            public int type;
            public string offerableTrainHeadedTowards;
            public int offerableTrainDirection;
            public string callerType;
            public string resultType;

            /// <summary>
            /// acts as the last item in the conversation (i.e. the person answering)
            /// </summary>
            public string callerID;

            public bool isAlarmCall;
            public bool isCommonCall;
            public bool isLocationCall;

            public bool usingPortoPhone;
            public bool usingLocal;
            public bool usingWalkie;

            public bool ringing;
            /// <summary>
            /// the frequency called from the UI OR the frequency selected for an incoming call
            /// </summary>
            public int frequency;
            /// <summary>
            /// a list of data for the RRC groups that report wrong crossings
            /// </summary>            
            public List<RRCGroupWOData> woCrossings;
            public string stack;
            /// <summary>
            /// a cache of information used for a call out machine conversation to determine if it already got created by another UI call
            /// </summary>
            public string cachedCallOutName;
            /// <summary>
            /// a cache of information used for a call out machine conversation to determine if it already got created by another UI call
            /// </summary>
            public CommSystem.Transceivers cachedCallOutFrom;
            /// <summary>
            /// a cache of information used for a call out machine conversation to determine if it already got created by another UI call
            /// </summary>
            public CommSystem.Transceivers cachedCallOutTo;
            public bool isIncomingAlarmCall;
            public CommConversation.ExternalEmergency EmergencyType;
            public string CallingTrain;
        }

        /// <summary>
        /// Held as a single value in coreSimData. The default constructor gives only activeRoutes
        /// and activeSignals new lists; every other list and dictionary field here stays null until
        /// assigned. Several other records live only inside it, among them SignalDimmerData,
        /// SwitchHeaterData, PanelMagnetData, TileButtonData, DistantSignalData and
        /// BridgeEventData.
        /// </summary>
        [Serializable]
        public struct CoreSimData
        {
            public bool powered;
            public List<string> notepadData;
            public string spawnTrackForCallingOut;
            public DateTime weatherUpdate;
            public List<string> activeRoutes;
            public List<string> activeSignals;
            public DateTime blinkTarget;
            public bool flop;
            public DateTime nextFailureTime;
            public bool once;
            public bool PowerChangeInEffect;
            public bool PreventMagnifierUpdate;
            public int revokationCount;
            public bool crossingBuzzerPlaying;

            /// <summary>
            /// controls the rate-limiting of crossing horn abilities to two sounding horn events per minute
            /// </summary>
            public bool buzzingIsActive;
            public string LastCalledTrainID;
            public int currentErrorNumber;
            public DateTime timeSwitchesStartedRunning;
            public double CurrentTemperature;
            public DateTime nextTemperatureUpdate;

            public List<SignalDimmerData> signaldimmers;
            public List<SwitchHeaterData> switchheaters;
            public SerializableDictionary<string, string> SwitchLockTrains;
            public DateTime TimeToSpawnSwitchLockTrains;
            public DateTime AutoRouteTimeTarget;
            public string Emergency_Station;
            public string Emergency_Platform;
            public string Emergency_TrainID;
            public string Emergency_TrainGuid;
            public int Emergency_TimesCalled;
            public DateTime Emergency_LockedUntil;
            public bool Emergency_EMSCalled;
            public bool Emergency_DispatcherNotifiedOfEmergency;
            public CommConversation.ExternalEmergency Emergency_Type;
            public string SwitchThrowChainData;
            public bool SwitchThrowChainDisabled;

            /// <summary>
            /// list that contains the other tracks that are holding a train waiting for this track
            /// THIS LIST IS FOR THE TARGET TRACK. USED TO START COUNTDOWN FOR TRAINS WAITING
            /// </summary>
            public SerializableDictionary<string, List<string>> routeWatchLists;
            /// <summary>
            /// list of the tracks that require locking in order to secure enough space for an incoming train.
            /// </summary>
            public List<string> routeLockTrackChain;
            public DateTime routeLockTrackChainTimer;
            /// <summary>
            /// Values are RouteList.RouteSettingVariables, a type from elsewhere that must be
            /// serializable for this dictionary to save.
            /// </summary>
            public SerializableDictionary<string, RouteList.RouteSettingVariables> toCallShuntRoutes;
            public int switchesRunningCounter;
            public List<PanelMagnetData> panelMagnets;

            public List<TileButtonData> tileButtonData;
            public GroupButtonControllerData groupButtonControllerData;
            public List<DistantSignalData> distantSignals;
            public int CurrentExpertLevel;
            public List<BridgeEventData> BridgeEvents;
            public DateTime BridgeScheduleLastUpdated;

        }

        /// <summary>
        /// Kept only inside CrossingGroupData.crossings; there is no top-level list of these
        /// records.
        /// </summary>
        [Serializable]
        public struct CrossingData
        {
            public string ID;
            public int ApproachingTrainDirection;
            public List<string> ApproachingTrainQueue;
            public double DepartingDistance;
            public int DepartingDirection;
            public bool shouldBeClosedForRouteFromDarkTerritory;
            public bool OccupiedByTrain;
            public DateTime shouldBeClosedHysteresis;
            public bool shouldBeClosed;
            public bool shouldBeClosedForRoute;
            public bool CloseRequested;
            public bool KeepClosed;
            public bool RouteLocked;
            public bool DontCloseAutomatically;
            public bool CloseAndLockRequestByRoute;
            public List<string> TrainsThatRequestedClosure;
            public bool backUpCloseRequested;
        }

        /// <summary>
        /// Saved in crossingGroupData. Each group carries its crossings list, so crossing state is
        /// saved and restored together with its group.
        /// </summary>
        [Serializable]
        public struct CrossingGroupData
        {
            public string ID;
            public bool AlarmRaised;
            public DateTime MaximumClosureExpiryTime;
            public DateTime TimeToBecomeUnsafe;
            public DateTime TimeClosed;
            public DateTime TimeToProceedToNextMode;
            public DateTime TimeToStartAlarm;
            public int Status;
            public RRCrossingGroup.RRCrossingAlarm alarmStatus;
            public bool previousWarn;
            public bool WillCrash;

            public bool defective;

            public List<CrossingData> crossings;

            public bool KeepClosed;

        }


        /// <summary>
        /// Describes a call by data only. callSite is a string, while obj and callingArgs are
        /// ObjMetaData, so every object held in an ObjMetaData.value must be serializable for the
        /// save to succeed.
        /// </summary>
        [Serializable]
        public struct DelegateObj
        {
            public ObjMetaData obj;
            public ObjMetaData[] callingArgs;

            public bool completed;
            public DateTime callTime;
            public string callSite;
            /// <summary>
            /// should always be empty. left here for compliance
            /// </summary>            
            public string conditionSite;
            /// <summary>
            /// should always be empty. left here for compliance
            /// </summary>            
            public ObjMetaData[] conditionArgs;
        }

        /// <summary>
        /// Kept in CoreSimData.distantSignals. It links a signal name to a next main signal by name
        /// and stores the distance as an int.
        /// </summary>
        [Serializable]
        public struct DistantSignalData
        {
            public string name;
            public string NextMainSignal;
            public bool IsFixed;
            public int DistanceToNextSignal;
        }

        /// <summary>
        /// Saved in endbuttonData under the key EndButtonData.
        /// </summary>
        [Serializable]
        public struct EndButtonData
        {
            /// <summary>
            /// The index of this ENDButton. Some management is done by TWO numbers: 1. Where this number is equal or below 400, it is an ordinary ENDButton. 2. Where number exceeds 400, it is AZP Button
            /// </summary>
            public int number;
            /// <summary>
            /// Only relevant for AZP-type buttons - indicates whether the button as a hook placed on it.
            /// </summary>
            public bool hook;
            /// <summary>
            /// Only relevant for AZP-type buttons - indicates whether the button as a label placed on it.
            /// </summary>
            public bool label;
        }

        /// <summary>
        /// id is a Guid, so each record carries its own identity, whatever its position in
        /// engineeringWorks.
        /// </summary>
        [Serializable]
        public struct EngWorkData
        {
            public bool stale;
            public DateTime startTime;
            public DateTime endTime;
            public string site;
            public int type;
            public bool active;
            public bool calling;
            public bool complete;
            public DateTime timeToEarth;
            public DateTime timeToComplainAboutElectrocution;
            public Guid id;
        }

        /// <summary>
        /// Found only in SwitchData.FlankRequestedByRoute, pairing a route name and a track name
        /// with a Switch.State value.
        /// </summary>
        [Serializable]
        public struct FlankRequestData
        {
            public string route;
            public Infrastructure.Switch.State state;
            public string track;
        }

        /// <summary>
        /// Saved in freeShuntSwitchData. physicalState is an enum from FreeShunt, while
        /// sendbuttonstate is a plain int.
        /// </summary>
        [Serializable]
        public struct FreeShuntSwitchData
        {
            public string ID;
            public UI.Buttons.FreeShunt.PhysicalState physicalState;
            public bool silent;
            public int sendbuttonstate;
        }

        /// <summary>
        /// currentTrain holds a full ConsistData by value, so it cannot be null; with no train
        /// assigned it is a default ConsistData. sequences holds SequenceData records, and sequence
        /// is a separate int.
        /// </summary>
        [Serializable]
        public struct FreeShuntingRegionData
        {
            public string Name;
            public bool locked;
            public FreeShuntingRegion.LogicalState state;
            public DateTime timeToUnlock;
            public ConsistData currentTrain;
            public DateTime timeToFinishFreeShunting;
            public bool hasTrain;
            public int sequence;
            public List<SequenceData> sequences;
        }

        /// <summary>
        /// Saved in glockData. tracks holds GLockItemData values, each with a lock time, a track
        /// name and an unlock time.
        /// </summary>
        [Serializable]
        public struct GLockData
        {
            public string ID;
            public GLock.LogicalState sendButtonState;
            public GLock.PhysicalState physState;
            public GLock.LogicalState logState;
            public bool HasStoredSendButtonState;
            public bool PreviousLocked;
            public List<GLockItemData> tracks;
        }

        /// <summary>
        /// Saved in greaseTourData with two target times, a start time, an active flag and an int
        /// index.
        /// </summary>
        [Serializable]
        public struct GreaseTourData
        {
            public string name;

            public DateTime WalkingTimeTarget;
            public DateTime CallTimeTarget;
            public DateTime StartTime;
            public bool Active;
            public int Index;
        }

        /// <summary>
        /// Held in CoreSimData.groupButtonControllerData, pairing a list of TileButtonData with a
        /// list of named counters.
        /// </summary>
        [Serializable]
        public struct GroupButtonControllerData
        {
            public List<TileButtonData> buttonData;
            public List<GroupCounterData> counterData;
        }

        /// <summary>
        /// A name and an int value, used in GroupButtonControllerData.counterData.
        /// </summary>
        [Serializable]
        public struct GroupCounterData
        {
            public string Name;
            public int Value;
        }

        /// <summary>
        /// Each ButtonState field holds one button, and the pad_ fields cover ten digit keys plus
        /// TR and TFN. The whole struct is saved as one value under hglCommModelData, so all its
        /// buttons are restored together.
        /// </summary>
        [Serializable]
        public struct HglCommModelData
        {
            public bool defect;
            public bool waitingCalls;
            public ButtonState a_Button;
            public ButtonState phoneButton;
            public ButtonState uit_Button;
            public ButtonState kan_Button;
            public ButtonState mcn_Button;
            public ButtonState alg_Button;
            public ButtonState hc_Button;
            public ButtonState alarm_Button;
            public ButtonState test_Button;
            public ButtonState ov_Button;
            public ButtonState door_Button;
            /// <summary>
            /// the channel on which to receive a transmission. THIS IS NOT THE LAST CHANNEL USED FOR TRANSMISSION
            /// </summary>
            public int channelLeft;
            /// <summary>
            /// the channel on which to receive a transmission. THIS IS NOT THE LAST CHANNEL USED FOR TRANSMISSION
            /// </summary>
            public int channelRight;
            /// <summary>
            /// the ID of the train with which to communicate. THIS IS NOT THE LAST TRAIN USED FOR TRANSMISSION
            /// </summary>
            public string trainIDLeft;
            /// <summary>
            /// the ID of the train with which to communicate. THIS IS NOT THE LAST TRAIN USED FOR TRANSMISSION
            /// </summary>
            public string trainIDRight;
            public ButtonState pad_0;
            public ButtonState pad_1;
            public ButtonState pad_2;
            public ButtonState pad_3;
            public ButtonState pad_4;
            public ButtonState pad_5;
            public ButtonState pad_6;
            public ButtonState pad_7;
            public ButtonState pad_8;
            public ButtonState pad_9;
            public ButtonState pad_TR;
            public ButtonState pad_TFN;
            public ButtonState blankButton;
            public bool silence;
            public DateTime TimeTestComplete;
            public DateTime TimeToSwapAlarm;
            public bool testing;
            public bool testingTrainID;
            public List<string> recentTrains;
            public int CurrentRecentTrainID;
            public bool WorkLCDsBlink;

        }

        /// <summary>
        /// Used in ConsistData.markers. reason is a plain int, and track, platform and order are
        /// stored as strings.
        /// </summary>
        [Serializable]
        public struct MovementMarkerData
        {
            public string track;
            public double distance;
            public int reason;
            public string platform;
            public string order;
        }

        /// <summary>
        /// Tracks maps string keys to ints, and AcceptedTrains maps strings to strings. Records of
        /// this type sit in the one list a load may replace with an empty list.
        /// </summary>
        [Serializable]
        public struct NetworkStackData
        {
            public string ID;
            public SerializableDictionary<string, string> AcceptedTrains;
            public SerializableDictionary<string, int> Tracks;
            public bool CallInProgress;
            public string CurrentUnannouncedTrain;
            public DateTime TimeToCallComplainTrainUnannounced;
            public DateTime TimeToCallOfferTrain;
        }

        /// <summary>
        /// value is typed object, so whatever it holds is saved through its own run-time type and
        /// must be serializable. obj and objType are plain strings stored beside it.
        /// </summary>
        [Serializable]
        public struct ObjMetaData
        {
            public object value;
            public string obj;
            public string objType;
        }

        /// <summary>
        /// Found in StackData.offered, with a consist string and an offered flag per entry.
        /// </summary>
        [Serializable]
        public struct OfferedTrains
        {
            /// <summary>
            /// The string representation of this train consist
            /// </summary>
            public string consist;
            /// <summary>
            /// Flag that states whether this train has already been offered into the stack and awaits entry
            /// </summary>
            public bool offered;
        }

        /// <summary>
        /// Kept in CoreSimData.panelMagnets. Location and BackColor are System.Drawing structs,
        /// stored by value with each magnet.
        /// </summary>
        [Serializable]
        public struct PanelMagnetData
        {
            public string Name;
            public System.Drawing.PointF Location;
            public string Text;
            public System.Drawing.Color BackColor;
        }

        /// <summary>
        /// Saved in parallelConnectorData. state is a plain int, and source and destination are
        /// names stored as strings.
        /// </summary>
        [Serializable]
        public struct ParallelConnectorData
        {
            public string name;
            public bool danger;
            public string source;
            public string destination;
            public int state;
        }


        /// <summary>
        /// Used for ConsistData.CurrentRoutingPath and RoutingPath, both embedded by value.
        /// pathItems is an ordered list of PathItemData, and Priority is a uint, so it cannot be
        /// negative.
        /// </summary>
        [Serializable]
        public struct PathData
        {
            public List<PathItemData> pathItems;
            public int DB_ID;
            public string Guid;
            public string Name;
            public Vehicles.Direction PathDirection;
            public uint Priority;
        }

        /// <summary>
        /// One step of a PathData: a track name and whether a platform stop applies there.
        /// </summary>
        [Serializable]
        public struct PathItemData
        {
            public string track;
            public bool platformStop;
        }

        /// <summary>
        /// Saved in pasData. currentTargets is a list of System.Drawing.Point values, and the rest
        /// are flags, indices and two times.
        /// </summary>
        [Serializable]
        public struct PlatformAnnounceSystemData
        {
            public List<System.Drawing.Point> currentTargets;
            public DateTime time;
            public int destination;
            public bool startButton;
            public bool stopButton;
            public bool resetButton;
            public string id;
            public int selectedIndex;
            public int selectedSubIndex;
            public bool readingButton;
            public DateTime timeReadComplete;
        }

        /// <summary>
        /// Used in ConsistData.platformStops, platformStopsActual and platformStopsHistory, and in
        /// TimeTableItemData.platformStops. trainType is a byte, so it holds 0 to 255.
        /// </summary>
        [Serializable]
        public struct PlatformItemData
        {
            public DateTime arrive;
            public DateTime depart;
            public string platform;
            public PlatformItem.PlatformStopType stopType;
            public bool visited;
            public string uiinfo;
            public int delay;
            public int cardID;
            public byte trainType;
        }

        /// <summary>
        /// Saved in platformStopButtonData, with one lit flag per button ID.
        /// </summary>
        [Serializable]
        public struct PlatformStopButtonData
        {
            public string ID;
            public bool Lit;
        }
        /// <summary>
        /// Saved in powerCycleManagerData with three timers and three flags per manager id.
        /// </summary>
        [Serializable]
        public struct PowerCycleManagerData
        {
            public string id;
            public DateTime timeToCutPower;
            public bool powerChangeInEffect;
            public bool powered;
            public bool switchReset;
            public DateTime timeToResumePower;
            public DateTime timeToResetSwitches;
        }

        /// <summary>
        /// Used in ConversationData.woCrossings and as the list values of RedCapData.lists.
        /// </summary>
        [Serializable]
        public struct RRCGroupWOData
        {
            /// <summary>
            /// The ID of the RRCrossingGroup object
            /// </summary>
            public string group;
            /// <summary>
            /// The display name for UI display. DOES NOT CORRESPOND TO .group
            /// </summary>
            public string displayName;
        }

        /// <summary>
        /// Saved in crossingBoxData, with one flag per named box.
        /// </summary>
        [Serializable]
        public struct RRCrossingBoxData
        {
            public string name;
            public bool switchDepressed;
        }

        /// <summary>
        /// calls is keyed by RedCapItem values rather than strings, so that type must be
        /// serializable too. lists maps string keys to lists of RRCGroupWOData.
        /// </summary>
        [Serializable]
        public struct RedCapData
        {
            public string ID;
            public SerializableDictionary<RedCapItem, DateTime> calls;
            public SerializableDictionary<string, List<RRCGroupWOData>> lists;
            public bool CallInProgress;
        }

        /// <summary>
        /// The value type of routeData. It carries its own hash string next to the active flag,
        /// revoke time and beep flag.
        /// </summary>
        [Serializable]
        public struct RouteData
        {
            public string hash;
            public bool active;
            public DateTime revokeTarget;
            public bool needsToBeep;
        }

        /// <summary>
        /// Used in RouteCompleteData.items and SwitchData.AutoFlankItems. element is a name, type
        /// says which kind of element it names, and state is a Switch.State value.
        /// </summary>
        [Serializable]
        public struct RouteItemData
        {
            public string element;
            public RouteItemDataType type;
            public Infrastructure.Switch.State state;
        }

        /// <summary>
        /// Backed by a byte, so Track is 0, Switch is 1 and Signal is 2. Enums are saved as their
        /// numbers, so reordering these members would change the meaning of saved routes.
        /// </summary>
        public enum RouteItemDataType : byte
        {
            Track,
            Switch,
            Signal
        }

        /// <summary>
        /// Saved under scheduleData. The default constructor leaves all three dictionaries and
        /// spawnLog null.
        /// </summary>
        [Serializable]
        public struct ScheduleData
        {
            public int extraTrainsNumber;
            public DateTime lastAdded;
            public bool lateNightTripWire;
            public SerializableDictionary<string, int> dirChangeConversations;
            /// <summary>
            /// The value type of spawnAttemptAlternatives, pairing a track name with an int
            /// timetable item.
            /// </summary>
            [Serializable]
            public struct SpawnAttemptAlternative
            {
                public string track;
                public int timeTableItem;
            }
            public SerializableDictionary<string, SpawnAttemptAlternative> spawnAttemptAlternatives;

            public SerializableDictionary<string, List<MovementOrder>> SoftOrders;
            /// <summary>
            /// Declared internal, but field-based serialization stores non-public fields as well,
            /// so the spawn log is saved and restored with the schedule.
            /// </summary>
            internal List<TimeTable.Schedule.SpawnLogItem> spawnLog;
        }

        /// <summary>
        /// Saved in sectionData. occupyingTrains is a Queue, saved with its items as strings.
        /// directionFlag and visualDirection are plain ints.
        /// </summary>
        [Serializable]
        public struct SectionData
        {
            public string description;

            public int leftLight;
            public int rightLight;

            public int directionFlag;
            public int visualDirection;

            public Queue<string> occupyingTrains;

            /// <summary>
            /// This is the ONLY place to set an active spur for a section. IT IS CACHED.
            /// </summary>
            public string activeSpur;

            public bool MustHangOnVCVLSelector;
            public Section.CallForTrains CallForTrains;
            public string selector;

        }

        /// <summary>
        /// Used in FreeShuntingRegionData.sequences, with a number, an index and two flags.
        /// </summary>
        [Serializable]
        public struct SequenceData
        {
            public int number;
            public bool deregistered;
            public bool doneNotified;
            public int index;
        }

        /// <summary>
        /// Saved in serialConnectorData; group and feeder are single strings.
        /// </summary>
        [Serializable]
        public struct SerialConnectorData
        {
            public string name;
            public bool danger;
            public string group; //the PNs, CAPs and BTSCs that are contained
            public string feeder; //the feeders that are getting fed
            public int state;
        }


        /// <summary>
        /// Saved as one value under settingsData. A default value, as made by the SimLoadSave
        /// constructor, has 0 in every int, false in every flag, null strings and (0,0) delay
        /// ranges.
        /// </summary>
        [Serializable]
        public struct SettingsData
        {
            /// <summary>
            /// Numer of TRACKS (not actual segments) between trains that will generate the necessary delay. always to be shown in the UI in its actual range (0.25-2.5), multiplied by 4
            /// </summary>
            public int Difficulty;
            /// <summary>
            /// The probability of engineering works occuring (a value between 1 and 40) that represents 1/value chance of it happening (1=100%,40=2.5%)
            /// </summary>
            public int EngineeringWorks;
            /// <summary>
            /// The probability of switch greasing occuring (a value between 0 and 40) that represents 1/value chance of it happening (1=100%,40=2.5%)
            /// </summary>
            public int SwitchGreasing;
            /// <summary>
            /// The probability of some number of consecutive signals on a track section failing (a value between 0 and 40) that represents 1/value chance of signal failures occuring (1=100%,40=2.5%)
            /// </summary>
            public int Irregularities;
            /// <summary>
            /// The probability of a track section getting stuck with a random delay a value between 0 and 40) that represents 1/value chance of signal failures occuring (1=100%,40=2.5%)
            /// </summary>
            public int Delays;
            /// <summary>
            /// The probability of a train getting a SMALL delay (a value between 0 and 40) that represents 1/value chance of signal failures occuring (1=100%,40=2.5%)
            /// </summary>
            public int SmallDelays;
            /// <summary>
            /// The probability of a train getting a MEDIUM delay (a value between 0 and 40) that represents 1/value chance of signal failures occuring (1=100%,40=2.5%)
            /// </summary>
            public int MediumDelays;
            /// <summary>
            /// The probability of a train getting a LONG delay (a value between 0 and 40) that represents 1/value chance of signal failures occuring (1=100%,40=2.5%)
            /// </summary>
            public int LongDelays;

            public System.Drawing.Point SmallDelayRange;
            public System.Drawing.Point LongDelayRange;
            public System.Drawing.Point MediumDelayRange;


            public bool DelaysUsed;

            public string TimeTablePath;
            public bool UseDefaultTimeTable;
            public int ExtraTrains;
            public int StationDwelling;

            public int PoorWeather;
            public string PreferredTimeTable;

            //EXPERT INDIVIDUALS
            public bool CatenaryExpert;
            public bool SuperRouteExpert;
            public bool TrainWaitingExpert;
            public bool TimetableInfoExpert;
            public bool MovementOrdersExpert;
            public bool TrainMustBeStoppedToGetOrdersExpert;
            public bool DeletePrepOrdersExpert;
            public bool CoopExpert;
            public bool RouteToStackExpert;
            public bool CommunicationCompleteExpert;
            public bool StaffConfirmExpert;
            public bool StabledTrainsExpert;
            public bool TurnaroundIgnoreExpert;
            public bool OfferMovingExpert;
            public bool ConversationAutoHideExpert;
            public bool CommunicationAutoHideExpert;
            public bool WrongLineOfferExpert;
            public bool TrainLocationExpert;
            public bool RouteSetAudibleExpert;
            public bool RouteSetAudibleSemiExpert;
            public bool NeighbourNotifyDelayExpert;
            public bool RingOnceExpert;
            public bool LocationStopExpert;
            public bool PauseWhenInactiveExpert;
            public bool CrossingWindowExpert;
            public bool TNVExpert;
            public bool DelayFullRowHighlight;
            public bool RingCancelExpert;
            public bool DispatcherScreenExpert;
            public bool DispatcherScreenSwapExpert;

            public int DelayAnnounceThreshold;
        }

        /// <summary>
        /// Saved in sharedLightData, with the previous lit state per id.
        /// </summary>
        [Serializable]
        public struct SharedLightData
        {
            public string id;
            public bool previousLit;
        }

        /// <summary>
        /// Saved in signalData. Several fields link to other elements by name only, such as route,
        /// firstTrack, nextMainSignal, RouteLock and OverlapRoute, so these records hold no object
        /// references.
        /// </summary>
        [Serializable]
        public struct SignalData
        {
            public string description;
            public bool dangerlabel;
            public int labelOrientation;

            public string route;
            /// <summary>
            /// this is the ONLY cache available for the displayed signal. 
            /// UPON SIGNAL BEING RESET, this setting should be SET TO 16 (GREY)
            /// </summary>
            public int visualaspect;
            public bool enabledForProceed;
            public bool wasProceed;
            public bool powered;
            public int targetSpeed;
            public DateTime timeToProceed;

            /// <summary>
            /// This setting is used by the Signal class to base its Timer object (instantiated when some safety condition is met which subsequently chains the "delay proceed" method) on which eearlier was established in the Route class sequence
            /// </summary>
            public int millisecondsToDelay;

            public string firstTrack;
            public string freeShuntingRegion;
            public bool AutoModeActivated;
            public bool routeRequiresOverlap;

            /// <summary>
            /// This setting controls how the relays are driven from ARS.
            /// </summary>
            public bool SubsidiaryActivated;
            public DateTime SubsidiaryActivatedTimer;

            /// <summary>
            /// This setting controls how the relays are driven from ARS IF there is a parallel track in operation.
            /// </summary>
            public bool SubsidiaryToWrongLineActivated;

            /// <summary>
            /// This setting has the same meaning as SubsidiaryActivated except it disables it specifically for the ROS Signalling condition.
            /// </summary>
            public bool SubsidiaryForROSActivated;

            public int nextMainSignalDistance;
            public DateTime RelayDelayer;
            public string nextMainSignal;

            /// <summary>
            /// Stores the most recently filled-in value of OverlapRouteLengthRequested into the Signal object, from the Route object
            /// </summary>
            public int OverlapRouteLengthRequested;
            public DateTime OverlapAutomaticReleaseTime;
            public bool overlapOK;
            public DateTime AutoModeExpiryTime;
            public bool AutoModeAttempted;
            public string RouteLock;
            public string OverlapRoute;
            public DateTime CoverSignalTimer;
            public bool CoverNeedsToStayAtStop;
            public bool CoverManuallyPutToStop;


            public bool AutoModeAlarmSilenced;
        }

        /// <summary>
        /// Kept in CoreSimData.signaldimmers, with an int position per named dimmer.
        /// </summary>
        [Serializable]
        public struct SignalDimmerData
        {
            public string name;
            public int position;
        }

        /// <summary>
        /// Saved in stackData. helpers holds StackHelper objects from another namespace, which must
        /// be serializable; offered holds OfferedTrains entries.
        /// </summary>
        [Serializable]
        public struct StackData
        {
            public string name;
            public bool expectingTrain;
            public List<RenviRen.Vehicles.StackHelper> helpers;
            public DateTime timeToAllowRoute;
            public DateTime timeToSetDirFlag;
            public DateTime timeToSetRoute;
            public DateTime timeToTryOffer;
            public List<OfferedTrains> offered;
            public int coopButtonState;
            public bool routeSettingAllowed;
        }


        /// <summary>
        /// Saved in stopthruData. Type is a StopThru.ButtonType enum, saved as its number.
        /// </summary>
        [Serializable]
        public struct StopThruData
        {
            public string ID;
            public bool Lit;
            public StopThru.ButtonType Type;
        }

        /// <summary>
        /// Used in ConsistData.stopTracks, pairing a track name with an int time.
        /// </summary>
        [Serializable]
        public struct StopTrackData
        {
            public string track;
            public int time;
        }

        /// <summary>
        /// Saved in switchData. state, commandedState, DesiredState and stateRealLife are separate
        /// ints, each saved as it is. AutoFlankItems and FlankRequestedByRoute are lists that may
        /// be null.
        /// </summary>
        [Serializable]
        public struct SwitchData
        {
            public DateTime targetTime;
            public string description;
            public int routes;
            public bool forcedLocked;
            public int state;
            public int commandedState;
            public int DesiredState;
            public int stateRealLife;
            public bool linkedTrackOccupied;
            public bool specialRouteLock;
            public bool events;
            public bool powered;
            public bool partnerLocked;
            public bool lockedForFreeShunting;
            public bool lockedForFlank;
            public bool lockedAsSwitchNotInRoute;
            public bool manualLocked;
            public int RouteStatus;

            public bool IsZwieschutzWeiche;
            public bool WasZwieschutzWeiche;
            public bool IsTrailed;
            public DateTime RunningTimeForZwieschutz;
            public Infrastructure.Switch.EngineState SwitchEngineState;

            public List<RouteItemData> AutoFlankItems;
            public List<FlankRequestData> FlankRequestedByRoute;
        }


        /// <summary>
        /// Kept in CoreSimData.switchheaters, with a SwitchHeater.Position per named heater.
        /// </summary>
        [Serializable]
        public struct SwitchHeaterData
        {
            public string name;
            public SwitchHeater.Position position;
        }

        /// <summary>
        /// Saved in switchKeyData, with a Danger flag, an int state and the OffAfterDisparity flag.
        /// </summary>
        [Serializable]
        public struct SwitchKeyData
        {
            public string description;
            public bool Danger;
            public int state;

            public bool OffAfterDisparity;
        }

        /// <summary>
        /// Used in both CoreSimData.tileButtonData and GroupButtonControllerData.buttonData. Collar
        /// is an enum from Common.TileTypes.
        /// </summary>
        [Serializable]
        public struct TileButtonData
        {
            public string Hash;
            public Common.TileTypes.CollarKind Collar;
        }

        /// <summary>
        /// Stored in both timeTableItemData and referenceTableItemData. It holds seven separate
        /// weekday flags, a speed of type Int16 limited to -32768..32767, and orders as a list of
        /// MovementOrder objects that must be serializable.
        /// </summary>
        [Serializable]
        public struct TimeTableItemData
        {
            public bool altRequested;
            public List<string> attemptedTracks;
            public int consistTemplate;
            public bool couldNotSpawn;
            public int dbID;
            public bool delayAnnounced;
            public bool delayed;
            public string destination;
            public bool dirChangeRequested;
            public string end_nx;
            public string entryPoint;
            public DateTime entryPoint_time;
            public DateTime sortingTime;
            public DateTime expected;
            public bool extra;
            public bool extraAnnounced;
            public int extraOrdinaryDirection;
            public string[] extraOrdinaryTracks;
            public bool fac;
            public bool friday;
            public string headedTowards;
            public bool isEngineeringTrain;
            public double minutesDelayed;
            public bool monday;
            public DateTime nextSpawnAttempt;
            public List<MovementOrder> orders;
            public string origin;
            public string originalEntryPoint;
            public int pathTempalteID;
            public DateTime periodEnd;
            public DateTime periodStart;
            public List<PlatformItemData> platformStops;
            public string RawPlatformDataString;
            public bool saturday;
            public int spawnAttempts;
            public bool spawned;
            public Int16 speed;
            public bool doNotTakeMOOnRenumber;
            public bool stale;
            public string start_nx;
            public bool sunday;
            public bool thursday;
            public string steering_id;
            public string train_id;
            public string trainInstructions;
            public int trainModel;
            public string trainType;
            public bool tuesday;
            public bool wednesday;
            public bool authorized;
            public bool authCallinProgress;
            public bool authCallOnce;
            public int driverType;
            public bool refused;
            public double DelayLambdaWeekends;
            public double DelayLambdaWorkDays;
            public int dependsOnTrain;
            public int dependsOnDelay;
            public string CrossingWithTrain;
        }

        /// <summary>
        /// Saved in trackData. Most links to neighbouring elements, such as rightTrack, leftTrack,
        /// signal and the cascade fields, are names stored as strings.
        /// </summary>
        [Serializable]
        public struct TrackData
        {

            public string Description;
            public string Reserved;
            public bool catenaryEarthed;
            public bool catenaryPowered;
            public bool powered;
            public string CatenaryGroup;
            /// <summary>
            /// C# is case-sensitive, so lastDespawnedTrainID and LastDespawnedTrainID below are two
            /// separate fields, each saved under its own name.
            /// </summary>
            public string lastDespawnedTrainID;
            public string Platform;

            public string Bridge;

            public bool SpawningDisabled;
            public string LastDespawnedTrainID;


            public int routeCount;
            public int occupation;
            public int Direction;
            public int MaxSpeed;
            public int RatedSpeed;
            public string HeadedTowardsRight;
            public string HeadedTowardsLeft;
            public bool WrongLineWorkingIsActive;

            public bool ShortCutPlaced;
            public bool PossessionGiven;

            public bool SpawnRequestRequired;
            public DateTime OccupationTime;
            public RouteState RouteStatus;
            public int expireTimeStopOption;
            public DateTime timeStopOptionWillExpire;

            public string TrainBeingSetToNeighbour;
            public string ui_train_id;
            public string backValue_ui_train_id;
            public string beeper;
            public string rightTrack;
            public string leftTrack;
            public string signal;
            public string WrongLineWorkingReserved;
            public string cascadeToRight;
            public string cascadeToLeft;
            public string cascadeFromLeft;
            public string cascadeFromRight;



            public List<string> protections;

            public DateTime platformTime;
            public int currentPlatformCode;
            public int targetPlatformCode;
            public DateTime TimeSpontanuousOccupationDisappears;
            public DateTime TimeLampWillBeActiveAgain;
            public DateTime BuzzingDisabledUntil;
            public bool lampIsDefective;

            /// <summary>
            /// the direction assigned to this track over which a consist is centred and has authority to move.
            /// defaults to UNDEFINED
            /// </summary>
            public Vehicles.Direction routeDirection;

            public DateTime BuzzingTimer;
            public DateTime CTAScrollOverrideTime;
            public DateTime CTATrainTypeScrollOverrideTime;
            public bool hiddenLockForFouling;
            public string TimeTableAbbr;

            public string Spur;
            public string SpurLeft;
            public string SpurRight;

            /// <summary>
            /// for management of points protecting a route
            /// </summary>
            public string route;
            /// <summary>
            /// for management of left-side multiple stop thru to prevent needless full-sims
            /// </summary>
            public string MultipleStopThruLeftRelevant;
            /// <summary>
            /// for management of right-side multiple stop thru to prevent needless full-sims
            /// </summary>
            public string MultipleStopThruRightRelevant;
            public List<string> OccupyingTrains;
            public bool ManualLock;
        }

        /// <summary>
        /// Saved in trackIrregularityData, with a start time, an end time and an inProgress flag
        /// per track.
        /// </summary>
        [Serializable]
        public struct TrackIrregularityData
        {
            public string track;
            public DateTime startTime;
            public DateTime endTime;
            public bool inProgress;
        }

        /// <summary>
        /// This and the two VCVL records below each hold an enum state from their own class, stored
        /// as its number.
        /// </summary>
        [Serializable]
        public struct VCVLSignalSelectorData
        {
            public VCVLSignalSelector.VCVLSignalSelectorState state;
            public string id;
            public bool danger;
            public string LockedSection;
        }

        [Serializable]
        public struct VCVLSmallSignalSelectorData
        {
            public VCVLSmallSignalSelector.VCVLSmallSignalSelectorState state;
            public string id;
            public bool danger;
            public string LockedSection;
        }

        [Serializable]
        public struct VCVLSwitchKeyData
        {
            public VCVLSwitchKey.VCVLSwitchState state;
            public string id;
            public bool danger;
        }

        /// <summary>
        /// Saved in visibilityGroupData, with a double visibility and an int state per named group.
        /// </summary>
        [Serializable]
        public struct VisibilityGroupData
        {
            public string name;
            public double visibility;
            public int state;
        }

    }
}
