/*
 * Polls a list of measuring devices in repeated rounds and passes out what it finds. The
 * constructor must run first: it loads the Modbus connection records and the zone groups, then
 * starts the RTU master and the TCP slave. Each Start round has a deadline, and Inspection runs
 * one PythonTask per device in parallel. A PythonTask wakes its device, waits for a ready status,
 * reads and rates a sample, and writes the data to the TCP slave and the Values table. CheckRTU
 * then merges the four flags from every task into the shared Status and sends them to the RTU
 * master.
 */
using BO_Chrone;
using ChroneService.Clasess;
using ChroneService.DataTable;
using ChroneService.Type;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ChroneService
{
    public class Reading
    {
        /// <summary>
        /// Receives each device's data block in WriteDataTCP. It is rebuilt by InitModbusTcpSlave
        /// when it is null or after a failed write.
        /// </summary>
        private TcpSlave tcpSlave;
        /// <summary>
        /// Built from the Id 2 connection record in InitModbusTcpMaster and used by CheckTCP to
        /// send the merged flags.
        /// </summary>
        private TcpMaster tcpMaster;
        /// <summary>
        /// Serial master that CheckRTU sends the merged flags to.
        /// </summary>
        private RtuMaster rtuMaster;
        /// <summary>
        /// Merged flags. Index 0 is true only when every task reported true there; indices 1 to 3
        /// are true when any task did. It starts as true, false, false, false.
        /// </summary>
        private bool[] Status;
        /// <summary>
        /// Two registers passed to every tcpSlave.WriteData call; nothing in this class changes
        /// them after the constructor.
        /// </summary>
        private ushort[] Lastinputs;
        /// <summary>
        /// Keeps the database reads in InitSettings one at a time while several PythonTask runs
        /// call it at once.
        /// </summary>
        private object initLocker;
        /// <summary>
        /// Zone values of the GroupData rows whose Group equals the Group of the Id 1 connection
        /// record. It is wrapped in BO_Chrone.Groups for each TCP write.
        /// </summary>
        private double?[] groups;
        /// <summary>
        /// Connection record with Id 1. It gives the TCP slave's ip and port and the group used to
        /// load groups.
        /// </summary>
        private ConnectionModbus modbus;
        /// <summary>
        /// Connection record with Id 2. It gives the endpoint for the TCP master.
        /// </summary>
        private ConnectionModbus modbusMaster;
        /// <summary>
        /// Database errors here are only logged, so modbus and groups may stay null.
        /// InitModbusTcpSlave reloads both records and groups anyway.
        /// </summary>
        public Reading()
        {
            Status = new bool[4] { true, false, false, false };
            Lastinputs = new ushort[] { 0, 0 };
            initLocker = new object();
            try
            {
                LoggerTxt.WriteLog(-1, "Конструктор");
                LoggerTxt.WriteLog(-1, ConnectingString.IpAdr + ConnectingString.Login + ConnectingString.DBName);
                LoggerTxt.WriteLog(-1, ConnectingString.GetConnectionString());
                using (Entities db = new Entities(ConnectingString.GetConnectionString()))
                {
                    modbus = db.ConnectionModbus.Where(p => p.Id == 1).FirstOrDefault();
                    this.groups = db.GroupData.Where(prop => prop.Group == modbus.Group).Select(prop => prop.Zone).ToArray();
                }
                LoggerTxt.WriteLog(-1, "Data success");
            }
            catch (Exception s)
            {
                LoggerTxt.WriteLog(-1, "Error connect to DB: " + s.ToString());
            }

            // RTU start comes before the TCP slave. The slave start can block for about five
            // minutes while it retries.
            InitModbusRtu();
            InitModbusTcpSlave();
        }
        /// <summary>
        /// Runs one inspection of one device: up to CounterCycle attempts, stopping early once
        /// end_time has passed. It returns the four flags from GetStatusValue. When no sample was
        /// rated they are all false, except that index 0 is set after three zero-Qm samples.
        /// StatusInspection is raised for the whole run so that BackgroundStatus does not poll the
        /// device at the same time.
        /// </summary>
        private async Task<bool[]> PythonTask(ChroneControl python, int number, int Id, DateTime end_time)
        {
            int countReset=0;
            python.StatusInspection = true;
            try
            {
                // A failed reconnect is only logged; the attempts below still run and can
                // reconnect later.
                python.Reconnect();
            }
            catch (Exception e)
            {
                LoggerTxt.WriteLog(-1, "Ошибка переподключения - " + e.ToString());
            }
            bool[] Statuses = new bool[4];
            Settings settings = new Settings();
            using (Entities data = new Entities(ConnectingString.GetConnectionString()))
            {
                // Settings are read again on every run, so changes in the database apply from the
                // next round.
                settings = InitSettings(data.EquipmentElements.AsEnumerable().Where(p => p.Id == Id).FirstOrDefault());
            }
            await Task.Run(() =>
            {
                Values valuesRead = null;
                PythonDataRead pythonDataRead = null;
                int timeCounter = 0;
                int QmZeroCounter = 0;
                // With the default settings, TimeOutSleep 300000 and TimeOutStep 60000 give
                // CounterCycle 4, so i runs from 0 to 3.
                for (int i = 0; i < settings.CounterCycle; i++)
                {
                    try
                    {

                        // The deadline is checked only at the start of an attempt, so a six-minute
                        // pause below can run past end_time.
                        if ((end_time - DateTime.Now).TotalMilliseconds < 0)
                        {
                            break;
                        }
                        LoggerTxt.WriteLog("Пинг " + (settings.Connector.url != null ? settings.Connector.url : "пусто"), settings.Name);
                        if (!Networtk.Ping(settings.Connector.url))
                        {
                            LoggerTxt.WriteLog("Ошибка подключения к Python", settings.Name);
                            // The three failure paths share countReset. The first two failures in
                            // a run wait six minutes and reconnect; later ones go straight to the
                            // next attempt. Each continue also skips the TimeOutStep pause at the
                            // end of the loop body.
                            if (countReset < 2)
                            {
                                Thread.Sleep(360000);
                                python.Reconnect();
                                countReset++;
                            }
                            continue;
                        }

                        LoggerTxt.WriteLog("Проверка на статус питона из сна в работу ", settings.Name);
                        if (!CheckPythonStateRead(python, settings.Name))
                        {

                            LoggerTxt.WriteLog("Переход в ожидание нового замера ", settings.Name);
                            if (countReset < 2)
                            {
                                Thread.Sleep(360000);
                                python.Reconnect();
                                countReset++;
                            }
                            continue;
                        }

                        // Index 0 means a ready status was seen in time. Index 1 is true only for
                        // the first status pattern accepted by CycleCheckSuccess.
                        var checkStatuses = CycleCheckSuccess(python, settings);
                        if (!checkStatuses[0])
                        {
                            LoggerTxt.WriteLog("Переход в ожидание нового замера", settings.Name);
                            if (countReset < 2)
                            {
                                Thread.Sleep(360000);
                                python.Reconnect();
                                countReset++;
                            }
                            continue;
                        }
                        try
                        {
                            LoggerTxt.WriteLog("Чтение данных из питона", settings.Name);
                            // Data is read before index 1 is checked, so a sample with index 1
                            // false is fetched and then dropped without being rated.
                            pythonDataRead = this.GetDataPython(python);
                            if (!checkStatuses[1])
                            {
                                LoggerTxt.WriteLog("Данные с ошибками", settings.Name);
                                continue;
                            }
                            LoggerTxt.WriteLog("Анализ замера", settings.Name);
                            valuesRead = new Values()
                            {
                                datetime = pythonDataRead.DateTime,
                                settings = pythonDataRead.Data.settings,
                                ph_a = pythonDataRead.Data.ph_a,
                                ph_b = pythonDataRead.Data.ph_b,
                                ph_c = pythonDataRead.Data.ph_c,
                                ElementId = Id,
                            };

                            var analysis = new Sample(valuesRead);
                            // A sample whose six Qm values are all nonzero is rated by
                            // GetStatusValue, and the attempts end.
                            if (!CheckNullQm(analysis) || i >= settings.CounterCycle)
                            {
                                LoggerTxt.WriteLog("Запись Qm", settings.Name);
                                Statuses = GetStatusValue(Id, analysis, settings.Name);
                                break;
                            }
                            else
                            {
                                LoggerTxt.WriteLog("Есть нулевые Qm", settings.Name);
                                // The third zero-Qm sample in a run sets flag 0 and stops without
                                // rating. valuesRead still holds that sample, so it is written
                                // below.
                                if (QmZeroCounter >= 2)
                                {
                                    Statuses[0] = true;
                                    break;
                                }
                                QmZeroCounter++;
                            }
                        }
                        catch (Exception s)
                        {
                            LoggerTxt.WriteLog("Ошибка чтения питона " + s.ToString(), settings.Name);
                        }
                    }
                    catch (SocketException s)
                    {
                        LoggerTxt.WriteLog("Ошибка сокета в цикле опроса - " + s.ToString(), settings.Name);
                        try
                        {
                            python.Reconnect();
                            LoggerTxt.WriteLog("Переподключено", settings.Name);
                        }
                        catch (Exception e)
                        {
                            LoggerTxt.WriteLog("Ошибка переподключения - " + e.ToString(), settings.Name);
                        }
                    }
                    catch (Exception s)
                    {
                        LoggerTxt.WriteLog("Ошибка в цикле опроса - " + s.ToString(), settings.Name);
                    }
                    timeCounter += settings.TimeOutStep;
                    // Pause between attempts. It is reached only when the body neither continued
                    // nor broke out.
                    Thread.Sleep(settings.TimeOutStep);
                }
                // The last sample built in this run is written once, whether or not it was rated.
                if (valuesRead != null)
                {
                    LoggerTxt.WriteLog("Запись WriteData", settings.Name);
                    WriteData(pythonDataRead, valuesRead, number, settings.Name);
                }
            });
            // Cleared only after the inner task finishes, so background polling stays off for the
            // whole inspection.
            python.StatusInspection = false;
            return Statuses;
        }

        private PythonDataRead GetDataPython(ChroneControl python)
        {
            // The argument is passed to GetData as written; the returned datetime becomes the
            // sample time.
            var dataRead = python.GetData("000000");
            return new PythonDataRead(dataRead.datetime, dataRead);
        }

        /// <summary>
        /// Polls GetStatus every 5 s until index 0 becomes true or the elapsed count passes
        /// end_sleep. For example, minutthreadmeasurment 2 gives end_sleep 120000, and end runs 0,
        /// 5000 up to 120000, which is at most 25 polls. Without a value the limit is 300000 ms.
        /// </summary>
        private bool[] CycleCheckSuccess(ChroneControl python, Settings settings)
        {
            bool[] result = new bool[2];
            double end_sleep = settings.Connector.minutthreadmeasurment.HasValue ? settings.Connector.minutthreadmeasurment.Value * 60 * 1000 : 300000;
            double end = 0;
            while (!result[0] && end <= end_sleep)
            {
                try
                {
                    MainStatus status = python.GetStatus();
                    var status_str = status.ToString();
                    LoggerTxt.WriteLog("Статус - " + status_str, settings.Name);
                    // Positions refer to the text of MainStatus.ToString(). A string shorter than
                    // 19 characters throws, the general catch logs it, and the poll repeats.
                    if (status_str[3] == '1' && status_str[18] == '1' && status_str[8] == '0')
                    {
                        result[0] = true;
                        result[1] = true;
                    }
                    else if (status_str[3] == '1' && status_str[18] == '1')
                    {
                        result[0] = true;
                        result[1] = false;
                    }
                    else if (status_str[3] == '1')
                    {
                        result[0] = true;
                        result[1] = false;
                    }
                }
                catch (SocketException ex)
                {
                    LoggerTxt.WriteLog("Ошибка подключения - " + ex.Message, settings.Name);
                }  
                catch (Exception ex)
                {
                    LoggerTxt.WriteLog("Ошибка - " + ex.Message, settings.Name);
                }
                // This pause also runs after a ready status, so every successful check takes at
                // least 5 s.
                Thread.Sleep(5000);
                end += 5000;
            }
            LoggerTxt.WriteLog("Результат сравнения 1 - " + result[0], settings.Name);
            LoggerTxt.WriteLog("Результат сравнения 2 - " + result[1], settings.Name);
            return result;
        }

        /// <summary>
        /// Makes up to 20 Awake and CheckSleep attempts 1 s apart. It returns true at the first one
        /// where CheckSleep is false, and false after about 20 s without one.
        /// </summary>
        private bool CheckPythonStateRead(ChroneControl python, string name)
        {
            for (int i = 0; i < 20; i++)
            {
                try
                {
                    python.Awake();
                    if (!python.CheckSleep())
                    {
                        LoggerTxt.WriteLog("Питон в работе", name);
                        return true;
                    }
                }
                catch (Exception)
                {
                    LoggerTxt.WriteLog("Ошибка чтения питона Awake", name);
                }
                Thread.Sleep(1000);
            }
            LoggerTxt.WriteLog("Питон не проснулся", name);
            return false;
        }
        /// <summary>
        /// The TCP write comes first. Each write catches its own errors, so a failed TCP write does
        /// not stop the database save.
        /// </summary>
        private void WriteData(PythonDataRead pythonDataRead, Values valuesRead, int pythonNumber, string name)
        {
            WriteDataTCP(pythonDataRead, pythonNumber, name);
            WriteDataDB(valuesRead, name, pythonNumber);
        }

        /// <summary>
        /// The record Id is computed here from the current maximum Id rather than left to the
        /// database. Errors from the query or from SaveChanges are logged and not passed on.
        /// </summary>
        private void WriteDataDB(Values valuesRead, string name, int pythonNumber)
        {
            try
            {
                using (Entities data = new Entities(ConnectingString.GetConnectionString()))
                {
                    if (valuesRead != null)
                    {
                        try
                        {
                            valuesRead.Id = data.Values.Max(prop => prop.Id) + 1 + 1;
                        }
                        catch
                        {
                            // Used when Max fails, for example on an empty table.
                            valuesRead.Id = 1;
                        }
                    }
                    else
                    {
                        LoggerTxt.WriteLog("Данные замера равны null", name);
                    }
                    LoggerTxt.WriteLog("Данные замера, сохранены локально", name);
                    data.Values.Add(valuesRead);
                    data.SaveChanges();
                }
                LoggerTxt.WriteLog("Данные сохранены в базу", name);
            }
            catch (Exception s)
            {
                LoggerTxt.WriteLog("Ошибка сохранения в базу: " + s.ToString(), name);
            }
        }

        /// <summary>
        /// Writes one device's data to its own register block on the TCP slave. A missing
        /// pythonDataRead ends the call at once; missing Lastinputs or groups are only logged.
        /// </summary>
        private void WriteDataTCP(PythonDataRead pythonDataRead, int pythonNumber, string name)
        {
            try
            {
                LoggerTxt.WriteLog("Запись данных в tcp", name);
                if (pythonDataRead == null)
                {
                    LoggerTxt.WriteLog("PythonDataRead - пустое", name);
                    return;
                }
                if (Lastinputs == null)
                {
                    LoggerTxt.WriteLog("Lastinputs - пустое", name);
                }

                if (groups == null)
                {
                    LoggerTxt.WriteLog("groups - пустое", name);
                }

                if (tcpSlave == null)
                {
                    LoggerTxt.WriteLog("tcpSlave - пустое", name);
                    // InitModbusTcpSlave can retry for up to five minutes here before the write is
                    // tried.
                    InitModbusTcpSlave();
                }
                // Each device gets a block of 2600 registers by its position in the device list:
                // position 0 starts at 1, position 1 at 2601, position 2 at 5201.
                int address = (pythonNumber * 2600) + 1;
                this.tcpSlave.WriteData(pythonDataRead.Data, Lastinputs, new BO_Chrone.Groups(groups), address);
                // Holds the calling task for 1 s after each write.
                Thread.Sleep(1000);
            }
            catch (Exception e)
            {
                LoggerTxt.WriteLog("Ошибка отправки по TCP " + e.ToString(), name);
                // Rebuilds the slave and reloads the connection records and groups. A database
                // error in that call is not caught, so it leaves this method.
                InitModbusTcpSlave();
            }
        }

        /// <summary>
        /// True when the sample is null or any of the six Qm values converts to 0. PythonTask then
        /// treats the reading as incomplete.
        /// </summary>
        private bool CheckNullQm(Type.Sample sample)
        {
            if (sample == null) return true;
            if (Convert.ToDouble(sample.QmNegA) == 0) return true;
            if (Convert.ToDouble(sample.QmNegB) == 0) return true;
            if (Convert.ToDouble(sample.QmNegC) == 0) return true;
            if (Convert.ToDouble(sample.QmPosA) == 0) return true;
            if (Convert.ToDouble(sample.QmPosB) == 0) return true;
            if (Convert.ToDouble(sample.QmPosC) == 0) return true;

            return false;
        }

        /// <summary>
        /// Fixed serial settings: COM1, 38400 baud, 8 data bits, no parity, 1 stop bit. A failed
        /// start is only logged, and rtuMaster keeps the unstarted instance.
        /// </summary>
        private void InitModbusRtu()
        {
            rtuMaster = new RtuMaster() { PortName = "COM1", BauldRate = 38400, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One };
            try
            {
                rtuMaster.Start();
                LoggerTxt.WriteLog(-1, "RTU подключено");
            }
            catch
            {
                LoggerTxt.WriteLog(-1, "Ошибка подключения к RTU");
            }
        }

        /// <summary>
        /// Uses the Id 2 record and port 502 when that record has no port. Errors are logged and
        /// followed by a 1 s pause.
        /// </summary>
        private void InitModbusTcpMaster()
        {
            LoggerTxt.WriteLog(-1, "Вход в InitModbusTcpMaster");
            try
            {
                LoggerTxt.WriteLog(-1, "Запуск Tcp IP master:" + modbusMaster.ip + " PORT:" + modbus.port);
                this.tcpMaster = modbusMaster.port != null ? new TcpMaster(modbusMaster.ip, (int)modbusMaster.port, 1) : new TcpMaster(modbusMaster.ip, 502, 1);
                LoggerTxt.WriteLog(-1, "Запуск Tcp");
                this.tcpMaster.Start();
            }
            catch (Exception e)
            {
                LoggerTxt.WriteLog(-1, "Ошибка modbusTcp " + e.ToString());
                Thread.Sleep(1000);
            }
            LoggerTxt.WriteLog(-1, "Выход из InitModbusTcpMaster");
        }
        /// <summary>
        /// Reloads both connection records and groups, then tries to start the slave every 5 s. end
        /// counts 0 to 300000, so there are at most 61 attempts. If every attempt fails, tcpSlave
        /// keeps the last unstarted instance. Errors in the database read are not caught.
        /// </summary>
        private void InitModbusTcpSlave()
        {
            LoggerTxt.WriteLog(-1, "Вход в InitModbusTcpSlave");
            using (Entities db = new Entities(ConnectingString.GetConnectionString()))
            {
                modbus = db.ConnectionModbus.Where(p => p.Id == 1).FirstOrDefault();
                this.modbusMaster = db.ConnectionModbus.Where(p => p.Id == 2).FirstOrDefault();
                this.groups = db.GroupData.Where(prop => prop.Group == modbus.Group).Select(prop => prop.Zone).ToArray();
            }
            bool connect = false;
            double end_sleep = 300000;
            double end = 0;
            while (!connect && end <= end_sleep)
            {
                try
                {
                    LoggerTxt.WriteLog(-1, "Запуск Tcp IP:" + modbus.ip + " PORT:" + modbus.port);
                    // Port 502 is used when the record has no port.
                    this.tcpSlave = modbus.port != null ? new TcpSlave(modbus.ip, (int)modbus.port, 1) : new TcpSlave(modbus.ip, 502, 1);
                    LoggerTxt.WriteLog(-1, "Запуск Tcp");
                    this.tcpSlave.Start();
                    connect = true;
                }
                catch (Exception e)
                {
                    LoggerTxt.WriteLog(-1, "Ошибка modbusTcp " + e.ToString());
                    end += 5000;
                    Thread.Sleep(5000);
                }
            }

            LoggerTxt.WriteLog(-1, "Выход из InitModbusTcpSlave");
        }
        /// <summary>
        /// Chooses one Qm value by the element's mode criterion, loads its setpoints and mode
        /// level, and lets RuleLevel.SeverityLvl produce the four flags. Any failure in these steps
        /// leaves all four false.
        /// </summary>
        private bool[] GetStatusValue(int numberElem, Type.Sample sample, string name)
        {
            bool[] status = new bool[4];
            try
            {
                try
                {
                    // Each helper opens its own context and repeats the lookup from element to
                    // severity level.
                    var modeParam = CalculateQmMode(sample, numberElem);
                    var setPoint = GetSetPoints(numberElem, name);
                    var modeLevel = GetModeLevel(numberElem, name);
                    status = RuleLevel.SeverityLvl(sample, modeParam, setPoint, modeLevel, name);
                }
                catch
                {
                    LoggerTxt.WriteLog("Ошибка чтения уставок", "");
                }
            }
            catch (Exception s)
            {
                LoggerTxt.WriteLog("Ошибка " + s.ToString(), "");
            }
            return status;
        }
        /// <summary>
        /// Follows EquipmentElements.SeverityLevel to SeverityLevels, then to SetPoints. A missing
        /// row ends in a NullReferenceException, which GetStatusValue catches.
        /// </summary>
        private SetPoints GetSetPoints(int numberElem, string name)
        {
            using (Entities db = new Entities(ConnectingString.GetConnectionString()))
            {
                var severityId = db.EquipmentElements.Where(prop => prop.Id == numberElem).Select(prop => prop.SeverityLevel).FirstOrDefault();
                SeverityLevels severity = db.SeverityLevels.Where(prop => prop.Id == severityId).FirstOrDefault();
                SetPoints Setpoint = db.SetPoints.Where(prop => prop.Id == severity.SetPoint).FirstOrDefault();
                LoggerTxt.WriteLog("First = " + Setpoint.FirstValue + "  Second =" + Setpoint.SecondValue, name);
                return Setpoint;
            }
        }

        private double GetModeLevel(int numberElem, string name)
        {
            using (Entities db = new Entities(ConnectingString.GetConnectionString()))
            {
                var severityId = db.EquipmentElements.Where(prop => prop.Id == numberElem).Select(prop => prop.SeverityLevel).FirstOrDefault();
                SeverityLevels severity = db.SeverityLevels.Where(prop => prop.Id == severityId).FirstOrDefault();
                ModeLevel level = db.ModeLevel.Where(prop => prop.Id == severity.ModeLevel).FirstOrDefault();
                // A null Value counts as mode level 0.
                double modeLevel = level.Value == null ? 0 : (double)level.Value;
                LoggerTxt.WriteLog("ModeLevel = " + modeLevel, name);
                return modeLevel;
            }
        }

        /// <summary>
        /// Criteria N1 to N6 choose QmPosA, QmNegA, QmPosB, QmNegB, QmPosC and QmNegC in that
        /// order. Any other criterion gives 0.
        /// </summary>
        private double CalculateQmMode(Type.Sample sample, int numberElem)
        {
            using (Entities db = new Entities(ConnectingString.GetConnectionString()))
            {
                var severityId = db.EquipmentElements.Where(prop => prop.Id == numberElem).Select(prop => prop.SeverityLevel).FirstOrDefault();
                SeverityLevels severity = db.SeverityLevels.Where(prop => prop.Id == severityId).FirstOrDefault();
                var criteria = db.ModeLevel.Where(prop => prop.Id == severity.ModeLevel).FirstOrDefault().Criterial;
                switch (criteria)
                {
                    case (int)Types.LevelMode.N1:
                        return Convert.ToDouble(sample.QmPosA);
                    case (int)Types.LevelMode.N2:
                        return Convert.ToDouble(sample.QmNegA);
                    case (int)Types.LevelMode.N3:
                        return Convert.ToDouble(sample.QmPosB);
                    case (int)Types.LevelMode.N4:
                        return Convert.ToDouble(sample.QmNegB);
                    case (int)Types.LevelMode.N5:
                        return Convert.ToDouble(sample.QmPosC);
                    case (int)Types.LevelMode.N6:
                        return Convert.ToDouble(sample.QmNegC);
                    default:
                        break;
                }
            }
            return 0;
        }
        /// <summary>
        /// The tasks have already completed inside Inspection, so Result returns at once. For
        /// example, [true,false,true,false] and [false,false,false,true] merge to
        /// [false,false,true,true]. An empty list gives [true,false,false,false].
        /// </summary>
        private void CheckRTU(List<Task<bool[]>> tasks)
        {
            try
            {
                Status = new bool[4] { tasks.Where(p => !p.Result[0]).Count() > 0 ? false : true, tasks.Where(p => p.Result[1]).Count() > 0 ? true : false, tasks.Where(p => p.Result[2]).Count() > 0 ? true : false, tasks.Where(p => p.Result[3]).Count() > 0 ? true : false };
                LoggerTxt.WriteLog(string.Format("Статусы: {0}, {1}, {2}, {3} ", Status[0], Status[1], Status[2], Status[3]), "");
                // The same flags are sent to address 2 three times and then read back. An error in
                // any step is logged, and the rest of the sequence is skipped.
                rtuMaster.SetAlarm(2, Status);
                rtuMaster.SetAlarm(2, Status);
                rtuMaster.SetAlarm(2, Status);
                rtuMaster.GetAlarm(2);
            }
            catch
            {
                LoggerTxt.WriteLog("Ошибка записи в RTU", "");
            }
        }
        /// <summary>
        /// Same merge as CheckRTU, sent through tcpMaster. Errors here are not caught.
        /// </summary>
        private void CheckTCP(List<Task<bool[]>> tasks)
        {
            Status = new bool[4] { tasks.Where(p => !p.Result[0]).Count() > 0 ? false : true, tasks.Where(p => p.Result[1]).Count() > 0 ? true : false, tasks.Where(p => p.Result[2]).Count() > 0 ? true : false, tasks.Where(p => p.Result[3]).Count() > 0 ? true : false };
            LoggerTxt.WriteLog(string.Format("Статусы: {0}, {1}, {2}, {3} ", Status[0], Status[1], Status[2], Status[3]), "");
            this.tcpMaster.SetAlarm(Status);
        }
        /// <summary>
        /// Never ends. Every 60 s it calls GetStatus on the device unless a PythonTask is running
        /// on it. Because it is async void, the caller goes on right away. Errors are logged, and
        /// the polling continues.
        /// </summary>
        private async void BackgroundStatus(ChroneControl python, string name)
        {
            await Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        if (!python.StatusInspection)
                        {
                            python.GetStatus();
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        LoggerTxt.WriteLog(-1, "Ошибка сокета при фоновом опросе");
                    }
                    catch (Exception s)
                    {
                        LoggerTxt.WriteLog(-1, "Ошибка при фоновом опросе " + s.ToString());
                    }
                    Thread.Sleep(60000);
                }

            });
        }
        /// <summary>
        /// A null element is given a placeholder name, and a missing ConnectionPython row is
        /// replaced by an empty one. For example, Interval 10 with unit factor 60 gives
        /// TimeOutSleep 600000. minutthreadmeasurment 2 gives TimeOutStep 120000. CounterCycle is
        /// then round(600000 / 120000) - 1 = 4. A CounterCycle of 0 or less means PythonTask makes
        /// no attempts.
        /// </summary>
        private Settings InitSettings(EquipmentElements elem)
        {
            Settings settings = new Settings();
            if (elem == null)
            {
                elem = new EquipmentElements() { Name = "First Python" };
            }
            settings.Name = elem.Name;
            lock (initLocker)
            {
                using (Entities db = new Entities(ConnectingString.GetConnectionString()))
                {
                    ConnectionPython connectionPython = db.ConnectionPython.AsEnumerable().Where(p => p.Id == elem.Setting).FirstOrDefault();
                    if (connectionPython == null)
                    {
                        connectionPython = new ConnectionPython();
                    }
                    var factorUnit = db.Units.AsEnumerable().Where(prop => prop.Id == connectionPython.IntervalUnit).Select(prop => prop.Facrot).FirstOrDefault();
                    if (connectionPython.Interval != null && factorUnit != null)
                    {
                        settings.TimeOutSleep = (int)Math.Round((double)connectionPython.Interval * (int)factorUnit * 1000, 0);
                    }
                    else
                    {
                        settings.TimeOutSleep = 5 * 60 * 1000;
                    }
                    settings.Connector = connectionPython;
                    settings.TimeOutStep = connectionPython.minutthreadmeasurment == null ? 60000 : (int)(connectionPython.minutthreadmeasurment * 60 * 1000);
                    // The subtraction keeps the attempts, each followed by a TimeOutStep pause,
                    // shorter than TimeOutSleep.
                    settings.CounterCycle = (int)Math.Round((double)settings.TimeOutSleep / settings.TimeOutStep, 0) - 1;
                }
            }
            return settings;
        }
        /// <summary>
        /// Same interval formula as TimeOutSleep in InitSettings. Start uses it for the length of a
        /// round.
        /// </summary>
        private double InitTime(ConnectionPython connectionPython)
        {
            if (connectionPython == null)
            {
                return 5 * 60 * 1000;
            }

            using (Entities db = new Entities(ConnectingString.GetConnectionString()))
            {
                var factorUnit = db.Units.AsEnumerable().Where(prop => prop.Id == connectionPython.IntervalUnit).Select(prop => prop.Facrot).FirstOrDefault();
                if (connectionPython.Interval != null && factorUnit != null)
                {
                    return (int)Math.Round((double)connectionPython.Interval * (int)factorUnit * 1000, 0);
                }
                return 300000;
            }
        }

        /// <summary>
        /// Runs rounds forever. Each round's deadline comes from the first ConnectionPython row,
        /// then every device is inspected, the merged flags are sent to the RTU master, and the
        /// method sleeps until the deadline. Until the first await, it runs on the caller's thread,
        /// including database retries.
        /// </summary>
        public async void Start()
        {
            List<InspectionElement> pythonControls = new List<InspectionElement>();
            List<EquipmentElements> allPythons = new List<EquipmentElements>();
            try
            {
                LoggerTxt.WriteLog(-1, "Start");
                while (true)
                {
                    DateTime end_time;
                    List<Task<bool[]>> tasks;

                    try
                    {
                        end_time = DateTime.Now;
                        using (Entities db = new Entities(ConnectingString.GetConnectionString()))
                        {
                            // If this read fails, the catch below waits 5 s and starts the round
                            // again.
                            end_time = DateTime.Now.AddMilliseconds(InitTime(db.ConnectionPython.AsEnumerable().FirstOrDefault()));
                            allPythons = db.EquipmentElements.ToList();
                        }

                        // Device controllers and their background pollers are created only once,
                        // on the first round that loads without error. Later rounds reload
                        // allPythons but keep the same controller list.
                        if (pythonControls.Count() == 0)
                        {
                            foreach (var pythonElement in allPythons)
                            {
                                var python = GetPython(pythonElement);
                                BackgroundStatus(python, pythonElement.Name);
                                pythonControls.Add(new InspectionElement { Python = python, IdElement = pythonElement.Id });
                            }
                        }
                    }
                    catch (Exception s)
                    {
                        LoggerTxt.WriteLog("Ошибка базы: " + s.ToString(), "");
                        Thread.Sleep(5000);
                        continue;
                    }
                    tasks = await Inspection(pythonControls, end_time);
                    CheckRTU(tasks);
                    var timeDelay = end_time - DateTime.Now;
                    if (timeDelay.TotalMilliseconds > 0)
                    {
                        LoggerTxt.WriteLog(string.Format("Задержка на {0} минут. В {1}", Math.Round(timeDelay.TotalMinutes, 0), end_time.ToString("dd.MM.yyyy hh:mm:ss")), "");
                        // Thread.Sleep blocks the thread running this method for the rest of the
                        // round.
                        Thread.Sleep(Convert.ToInt32(Math.Floor((timeDelay.TotalMilliseconds))));
                    }
                }
            }
            catch (Exception s)
            {
                LoggerTxt.WriteLog(-1, s.ToString());
            }
        }

        /// <summary>
        /// Starts one PythonTask per controller and waits for all of them. Task.Run unwraps the
        /// Task&lt;bool[]&gt; that the lambda returns.
        /// </summary>
        private async Task<List<Task<bool[]>>> Inspection(List<InspectionElement> pythonControls, DateTime end_time)
        {
            List<Task<bool[]>> tasks = new List<Task<bool[]>>();
            int number = 0;
            foreach (var item in pythonControls)
            {
                // Copying the counter gives each lambda its own position, which sets that device's
                // TCP register address.
                int itemNumber = number++;
                tasks.Add(Task.Run(() =>
                {
                    return this.PythonTask(item.Python, itemNumber, item.IdElement, end_time);
                }));
            }
            await Task.WhenAll(tasks);
            return tasks;
        }

        /// <summary>
        /// Builds a controller from the element's ConnectionPython row, using port 1024 when none
        /// is set. A failed Connect is only logged, and the unconnected controller is returned so
        /// that PythonTask can reconnect it. A missing row throws to the caller.
        /// </summary>
        private ChroneControl GetPython(EquipmentElements elem)
        {

            using (Entities db = new Entities(ConnectingString.GetConnectionString()))
            {
                var connectPython = db.ConnectionPython.AsEnumerable().Where(p => p.Id == elem.Setting).FirstOrDefault();
                var python = connectPython.port != null ? new ChroneControl(connectPython.url, (int)connectPython.port) : new ChroneControl(connectPython.url, 1024);
                try
                {
                    python.Connect();
                }
                catch (Exception e)
                {
                    LoggerTxt.WriteLog("Ошибка подключения - " + e.Message, elem.Name);
                }
                return python;

            }
        }
    }
}
