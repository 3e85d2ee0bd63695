-- Rebuild the database from this script: rm -f hengelo_timetable.db && sqlite3 hengelo_timetable.db < hengelo_timetable.sql

-- The timetable of Hengelo (made up). The engine reads it through Common.Parsing.DBXFer, which opens
-- this file with SQLite; every table and column below is one the engine queries by name.
-- Types: INTEGER for whole numbers, BOOLEAN for yes/no (0/1), REAL for fractions, TEXT for names,
-- DATETIME as 'yyyy-MM-dd HH:mm:ss' text (a time of day is read on the date 1899-12-30).

-- One row: the timetable's author, creation date and version (a GUID). A saved game must match it.
CREATE TABLE MetaTable (
    AUTHOR TEXT NOT NULL,
    DATECREATED DATETIME NOT NULL,
    VERSION TEXT NOT NULL,
    COMMENTS TEXT
);

-- Expert levels: rows would raise the level dialog at start; Hengelo has none.
CREATE TABLE ExpertLevels (
    ID INTEGER PRIMARY KEY,
    RejectSeries TEXT,
    Title_EN TEXT, Title_NL TEXT, Title_DE TEXT,
    Description_EN TEXT, Description_NL TEXT, Description_DE TEXT
);

-- Dates that run as another day of the week (SpecialDateDayOfWeek: 0 Sunday .. 6 Saturday).
CREATE TABLE SpecialDates (
    ID INTEGER PRIMARY KEY,
    SpecialDateDescription_EN TEXT, SpecialDateDescription_NL TEXT, SpecialDateDescription_DE TEXT,
    SpecialDateDayOfWeek INTEGER,
    SpecialDate DATETIME
);

-- Vehicles: length in metres, speed in km/h, weights in tonnes, power in kW.
-- VehicleCoupleType: 0 general, 1 UIC screw coupling, 2 automatic (high), 3 automatic (low), 4 automatic (DB).
CREATE TABLE Vehicles (
    VehicleID INTEGER PRIMARY KEY,
    VehicleDescription TEXT NOT NULL,
    VehicleLength INTEGER NOT NULL,
    VehicleMaxSpeed INTEGER NOT NULL,
    VehicleCanCarryPassenger BOOLEAN NOT NULL,
    VehicleWeightUnloaded INTEGER NOT NULL,
    VehicleWeightLoaded INTEGER NOT NULL,
    VehicleHasTraction BOOLEAN NOT NULL,
    VehiclePower INTEGER,
    VehicleCoupleType INTEGER NOT NULL,
    VehicleHasPantoGraph BOOLEAN NOT NULL,
    VehicleIsPilotCar BOOLEAN,
    VehicleIsSteamLoco BOOLEAN NOT NULL,
    HasShuntRadio TEXT
);

-- Train physics, referred to by TimeTable.TrainPhysicsModelID. Decelerations and accelerations in m/s2,
-- brake release times in seconds.
CREATE TABLE TrainTypes (
    ID INTEGER PRIMARY KEY,
    TrainTypeDescription TEXT NOT NULL,
    TrainTypeMaxDeceleration REAL NOT NULL,
    TrainTypeNormalDeceleration REAL NOT NULL,
    TrainTypeMaxAcceleration REAL NOT NULL,
    TrainTypeAccelerationCorner REAL NOT NULL,
    TrainTimeReleaseBrakes INTEGER NOT NULL,
    TrainTimeReleaseEmergencyBrake INTEGER NOT NULL
);

-- The vehicles of one timetable train, in order (TimeTableID = TimeTable.ID).
CREATE TABLE Consists (
    TimeTableID INTEGER NOT NULL,
    VehicleID INTEGER NOT NULL REFERENCES Vehicles(VehicleID),
    Loaded BOOLEAN NOT NULL
);

-- Standard train formations, referred to by TimeTable.ConsistTemplateID (extra trains and spare trains use them).
CREATE TABLE ConsistTemplates (
    TemplateID INTEGER NOT NULL,
    VehicleID INTEGER NOT NULL REFERENCES Vehicles(VehicleID),
    Loaded BOOLEAN NOT NULL
);

-- Freight formations of a random length (template n is known as 10000 + n); none here.
CREATE TABLE FreightTemplates (
    TemplateID INTEGER NOT NULL,
    "Min" INTEGER NOT NULL,
    "Max" INTEGER NOT NULL,
    VehicleID INTEGER NOT NULL,
    PercentLoaded INTEGER NOT NULL
);

-- Spare trains kept in a stack; none here.
CREATE TABLE SpareTrains (
    StackID TEXT NOT NULL,
    PhysicsTemplateID INTEGER NOT NULL,
    ConsistTemplateID INTEGER NOT NULL,
    SpareTrainDescription TEXT NOT NULL,
    ChanceOfAvailability INTEGER NOT NULL
);

-- Trains standing in the yard at the start (read only with the StabledTrainsExpert setting); none here.
CREATE TABLE StabledTrains (
    TrainID TEXT,
    TrackID TEXT,
    TrackPosition INTEGER,
    Direction INTEGER,
    PhysicsID INTEGER,
    ConsistTemplateID INTEGER,
    IsStaffed BOOLEAN,
    LinkToTrainID INTEGER,
    StartAtMovementOrder INTEGER
);

-- Movement orders (renumber, turn round, couple, ...), read per MovementType; none here.
CREATE TABLE MovementOrders (
    ID INTEGER PRIMARY KEY,
    MovementType INTEGER NOT NULL,
    Train_ID_HARD INTEGER,
    Train_ID_SOFT TEXT,
    Predecessor_ID INTEGER,
    OrderTrack TEXT,
    OrderLocation TEXT,
    PeriodStart DATETIME,
    PeriodEnd DATETIME,
    RenumberID TEXT,
    RenumberUpdatesTNV BOOLEAN,
    CoupleID_Partner TEXT,
    CoupleNewID TEXT,
    CoupleDirection INTEGER,
    UncoupleIndex INTEGER,
    UncoupleLeftID TEXT,
    UncoupleRightID TEXT,
    UncoupleLeftDirection INTEGER,
    UncoupleRightDirection INTEGER,
    UncoupleLeftCallsIn BOOLEAN,
    UncoupleRightCallsIn BOOLEAN,
    NewDriverType INTEGER,
    NewDriverPrepTime INTEGER,
    PullUpSignal TEXT,
    StopShortDistance INTEGER,
    SpurName TEXT,
    MoveToTracks TEXT,
    FreeShuntRegion TEXT,
    FreeShuntSequence TEXT,
    FreeShuntSpotCarsNewID TEXT,
    FreeShuntSpotCarsNewDirection INTEGER
);

-- Path templates: rows of one PathID in driving order. The first row is the header: its TrackID is
-- "<name>_<number>" and its Direction (1 = eastbound, engine direction Right) is the path's; the
-- following rows are the tracks. TimeTable.PathTemplateID names the template a train follows.
CREATE TABLE PathTemplates (
    ID INTEGER PRIMARY KEY,
    TrackID TEXT NOT NULL,
    PathID INTEGER NOT NULL,
    IsPlatform BOOLEAN NOT NULL,
    Direction BOOLEAN NOT NULL
);

-- The path of one timetable train (TimeTableID = TimeTable.ID), tracks in driving order; the first
-- row's Direction is the path's. It replaces the train's path template.
CREATE TABLE Paths (
    TrackID TEXT NOT NULL,
    TimeTableID INTEGER NOT NULL,
    IsPlatform BOOLEAN NOT NULL,
    Direction BOOLEAN NOT NULL
);

-- Stop patterns a movement order can hand to a train: Itinerary in the TimeTableStops format, its
-- times offsets from the order's reference time.
CREATE TABLE TimeTablePathTemplates (
    ID INTEGER PRIMARY KEY,
    TrainPathDescriptionEN TEXT,
    TrainPathDescriptionNL TEXT,
    TrainPathDescriptionDE TEXT,
    TimeTableStopTemplate TEXT,
    TrainPathTrainType TEXT,
    TrainPathDestination TEXT,
    Itinerary TEXT
);

-- The trains. EntryPoint is a spawn track (type 10), EntryPoint_time its time of day; ExitPoint the
-- abbreviation of the neighbour the train is headed towards; Start_NX/End_NX the neighbours' names.
-- TimeTableStops: groups of six fields "station,platform,track,arrival,departure,board time"
-- (a missing time is --:--).
CREATE TABLE TimeTable (
    ID INTEGER PRIMARY KEY,
    Skip BOOLEAN NOT NULL,
    Train_ID TEXT NOT NULL,
    Steering_ID TEXT,
    PathTemplateID INTEGER,
    Monday BOOLEAN NOT NULL,
    Tuesday BOOLEAN NOT NULL,
    Wednesday BOOLEAN NOT NULL,
    Thursday BOOLEAN NOT NULL,
    Friday BOOLEAN NOT NULL,
    Saturday BOOLEAN NOT NULL,
    Sunday BOOLEAN NOT NULL,
    Train_Type TEXT NOT NULL,
    Origin TEXT,
    Destination TEXT,
    Start_NX TEXT NOT NULL,
    End_NX TEXT NOT NULL,
    DelayLambdaWorkDays REAL,
    DelayLambdaWeekend REAL,
    DoNotTakeMOOnRenumber BOOLEAN NOT NULL,
    EntryPoint TEXT NOT NULL,
    EntryPoint_time DATETIME NOT NULL,
    SortingTime DATETIME NOT NULL,
    ExitPoint TEXT,
    DriverType INTEGER,
    CrossingWithTrain TEXT,
    DependsOnTrain INTEGER,
    DependsOnDelay INTEGER,
    EngineeringTrain BOOLEAN,
    IsFACTrain BOOLEAN NOT NULL,
    ExtraOrdinaryTrack TEXT,
    ExtraOrdinaryDirection INTEGER,
    TrainPhysicsModelID INTEGER NOT NULL REFERENCES TrainTypes(ID),
    ConsistTemplateID INTEGER NOT NULL,
    Opmerking TEXT,
    PeriodStart DATETIME,
    PeriodEnd DATETIME,
    TimeTableStops TEXT
);

-------------------------------------------------------------------------------------------------
-- Rows
-------------------------------------------------------------------------------------------------

INSERT INTO MetaTable (AUTHOR, DATECREATED, VERSION, COMMENTS) VALUES
    ('Signals_Basic', '1974-10-01 00:00:00', '7f34e1b3-2eea-44f8-9e55-2c8e1241d7a4', 'Hengelo, winter timetable 1974/75 (made up)');

INSERT INTO Vehicles (VehicleID, VehicleDescription, VehicleLength, VehicleMaxSpeed, VehicleCanCarryPassenger,
        VehicleWeightUnloaded, VehicleWeightLoaded, VehicleHasTraction, VehiclePower, VehicleCoupleType,
        VehicleHasPantoGraph, VehicleIsPilotCar, VehicleIsSteamLoco, HasShuntRadio) VALUES
    (1, 'Two-car electric multiple unit',  52, 140, 1,  98, 110, 1, 1240, 2, 1, 1, 0, NULL),
    (2, 'Electric locomotive',             18, 150, 0, 108, 108, 1, 2360, 1, 1, 0, 0, NULL),
    (3, 'Passenger coach',                 26, 140, 1,  40,  46, 0, NULL, 1, 0, 0, 0, NULL),
    (4, 'Diesel locomotive',               14, 100, 0,  72,  72, 1,  660, 1, 0, 0, 0, NULL),
    (5, 'Covered goods wagon',             14, 100, 0,  22,  60, 0, NULL, 1, 0, 0, 0, NULL);

INSERT INTO TrainTypes (ID, TrainTypeDescription, TrainTypeMaxDeceleration, TrainTypeNormalDeceleration,
        TrainTypeMaxAcceleration, TrainTypeAccelerationCorner, TrainTimeReleaseBrakes, TrainTimeReleaseEmergencyBrake) VALUES
    (1, 'Multiple unit',          1.0, 0.6, 0.9, 0.5, 15,  60),
    (2, 'Locomotive and coaches', 0.9, 0.5, 0.5, 0.4, 30,  90),
    (3, 'Goods train',            0.6, 0.3, 0.3, 0.3, 60, 180);

-- Formations: 1 stopping train (one two-car unit), 2 intercity (locomotive and four coaches),
-- 3 goods train (diesel locomotive and six loaded wagons).
INSERT INTO ConsistTemplates (TemplateID, VehicleID, Loaded) VALUES
    (1, 1, 1),
    (2, 2, 0), (2, 3, 1), (2, 3, 1), (2, 3, 1), (2, 3, 1),
    (3, 4, 0), (3, 5, 1), (3, 5, 1), (3, 5, 1), (3, 5, 1), (3, 5, 1), (3, 5, 1);

-- The trains' own vehicles (TimeTableID = TimeTable.ID); the stopping train 7923 runs as two units.
INSERT INTO Consists (TimeTableID, VehicleID, Loaded) VALUES
    (1, 1, 1),
    (2, 2, 0), (2, 3, 1), (2, 3, 1), (2, 3, 1), (2, 3, 1),
    (3, 4, 0), (3, 5, 1), (3, 5, 1), (3, 5, 1), (3, 5, 1), (3, 5, 1), (3, 5, 1),
    (4, 1, 1), (4, 1, 1),
    (5, 2, 0), (5, 3, 1), (5, 3, 1), (5, 3, 1), (5, 3, 1);

-- Template 1: eastbound Almelo - Enschede, stopping at platform 1; template 2: westbound Enschede - Almelo,
-- stopping at platform 2.
INSERT INTO PathTemplates (ID, TrackID, PathID, IsPlatform, Direction) VALUES
    ( 1, 'Hgl_Es_1',      1, 0, 1),
    ( 2, 'SPAWN_ALMELO_0',   1, 0, 1),
    ( 3, '1T',            1, 0, 1),
    ( 4, 'HGL_1',         1, 1, 1),
    ( 5, 'ES_1',          1, 0, 1),
    ( 6, 'SPAWN_ENSCHEDE_1', 1, 0, 1),
    ( 7, 'Hgl_Aml_2',     2, 0, 0),
    ( 8, 'SPAWN_ENSCHEDE_0', 2, 0, 0),
    ( 9, 'ES_2',          2, 0, 0),
    (10, 'HGL_2',         2, 1, 0),
    (11, '2T',            2, 0, 0),
    (12, 'AML_2',         2, 0, 0),
    (13, 'SPAWN_ALMELO_1',   2, 0, 0);

-- The goods train 49302 runs through platform 1 without stopping.
INSERT INTO Paths (TrackID, TimeTableID, IsPlatform, Direction) VALUES
    ('SPAWN_ALMELO_0',   3, 0, 1),
    ('1T',            3, 0, 1),
    ('HGL_1',         3, 0, 1),
    ('ES_1',          3, 0, 1),
    ('SPAWN_ENSCHEDE_1', 3, 0, 1);

INSERT INTO TimeTablePathTemplates (ID, TrainPathDescriptionEN, TrainPathDescriptionNL, TrainPathDescriptionDE,
        TimeTableStopTemplate, TrainPathTrainType, TrainPathDestination, Itinerary) VALUES
    (1, 'Stopping train to Enschede', 'Stoptrein naar Enschede', 'Nahverkehrszug nach Enschede', 'Hgl 1', 'ST', 'Es',  'Hengelo,1,HGL_1,00:03,00:04,50'),
    (2, 'Stopping train to Almelo',   'Stoptrein naar Almelo',   'Nahverkehrszug nach Almelo',   'Hgl 2', 'ST', 'Aml', 'Hengelo,2,HGL_2,00:03,00:04,50');

-- The first hour of the game (it starts on Friday 15 November 1974 at 08:05:24): two stopping trains
-- and two intercity trains call at Hengelo, one goods train passes. All run daily.
INSERT INTO TimeTable (ID, Skip, Train_ID, Steering_ID, PathTemplateID,
        Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday,
        Train_Type, Origin, Destination, Start_NX, End_NX, DelayLambdaWorkDays, DelayLambdaWeekend,
        DoNotTakeMOOnRenumber, EntryPoint, EntryPoint_time, SortingTime, ExitPoint, DriverType,
        CrossingWithTrain, DependsOnTrain, DependsOnDelay, EngineeringTrain, IsFACTrain,
        ExtraOrdinaryTrack, ExtraOrdinaryDirection, TrainPhysicsModelID, ConsistTemplateID, Opmerking,
        PeriodStart, PeriodEnd, TimeTableStops) VALUES
    (1, 0, '7914',  NULL, 1,    1, 1, 1, 1, 1, 1, 1, 'ST', 'Almelo',   'Enschede', 'Almelo',   'Enschede', 1.0, 1.0,
        0, 'SPAWN_ALMELO_0',   '1899-12-30 08:10:00', '1899-12-30 08:10:00', 'Es',  0, NULL, NULL, NULL, 0, 0,
        NULL, NULL, 1, 1, NULL, NULL, NULL, 'Hengelo,1,HGL_1,08:13,08:14,50'),
    (2, 0, '1739',  NULL, 2,    1, 1, 1, 1, 1, 1, 1, 'IC', 'Enschede', 'Almelo',   'Enschede', 'Almelo',   1.0, 1.0,
        0, 'SPAWN_ENSCHEDE_0', '1899-12-30 08:17:00', '1899-12-30 08:17:00', 'Aml', 0, NULL, NULL, NULL, 0, 0,
        NULL, NULL, 2, 2, NULL, NULL, NULL, 'Hengelo,2,HGL_2,08:20,08:22,50'),
    (3, 0, '49302', NULL, NULL, 1, 1, 1, 1, 1, 1, 1, 'GO', 'Almelo',   'Enschede', 'Almelo',   'Enschede', 1.0, 1.0,
        0, 'SPAWN_ALMELO_0',   '1899-12-30 08:28:00', '1899-12-30 08:28:00', 'Es',  0, NULL, NULL, NULL, 0, 0,
        NULL, NULL, 3, 3, NULL, NULL, NULL, 'Hengelo,1,HGL_1,--:--,08:31,50'),
    (4, 0, '7923',  NULL, 2,    1, 1, 1, 1, 1, 1, 1, 'ST', 'Enschede', 'Almelo',   'Enschede', 'Almelo',   1.0, 1.0,
        0, 'SPAWN_ENSCHEDE_0', '1899-12-30 08:38:00', '1899-12-30 08:38:00', 'Aml', 0, NULL, NULL, NULL, 0, 0,
        NULL, NULL, 1, 1, NULL, NULL, NULL, 'Hengelo,2,HGL_2,08:41,08:42,50'),
    (5, 0, '1742',  NULL, 1,    1, 1, 1, 1, 1, 1, 1, 'IC', 'Almelo',   'Enschede', 'Almelo',   'Enschede', 1.0, 1.0,
        0, 'SPAWN_ALMELO_0',   '1899-12-30 08:50:00', '1899-12-30 08:50:00', 'Es',  0, NULL, NULL, NULL, 0, 0,
        NULL, NULL, 2, 2, NULL, NULL, NULL, 'Hengelo,1,HGL_1,08:53,08:55,50');

-- The works train 80633 is propelled: its three wagons run ahead of the diesel locomotive, so its
-- driver is reached on the platform walkie (PER). It comes from Almelo after 49302 and stops at platform 1.
INSERT INTO Consists (TimeTableID, VehicleID, Loaded) VALUES
    (6, 4, 0), (6, 5, 1), (6, 5, 1), (6, 5, 1);

INSERT INTO TimeTable (ID, Skip, Train_ID, Steering_ID, PathTemplateID,
        Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday,
        Train_Type, Origin, Destination, Start_NX, End_NX, DelayLambdaWorkDays, DelayLambdaWeekend,
        DoNotTakeMOOnRenumber, EntryPoint, EntryPoint_time, SortingTime, ExitPoint, DriverType,
        CrossingWithTrain, DependsOnTrain, DependsOnDelay, EngineeringTrain, IsFACTrain,
        ExtraOrdinaryTrack, ExtraOrdinaryDirection, TrainPhysicsModelID, ConsistTemplateID, Opmerking,
        PeriodStart, PeriodEnd, TimeTableStops) VALUES
    (6, 0, '80633', NULL, 1,    1, 1, 1, 1, 1, 1, 1, 'GO', 'Almelo',   'Enschede', 'Almelo',   'Enschede', 1.0, 1.0,
        0, 'SPAWN_ALMELO_0',   '1899-12-30 08:33:00', '1899-12-30 08:33:00', 'Es',  0, NULL, NULL, NULL, 0, 0,
        NULL, NULL, 3, 3, NULL, NULL, NULL, 'Hengelo,1,HGL_1,08:36,08:40,50');
