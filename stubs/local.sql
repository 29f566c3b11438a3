-- Local configuration for running the service against the stand-ins on loopback:
-- boards on 127.0.0.1:15021 and :15022, the Modbus TCP slave on 127.0.0.1:15020, a round of 30 s.
DELETE FROM "Values";
DELETE FROM "EquipmentElements";
DELETE FROM "SeverityLevels";
DELETE FROM "SetPoints";
DELETE FROM "ModeLevel";
DELETE FROM "ConnectionPython";
DELETE FROM "Units";
DELETE FROM "GroupData";
DELETE FROM "Groups";
DELETE FROM "ConnectionModbus";
DELETE FROM "Equipment";

INSERT INTO "ConnectionModbus" ("Id", "ip", "port", "Name", "Group") VALUES
  (1, '127.0.0.1', 15020, 'Modbus TCP slave', 1),
  (2, '127.0.0.1', 15023, 'Modbus TCP master', NULL);
INSERT INTO "Groups" ("Id", "Name") VALUES (1, 'Zones');
INSERT INTO "GroupData" ("Id", "Group", "Zone") VALUES (1, 1, 1.5), (2, 1, 2.5), (3, 1, NULL);
INSERT INTO "Units" ("Id", "Name", "NameShort", "Facrot") VALUES (1, 'Секунды', 'с', 1), (2, 'Минуты', 'мин', 60);
INSERT INTO "ConnectionPython" ("Id", "port", "url", "Interval", "IntervalUnit", "Name", "minutthreadmeasurment") VALUES
  (1, 15021, '127.0.0.1', 30, 1, 'Board 1', 0.1),
  (2, 15022, '127.0.0.1', 30, 1, 'Board 2', 0.1);
INSERT INTO "Equipment" ("Id", "Name") VALUES (1, 'Generator');
INSERT INTO "SetPoints" ("Id", "FirstValue", "SecondValue") VALUES (1, 500, 800);
INSERT INTO "ModeLevel" ("Id", "Value", "Criterial") VALUES (1, 400, 1);
INSERT INTO "SeverityLevels" ("Id", "SetPoint", "ModeLevel") VALUES (1, 1, 1);
INSERT INTO "EquipmentElements" ("Id", "Name", "EquipmentId", "Setting", "SeverityLevel", "offsetpoint_A", "offsetpoint_B", "offsetpoint_C", "active") VALUES
  (1, 'Element 1', 1, 1, 1, 0, 0, 0, true),
  (2, 'Element 2', 1, 2, 1, 0, 0, 0, true);
