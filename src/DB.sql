-- Schema of the 1807-34 database, as described by DB.ssdl.
CREATE TABLE "ConnectionModbus" (
  "Id" int4 PRIMARY KEY,
  "ip" text,
  "port" int4,
  "Name" text,
  "Group" int4
);

CREATE TABLE "ConnectionPython" (
  "Id" int4 PRIMARY KEY,
  "port" int4,
  "url" text,
  "Interval" float8,
  "IntervalUnit" int4,
  "Name" text,
  "minutthreadmeasurment" float8
);

CREATE TABLE "CriticalParams" (
  "Id" int4 PRIMARY KEY,
  "Name" text
);

CREATE TABLE "Equipment" (
  "Id" int4 PRIMARY KEY,
  "Name" text
);

CREATE TABLE "EquipmentElements" (
  "Id" int4 PRIMARY KEY,
  "Name" text,
  "EquipmentId" int4,
  "Setting" int4,
  "SeverityLevel" int4,
  "offsetpoint_A" int4,
  "offsetpoint_B" int4,
  "offsetpoint_C" int4,
  "active" bool
);

CREATE TABLE "GroupData" (
  "Id" int4 PRIMARY KEY,
  "Group" int4 NOT NULL,
  "Zone" float8
);

CREATE TABLE "Groups" (
  "Id" int4 PRIMARY KEY,
  "Name" text
);

CREATE TABLE "ModeLevel" (
  "Id" int4 PRIMARY KEY,
  "Value" float8,
  "Criterial" int4
);

CREATE TABLE "SetPoints" (
  "Id" int4 PRIMARY KEY,
  "FirstValue" float8,
  "SecondValue" float8
);

CREATE TABLE "SeverityLevels" (
  "Id" int4 PRIMARY KEY,
  "SetPoint" int4,
  "ModeLevel" int4
);

CREATE TABLE "Units" (
  "Id" int4 PRIMARY KEY,
  "Name" text,
  "NameShort" text,
  "Facrot" int4
);

CREATE TABLE "Values" (
  "Id" serial PRIMARY KEY,
  "datetime" timestamp,
  "settings" bytea,
  "ph_a" bytea,
  "ph_b" bytea,
  "ph_c" bytea,
  "ElementId" int4,
  "humidity" float8,
  "temp" float8
);
