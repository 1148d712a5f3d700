// Stand-in for GSF.PQDIF (Grid Solutions Framework PQDIF writer). It does not write the binary
// PQDIF format: LogicalWriter puts the records it is given (container, data source, channels,
// monitor settings, observations with their series values) into the output file as plain text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GSF.PQDIF.Physical
{
    public enum CompressionStyle { None, RecordLevel, TotalFile }

    public enum CompressionAlgorithm { None, Zlib }
}

namespace GSF.PQDIF.Logical
{
    public enum Phase { None, AN, BN, CN, NG, AB, BC, CA, Residual, Total, PositiveSequence, NegativeSequence, ZeroSequence }

    public enum QuantityMeasured { None, Voltage, Current, Power }

    public enum QuantityUnits { None, Seconds, Volts, Amps, Watts, Vars, Hertz, Percent }

    public enum StorageMethods { Values, Increment }

    public enum TriggerMethod { None, Channel, Periodic }

    /// <summary>
    /// The stand-in makes each identifier below from its name, and the writer prints the name
    /// back.
    /// </summary>
    internal static class Identifiers
    {
        private static readonly Dictionary<Guid, string> Names = new Dictionary<Guid, string>();

        /// <summary>
        /// Each id in this stub is the MD5 hash of its name, and Names maps it back for printing.
        /// GSF.PQDIF uses the fixed GUIDs the PQDIF standard defines, so these ids never match real
        /// ones.
        /// </summary>
        internal static Guid Make(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                Guid id = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
                lock (Names)
                    Names[id] = name;
                return id;
            }
        }

        internal static string ToName(Guid id)
        {
            if (id == Guid.Empty)
                return "None";
            lock (Names)
                return Names.TryGetValue(id, out string name) ? name : id.ToString();
        }
    }

    public static class QuantityCharacteristic
    {
        public static readonly Guid None = Guid.Empty;
        public static readonly Guid RMS = Identifiers.Make("QuantityCharacteristic.RMS");
        public static readonly Guid Frequency = Identifiers.Make("QuantityCharacteristic.Frequency");
        public static readonly Guid HRMS = Identifiers.Make("QuantityCharacteristic.HRMS");
        public static readonly Guid TotalTHD = Identifiers.Make("QuantityCharacteristic.TotalTHD");
        public static readonly Guid TDD = Identifiers.Make("QuantityCharacteristic.TDD");
        public static readonly Guid P = Identifiers.Make("QuantityCharacteristic.P");
        public static readonly Guid Q = Identifiers.Make("QuantityCharacteristic.Q");
        public static readonly Guid PF = Identifiers.Make("QuantityCharacteristic.PF");
        public static readonly Guid SZero = Identifiers.Make("QuantityCharacteristic.SZero");
        public static readonly Guid SPos = Identifiers.Make("QuantityCharacteristic.SPos");
        public static readonly Guid SNeg = Identifiers.Make("QuantityCharacteristic.SNeg");
        public static readonly Guid S2S1 = Identifiers.Make("QuantityCharacteristic.S2S1");
        public static readonly Guid FlkrPST = Identifiers.Make("QuantityCharacteristic.FlkrPST");
        public static readonly Guid FlkrPLT = Identifiers.Make("QuantityCharacteristic.FlkrPLT");
    }

    public static class SeriesValueType
    {
        public static readonly Guid Time = Identifiers.Make("SeriesValueType.Time");
        public static readonly Guid Val = Identifiers.Make("SeriesValueType.Val");
        public static readonly Guid Max = Identifiers.Make("SeriesValueType.Max");
        public static readonly Guid Min = Identifiers.Make("SeriesValueType.Min");
        public static readonly Guid Avg = Identifiers.Make("SeriesValueType.Avg");
    }

    public static class QuantityType
    {
        public static readonly Guid ValueLog = Identifiers.Make("QuantityType.ValueLog");
    }

    public class ContainerRecord
    {
        public static ContainerRecord CreateContainerRecord() => new ContainerRecord();

        public GSF.PQDIF.Physical.CompressionStyle CompressionStyle { get; set; }

        public GSF.PQDIF.Physical.CompressionAlgorithm CompressionAlgorithm { get; set; }
    }

    public class SeriesDefinition
    {
        public QuantityUnits QuantityUnits { get; set; }
        public Guid QuantityCharacteristicID { get; set; }
        public Guid ValueTypeID { get; set; }
        public StorageMethods StorageMethodID { get; set; }
        public string ValueTypeName { get; set; }
    }

    public class ChannelDefinition
    {
        public string ChannelName { get; set; }
        public Phase Phase { get; set; }
        public QuantityMeasured QuantityMeasured { get; set; }
        public Guid QuantityTypeID { get; set; }
        internal List<SeriesDefinition> SeriesDefinitions { get; } = new List<SeriesDefinition>();

        public SeriesDefinition AddNewSeriesDefinition()
        {
            SeriesDefinition definition = new SeriesDefinition();
            SeriesDefinitions.Add(definition);
            return definition;
        }
    }

    public class DataSourceRecord
    {
        public static DataSourceRecord CreateDataSourceRecord(string name) => new DataSourceRecord { Name = name };

        internal string Name { get; set; }
        public List<ChannelDefinition> ChannelDefinitions { get; } = new List<ChannelDefinition>();

        public ChannelDefinition AddNewChannelDefinition()
        {
            ChannelDefinition definition = new ChannelDefinition();
            ChannelDefinitions.Add(definition);
            return definition;
        }
    }

    public class ChannelSetting
    {
        internal ChannelDefinition ChannelDefinition { get; set; }
        public double XDMonitorSideRatio { get; set; }
        public double XDSystemSideRatio { get; set; }
    }

    public class MonitorSettingsRecord
    {
        public static MonitorSettingsRecord CreateMonitorSettingsRecord() => new MonitorSettingsRecord();

        public bool UseTransducer { get; set; }
        public bool UseCalibration { get; set; }
        public double NominalFrequency { get; set; }
        internal List<ChannelSetting> ChannelSettings { get; } = new List<ChannelSetting>();

        public ChannelSetting AddNewChannelSetting(ChannelDefinition channelDefinition)
        {
            ChannelSetting setting = new ChannelSetting { ChannelDefinition = channelDefinition };
            ChannelSettings.Add(setting);
            return setting;
        }
    }

    public class SeriesInstance
    {
        /// <summary>Increment storage: Start, Count and Increment describe the values.</summary>
        internal double Start { get; private set; }
        internal int Count { get; private set; }
        internal double Increment { get; private set; }
        internal IList<object> Values { get; private set; }

        public void SetValues(double start, int count, double increment)
        {
            Start = start;
            Count = count;
            Increment = increment;
            Values = null;
        }

        public void SetValues(IList<object> values)
        {
            Values = values;
            Count = values.Count;
        }
    }

    public class ChannelInstance
    {
        internal ChannelDefinition Definition { get; set; }
        internal List<SeriesInstance> SeriesInstances { get; } = new List<SeriesInstance>();

        public SeriesInstance AddNewSeriesInstance()
        {
            SeriesInstance instance = new SeriesInstance();
            SeriesInstances.Add(instance);
            return instance;
        }
    }

    public class ObservationRecord
    {
        public static ObservationRecord CreateObservationRecord(DataSourceRecord dataSource, MonitorSettingsRecord monitorSettings)
            => new ObservationRecord { DataSource = dataSource, Settings = monitorSettings };

        internal DataSourceRecord DataSource { get; private set; }
        internal MonitorSettingsRecord Settings { get; private set; }
        public string Name { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime TimeTriggered { get; set; }
        public TriggerMethod TriggerMethod { get; set; }
        internal List<ChannelInstance> ChannelInstances { get; } = new List<ChannelInstance>();

        public ChannelInstance AddNewChannelInstance(ChannelDefinition channelDefinition)
        {
            ChannelInstance instance = new ChannelInstance { Definition = channelDefinition };
            ChannelInstances.Add(instance);
            return instance;
        }
    }

    /// <summary>
    /// Writes records in the order given. An observation brings its data source and monitor
    /// settings records first when they differ from the last ones written. Required values that
    /// are missing are listed in MissingTags and written anyway.
    /// </summary>
    public class LogicalWriter : IDisposable
    {
        private readonly StreamWriter _writer;
        private DataSourceRecord _lastDataSource;
        private MonitorSettingsRecord _lastSettings;
        private bool _lastWritten;

        public LogicalWriter(string filePath)
        {
            // This stub writes UTF-8 text lines after a header line, where the GSF.PQDIF writer
            // produces binary PQDIF records.
            _writer = new StreamWriter(filePath, false, new UTF8Encoding(false));
            _writer.WriteLine("PQDIF (plain-text stand-in)");
        }

        public List<string> MissingTags { get; } = new List<string>();

        public void Write(ContainerRecord container)
        {
            // The compression settings are only printed in this stub and no data is compressed,
            // unlike GSF.PQDIF, which can compress records with zlib.
            _writer.WriteLine($"[Container] Created={Text(DateTime.UtcNow)}; Compression={container.CompressionStyle}/{container.CompressionAlgorithm}");
        }

        public void Write(ObservationRecord observation, bool lastRecord)
        {
            if (_lastWritten)
                throw new InvalidOperationException("A record was already written as the last record.");

            if (observation.DataSource != _lastDataSource)
                WriteDataSource(observation.DataSource);
            if (observation.Settings != _lastSettings)
                WriteSettings(observation.Settings);

            CheckTag(observation.Name, "Observation Name");
            _writer.WriteLine($"[Observation] Name={observation.Name}; StartTime={Text(observation.StartTime)}; " +
                              $"TimeTriggered={Text(observation.TimeTriggered)}; TriggerMethod={observation.TriggerMethod}; Channels={observation.ChannelInstances.Count}");

            foreach (ChannelInstance channel in observation.ChannelInstances)
            {
                _writer.WriteLine($"  Channel {observation.DataSource.ChannelDefinitions.IndexOf(channel.Definition)}: {channel.Definition.ChannelName}");
                for (int s = 0; s < channel.SeriesInstances.Count; s++)
                {
                    SeriesInstance series = channel.SeriesInstances[s];
                    if (series.Values == null)
                        _writer.WriteLine($"    Series {s}: Increment Start={Text(series.Start)}; Count={series.Count}; Increment={Text(series.Increment)}");
                    else
                        _writer.WriteLine($"    Series {s}: Values({series.Count})={string.Join(" ", series.Values.Select(Text))}");
                }
            }

            if (lastRecord)
            {
                _writer.WriteLine("[End]");
                _lastWritten = true;
            }
        }

        public void Dispose()
        {
            _writer.Dispose();
        }

        private void WriteDataSource(DataSourceRecord dataSource)
        {
            CheckTag(dataSource.Name, "DataSource Name");
            _writer.WriteLine($"[DataSource] Name={dataSource.Name}; Channels={dataSource.ChannelDefinitions.Count}");
            for (int c = 0; c < dataSource.ChannelDefinitions.Count; c++)
            {
                ChannelDefinition channel = dataSource.ChannelDefinitions[c];
                CheckTag(channel.ChannelName, $"Channel {c} Name");
                if (channel.SeriesDefinitions.Count == 0)
                    MissingTags.Add($"Channel {c} Series Definitions");
                _writer.WriteLine($"  Channel {c}: Name={channel.ChannelName}; Phase={channel.Phase}; Measured={channel.QuantityMeasured}; " +
                                  $"Type={Identifiers.ToName(channel.QuantityTypeID)}");
                for (int s = 0; s < channel.SeriesDefinitions.Count; s++)
                {
                    SeriesDefinition series = channel.SeriesDefinitions[s];
                    _writer.WriteLine($"    Series {s}: ValueType={Identifiers.ToName(series.ValueTypeID)}; Name={series.ValueTypeName}; Units={series.QuantityUnits}; " +
                                      $"Characteristic={Identifiers.ToName(series.QuantityCharacteristicID)}; Storage={series.StorageMethodID}");
                }
            }
            _lastDataSource = dataSource;
        }

        private void WriteSettings(MonitorSettingsRecord settings)
        {
            _writer.WriteLine($"[MonitorSettings] NominalFrequency={Text(settings.NominalFrequency)}; UseTransducer={settings.UseTransducer}; " +
                              $"UseCalibration={settings.UseCalibration}; Channels={settings.ChannelSettings.Count}");
            for (int c = 0; c < settings.ChannelSettings.Count; c++)
            {
                ChannelSetting setting = settings.ChannelSettings[c];
                _writer.WriteLine($"  Channel {c}: {setting.ChannelDefinition?.ChannelName}; SystemSideRatio={Text(setting.XDSystemSideRatio)}; " +
                                  $"MonitorSideRatio={Text(setting.XDMonitorSideRatio)}");
            }
            _lastSettings = settings;
        }

        private void CheckTag(string value, string tag)
        {
            if (string.IsNullOrWhiteSpace(value))
                MissingTags.Add(tag);
        }

        private static string Text(object value)
        {
            if (value is DateTime time)
                return time.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
