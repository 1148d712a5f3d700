/*
 * Turns a list of COMTRADE captures into one PQDIF file, with one observation per capture in the
 * order added. AddComtrade only stores paths and per-channel metadata. StartConvert writes the
 * container record, then for each entry builds a ComtradeRecordContainer, which reads the .cfg and
 * .dat during construction, and checks it with IsLoadSuccessful before using it. Loaded captures
 * become a data source, monitor settings and an observation with a time series plus a value
 * series, or Max/Avg/Min series for trend data. Captures that fail become channel-less
 * placeholders, so observations line up with inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GSF.COMTRADE;
using GSF.PQDIF.Logical;
using SolmeTo.Shared;

namespace SolmeTo.PowerQuality.Conversion
{
    /// <summary>
    /// Converts one or more COMTRADE (.cfg + .dat) files into a single PQDIF (.pqd) file.
    /// Optionally compresses the output using PQDIF CompressionStyle and CompressionAlgorithm.
    /// </summary>
    public sealed class ComtradeToPqdifConverter
    {
        #region [ Nested Types ]

        /// <summary>
        /// Holds configuration and metadata for one COMTRADE file to be added as an observation.
        /// </summary>
        private sealed class ComtradeInfo
        {
            public string ComtradeFilePathNoExt;   // COMTRADE path without file extension
            public bool IsTrend;                   // True: trend data (Max/Avg/Min per channel group)
            /// <summary>
            /// For trend data each index names a group of three columns, not one column. With nine
            /// analog channels the valid indices are 0 to 2, and index 2 selects columns 6, 7 and
            /// 8. The order of the map sets the output channel order.
            /// </summary>
            public int[] ChannelMap;               // Filter: extracts only the specified analog channel indices
            /// <summary>
            /// Each per-channel array here is indexed by PQDIF output channel. Its length must
            /// equal the output channel count, or the capture is written as a placeholder. A null
            /// array makes every channel use the matching _Single value.
            /// </summary>
            public Phase[] Phase;              // Phase metadata assigned to each PQDIF output channel
            public Phase Phase_Single;         // Fallback phase if Phase array is null
            public QuantityMeasured[] QuantityMeasured;     // PQDIF quantity measured metadata per channel
            public QuantityMeasured QuantityMeasured_Single; // Fallback if null
            public QuantityUnits[] QuantityUnits;     // PQDIF quantity units per channel
            public QuantityUnits QuantityUnits_Single; // Fallback if null
            public Guid[] QuantityCharacteristicID;    // PQDIF characteristic identifier per channel
            public Guid QuantityCharacteristicID_Single; // Fallback if null
            /// <summary>
            /// For trend data one flag covers all three Max/Avg/Min columns of a channel, and a set
            /// flag turns 0.25 into 25.
            /// </summary>
            public bool[] NeedMultipleForPercent;      // Flags to multiply values by 100 for percent-type quantities
            public bool NeedMultipleForPercent_Single; // Fallback if null
            public string DataSourceName;              // PQDIF DataSourceRecord name
            /// <summary>
            /// When blank, the observation is named after the file part of ComtradeFilePathNoExt.
            /// </summary>
            public string ObservationName;             // PQDIF ObservationRecord name
        }

        /// <summary>
        /// Wraps a COMTRADE file loaded from .cfg and .dat, resolving channel counts and sample data.
        /// </summary>
        private sealed class ComtradeRecordContainer
        {
            public readonly string CfgFilePath;
            public readonly string DatFilePath;

            /// <summary>
            /// The same array the caller passed to AddComtrade, held by reference. It is read
            /// during Load and again by every metadata lookup through GetOriginalAnalogIndex.
            /// </summary>
            private readonly int[] m_channelMap;
            private bool m_isTrend;
            /// <summary>
            /// Zero until IsLoadSuccessful succeeds. GetSampleRate returns this field, so
            /// IsLoadSuccessful must run first.
            /// </summary>
            private double m_sampleRate;

            /// <summary>Loaded COMTRADE schema (metadata from .cfg).</summary>
            public Schema Schema { get; private set; }

            /// <summary>Array [SampleCount][] of filtered analog values.</summary>
            public double[][] AnalogSamples { get; private set; }

            /// <summary>Number of data rows loaded.</summary>
            public int SampleCount { get; private set; }

            /// <summary>Number of PQDIF output channels (after channel mapping).</summary>
            public int NAnInPqdif { get; private set; }

            /// <summary>
            /// All loading happens here, and Load catches its own exceptions. On any failure the
            /// properties are reset, so callers see a null Schema and zero counts, which
            /// IsLoadSuccessful reports as failure.
            /// </summary>
            public ComtradeRecordContainer(string filePathNoExt, int[] channelMap, bool isTrend)
            {
                // A null or blank path becomes empty, giving the bare names ".cfg" and ".dat".
                // These then go through the same existence checks as any other path.
                if (string.IsNullOrWhiteSpace(filePathNoExt))
                    filePathNoExt = "";

                CfgFilePath = filePathNoExt + ".cfg";
                DatFilePath = filePathNoExt + ".dat";
                m_channelMap = channelMap;
                m_isTrend = isTrend;

                SampleCount = 0;
                NAnInPqdif = 0;

                // Load may have assigned Schema before failing, for example on a bad map index, so
                // everything is cleared again here.
                if (!Load())
                {
                    Schema = null;
                    SampleCount = 0;
                    NAnInPqdif = 0;
                    AnalogSamples = null;
                }
            }

            /// <summary>
            /// Loads and parses COMTRADE data from .cfg/.dat into memory.
            /// Returns true on success; false on error.
            /// </summary>
            private bool Load()
            {
                // Caps the number of rows at what an int SampleCount can hold.
                const int MaxRecordsToLoad = int.MaxValue;

                try
                {
                    // Both files must exist before the cfg is parsed. A missing file is logged and
                    // rejects the capture without throwing.
                    if (!File.Exists(CfgFilePath))
                    {
                        Share.WriteLine("COMTRADE cfg not found: " + CfgFilePath, false, true);
                        return false;
                    }

                    if (!File.Exists(DatFilePath))
                    {
                        Share.WriteLine("COMTRADE dat not found: " + DatFilePath, false, true);
                        return false;
                    }

                    // Parsing the cfg can throw; the outer catch turns that into a false result.
                    Schema = new Schema(CfgFilePath, true);

                    // Validate channel indices in map against schema
                    if (m_channelMap != null)
                    {
                        foreach (int chIndex in m_channelMap)
                        {
                            // Map entries are checked against the analog count from the cfg, or
                            // against the group count (a third of it) for trend data. A
                            // single bad index rejects the whole capture.
                            if (chIndex < 0 || chIndex >= (m_isTrend ? Schema.AnalogChannels.Length / 3 : Schema.AnalogChannels.Length))
                            {
                                Share.WriteLine($"Invalid channel map index ({chIndex}) for {CfgFilePath}", false, true);
                                return false;
                            }
                        }
                    }

                    // Number of columns kept per row: one per output channel, or three per output
                    // channel for trend data.
                    int nAnOriginal;

                    if (m_isTrend)
                    {
                        if (m_channelMap == null)
                        {
                            nAnOriginal = Schema.AnalogChannels.Length;

                            // Without a map every column is kept, so the column count must split
                            // into whole groups of three. 12 analog channels give 4 output
                            // channels, and 10 are rejected.
                            if (nAnOriginal % 3 != 0)
                            {
                                Share.WriteLine("Trend COMTRADE analog count must be multiple of 3: " + CfgFilePath, false, true);
                                return false;
                            }

                            NAnInPqdif = nAnOriginal / 3;
                        }
                        else
                        {
                            // With a map only the selected groups are kept. A map of {2, 0} gives
                            // 2 output channels and 6 columns per row.
                            NAnInPqdif = m_channelMap.Length;
                            nAnOriginal = NAnInPqdif * 3;
                        }
                    }
                    else
                    {
                        // Regular data keeps one column per output channel, taking either all
                        // analog channels or just the mapped ones.
                        if (m_channelMap == null)
                            NAnInPqdif = Schema.AnalogChannels.Length;
                        else
                            NAnInPqdif = m_channelMap.Length;

                        nAnOriginal = NAnInPqdif;
                    }

                    // The cfg sample total decides how many rows are attempted; the dat may hold
                    // fewer.
                    long totalSamplesLong = Schema.TotalSamples;

                    if (totalSamplesLong <= 0)
                    {
                        Share.WriteLine("Total samples in cfg is 0: " + CfgFilePath, false, true);
                        return false;
                    }

                    int nTotalSampleToLoad;

                    // Only totals above int.MaxValue are clamped, with a warning. Anything smaller
                    // is read up to the cfg total.
                    if (totalSamplesLong > MaxRecordsToLoad)
                    {
                        nTotalSampleToLoad = MaxRecordsToLoad;
                        Share.WriteLine($"Warning: Total samples in cfg ({totalSamplesLong}) exceeds int.MaxValue. Will only load first " +
                                            $"{int.MaxValue} samples: {CfgFilePath}", false, true);
                    }
                    else
                    {
                        nTotalSampleToLoad = (int)totalSamplesLong;
                    }

                    // Grow as rows are actually read; EOF may come earlier than the cfg reports
                    List<double[]> loadedData = new List<double[]>();
                    // row outlives the loop and becomes the count of rows actually read.
                    int row = 0;

                    using (var parser = new Parser())
                    {
                        // The parser needs its schema and dat file name set before OpenFiles. The
                        // using block disposes it when reading ends, even on an exception.
                        parser.Schema = Schema;
                        parser.FileName = DatFilePath;
                        parser.OpenFiles();

                        // Stops at the cfg total or at the first failed ReadNext, whichever comes
                        // first.
                        for (; row < nTotalSampleToLoad; row++)
                        {
                            if (!parser.ReadNext())
                                break;  // Normal EOF

                            // Values is indexed by cfg analog channel position, so analog channel
                            // k of this row is Values[k].
                            double[] originalAnalog = parser.Values;

                            // A new array per row, since each row is kept by reference in
                            // loadedData.
                            double[] mapped = new double[nAnOriginal];

                            if (m_channelMap == null)
                            {
                                // With no map, the first nAnOriginal columns are copied unchanged.
                                for (int i = 0; i < nAnOriginal; i++)
                                    mapped[i] = originalAnalog[i];
                            }
                            else
                            {
                                if (m_isTrend)
                                {
                                    for (int i = 0; i < NAnInPqdif; i++)
                                    {
                                        // Copies the whole Max/Avg/Min group. With map {2, 0},
                                        // output channel 0 takes source columns 6–8 into row slots
                                        // 0–2, and channel 1 takes columns 0–2 into slots 3–5.
                                        int baseIndex = m_channelMap[i] * 3;
                                        mapped[i * 3] = originalAnalog[baseIndex];
                                        mapped[i * 3 + 1] = originalAnalog[baseIndex + 1];
                                        mapped[i * 3 + 2] = originalAnalog[baseIndex + 2];
                                    }
                                }
                                else
                                {
                                    // For regular data, output column i is analog channel
                                    // m_channelMap[i]. A map of {3, 1} gives rows of [column 3,
                                    // column 1].
                                    for (int i = 0; i < NAnInPqdif; i++)
                                        mapped[i] = originalAnalog[m_channelMap[i]];
                                }
                            }

                            loadedData.Add(mapped);
                        }
                    }

                    SampleCount = row; // Actual rows read

                    // A dat with no readable rows fails the capture, even when the cfg promises
                    // samples.
                    if (SampleCount == 0)
                    {
                        Share.WriteLine("Total samples in dat is 0: " + DatFilePath, false, true);
                        return false;
                    }

                    // Report if EOF came before cfg-reported end
                    if (row < nTotalSampleToLoad)
                    {
                        // A short dat still counts as a success. Only the rows actually read are
                        // kept, and the time series later uses this count.
                        Share.WriteLine($"Warning: expected ({nTotalSampleToLoad}) samples from cfg, actually read ({row}) from dat: {DatFilePath}",
                                                false, true);
                    }

                    // The result is a jagged array of SampleCount rows, each nAnOriginal values
                    // long.
                    AnalogSamples = loadedData.ToArray();

                    return true;
                }
                catch (Exception ex)
                {
                    // Any parse or I/O exception during loading ends up here, and the constructor
                    // then clears the partial state.
                    Share.WriteLine("COMTRADE load exception: " + CfgFilePath + " | " + ex.Message, true, true);
                    return false;
                }
            }

            /// <summary>
            /// Validates that the schema loaded successfully and cached the sample rate.
            /// </summary>
            public bool IsLoadSuccessful()
            {
                // Fails on a null Schema, a missing or non-positive first sample rate, or no
                // analog channels. Only the first rate entry is read, and it is applied to the
                // whole capture when writing.
                try
                {
                    if (Schema == null)
                        return false;

                    if (Schema.SampleRates == null || Schema.SampleRates.Length == 0)
                    {
                        Share.WriteLine("No SampleRates found in " + CfgFilePath, false, true);
                        return false;
                    }

                    // Example: 7680 Hz here becomes an increment of about 0.00013 s per sample in
                    // the PQDIF time series.
                    double sampleRate = Schema.SampleRates[0].Rate;

                    if (sampleRate <= 0)
                    {
                        Share.WriteLine($"Invalid sample rate ({sampleRate}) in {CfgFilePath}", false, true);
                        return false;
                    }

                    // Cache for multiple uses
                    m_sampleRate = sampleRate;

                    // This check runs after the rate is cached, so a capture can cache a rate and
                    // still be rejected here.
                    if (Schema.AnalogChannels == null || Schema.AnalogChannels.Length == 0)
                    {
                        Share.WriteLine("No AnalogChannels found in " + CfgFilePath, false, true);
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Share.WriteLine("LoadFailed exception for " + CfgFilePath + ": " + ex.Message, true, true);
                    return false;
                }
            }

            /// <summary>Returns the analog channel name at the given PQDIF output index, or empty string on error.</summary>
            public string GetAnalogChannelName(int analogChannelIndex)
            {
                // Converts the output index to a cfg analog index. For trend data this is the
                // first column of the group, so the name, component and units all come from that
                // column.
                analogChannelIndex = GetOriginalAnalogIndex(analogChannelIndex);

                if (analogChannelIndex < 0)
                    return string.Empty;

                // A null name becomes empty, which WritePqdifObservation replaces with a CHn
                // default.
                return Schema.AnalogChannels[analogChannelIndex].Name ?? string.Empty;
            }

            /// <summary>Returns the circuit component name at the given PQDIF output index, or empty string on error.</summary>
            public string GetCircuitComponent(int analogChannelIndex)
            {
                // Uses the same mapping as GetAnalogChannelName; -1 means the index was out of
                // range and has already been logged.
                analogChannelIndex = GetOriginalAnalogIndex(analogChannelIndex);

                if (analogChannelIndex < 0)
                    return string.Empty;

                return Schema.AnalogChannels[analogChannelIndex].CircuitComponent ?? string.Empty;
            }

            /// <summary>Returns the analog channel units at the given PQDIF output index, or empty string on error.</summary>
            public string GetAnalogChannelUnits(int analogChannelIndex)
            {
                // A null Units value is returned as an empty string, like the name and component
                // lookups.
                analogChannelIndex = GetOriginalAnalogIndex(analogChannelIndex);

                if (analogChannelIndex < 0)
                    return string.Empty;

                return Schema.AnalogChannels[analogChannelIndex].Units ?? string.Empty;
            }

            /// <summary>
            /// Returns the CT/PT ratio for the given analog channel (Primary/Secondary).
            /// Returns 1.0 if SecondaryRatio is zero, to avoid division by zero.
            /// </summary>
            public double GetAnalogChannelCtptRatio(int analogChannelIndex)
            {
                // Example: PrimaryRatio 1000 and SecondaryRatio 5 give 200. An unresolvable index
                // or a zero secondary ratio gives 1.0.
                analogChannelIndex = GetOriginalAnalogIndex(analogChannelIndex);

                if (analogChannelIndex < 0)
                    return 1.0;

                try
                {
                    var channel = Schema.AnalogChannels[analogChannelIndex];
                    double secondaryRatio = channel.SecondaryRatio;

                    if (secondaryRatio == 0)
                    {
                        // The channel number in the message is the 1-based cfg analog index, not
                        // the output index.
                        Share.WriteLine($"Channel {analogChannelIndex + 1} has SecondaryRatio=0. Using 1.0.", false, true);
                        return 1.0;
                    }

                    return channel.PrimaryRatio / secondaryRatio;
                }
                catch (Exception ex)
                {
                    Share.WriteLine($"Read CT/PT ratio failed for channel {analogChannelIndex + 1}: {ex.Message}", true, true);
                    return 1.0;
                }
            }

            /// <summary>Returns the cached sample rate in Hz.</summary>
            public double GetSampleRate()
            {
                // Returns 0 if IsLoadSuccessful has not yet succeeded on this instance.
                return m_sampleRate;
            }

            /// <summary>
            /// Translates a PQDIF output channel index into the original COMTRADE analog channel index,
            /// accounting for channel mapping and trend (*3) factors.
            /// </summary>
            private int GetOriginalAnalogIndex(int index)
            {
                // Example for trend data: with map {2, 0}, output index 1 maps to group 0, which
                // is column 0. Without a map, output index 2 maps to column 6.
                if (m_channelMap != null)
                {
                    if (index < 0 || index >= m_channelMap.Length)
                    {
                        Share.WriteLine($"Invalid channel map index ({index}) for {CfgFilePath}", false, true);
                        return -1;
                    }

                    index = m_isTrend ? m_channelMap[index] * 3 : m_channelMap[index];
                }
                else if (m_isTrend)
                    index *= 3;

                // The final range check against the cfg analog count covers the unmapped case and
                // any map value beyond the analog count.
                if (index < 0 || index >= Schema.AnalogChannels.Length)
                {
                    Share.WriteLine($"Invalid analog channel index ({index}) for {CfgFilePath}", false, true);
                    return -1;
                }

                return index;
            }
        }

        #endregion

        #region [ Data ]

        /// <summary>
        /// Entries are kept in AddComtrade call order, and StartConvert writes one observation for
        /// each in that order. Nothing here clears the list, so calling StartConvert again rewrites
        /// the same captures.
        /// </summary>
        private readonly List<ComtradeInfo> m_comtradeInfo;

        /// <summary>Output PQDIF file path without .pqd extension.</summary>
        public readonly string PqdifOutputFilePathNoExt;

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Creates a converter targeting a single PQDIF output file.
        /// Add one or more COMTRADE files via AddComtrade before calling StartConvert.
        /// </summary>
        public ComtradeToPqdifConverter(string pqdifOutputFilePathNoExt, int capacity = 8)
        {
            // A missing name falls back to a local timestamp formatted as year, month, day, hour,
            // minute and second. As a relative path, it resolves against the current directory.
            if (string.IsNullOrEmpty(pqdifOutputFilePathNoExt))
                pqdifOutputFilePathNoExt = DateTime.Now.ToString("yyyyMMddHHmmss");

            PqdifOutputFilePathNoExt = pqdifOutputFilePathNoExt;

            // capacity only presizes the list; more captures than that can still be added.
            m_comtradeInfo = new List<ComtradeInfo>(capacity);
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Adds a COMTRADE file to be converted as a PQDIF observation.
        /// Multiple calls produce multiple observations in one PQDIF file.
        /// </summary>
        /// <param name="comtradeFilePathNoExt">COMTRADE path without file extension.</param>
        /// <param name="dataSourceName">PQDIF DataSourceRecord name.</param>
        /// <param name="observationName">PQDIF ObservationRecord name.</param>
        /// <param name="isTrend">true for trend data (Max/Avg/Min per channel).</param>
        /// <param name="channelMap">Optional: analog channel indices to include. Null = all channels.</param>
        /// <param name="phase_a">Optional per-output-channel phase metadata. Null = use phase_single.</param>
        /// <param name="quantityMeasured_a">Optional per-output-channel quantity measured metadata. Null = use quantityMeasured_single.</param>
        /// <param name="quantityUnits_a">Optional per-output-channel quantity units. Null = use quantityUnits_single.</param>
        /// <param name="quantityCharacteristicID_a">Optional per-output-channel characteristic ID. Null = use quantityCharacteristicID_single.</param>
        /// <param name="needMultipleForPercent_a">Optional per-channel flags for ×100 percentage scaling.</param>
        public void AddComtrade(string comtradeFilePathNoExt, string dataSourceName, string observationName, bool isTrend, int[] channelMap,
                    Phase[] phase_a = null, QuantityMeasured[] quantityMeasured_a = null, QuantityUnits[] quantityUnits_a = null,
                    Guid[] quantityCharacteristicID_a = null, bool[] needMultipleForPercent_a = null,
                    Phase phase_single = Phase.None, QuantityMeasured quantityMeasured_single = QuantityMeasured.None,
                    QuantityUnits quantityUnits_single = QuantityUnits.None, Guid? quantityCharacteristicID_single = null,
                    bool needMultipleForPercent_single = false)
        {
            // Nothing is loaded or checked here; paths and array lengths are validated only when
            // StartConvert runs. Per-channel arrays other than the characteristic IDs are stored
            // by reference, so later caller changes to them are seen. A null characteristic-ID
            // single value becomes QuantityCharacteristic.None.
            m_comtradeInfo.Add(new ComtradeInfo
            {
                ComtradeFilePathNoExt = comtradeFilePathNoExt,
                DataSourceName = dataSourceName,
                ObservationName = observationName,
                IsTrend = isTrend,
                ChannelMap = channelMap,

                Phase = phase_a,
                Phase_Single = phase_single,
                QuantityMeasured = quantityMeasured_a,
                QuantityMeasured_Single = quantityMeasured_single,
                QuantityUnits = quantityUnits_a,
                QuantityUnits_Single = quantityUnits_single,
                // A copy: the caller sets slot 0 anew for each harmonic channel before StartConvert runs.
                QuantityCharacteristicID = (Guid[])quantityCharacteristicID_a?.Clone(),
                QuantityCharacteristicID_Single = quantityCharacteristicID_single ?? QuantityCharacteristic.None,
                NeedMultipleForPercent = needMultipleForPercent_a,
                NeedMultipleForPercent_Single = needMultipleForPercent_single
            });
        }

        /// <summary>
        /// Loads all added COMTRADE files and writes them as PQDIF observations into a single .pqd file.
        /// </summary>
        /// <param name="doCompress">
        /// If true, enables record-level compression using PQDIF Zlib on the output file.
        /// </param>
        public int StartConvert(bool doCompress = false)
        {
            try
            {
                // An empty list is an error (-1). This differs from 0, which means the file was
                // written but no capture loaded.
                if (m_comtradeInfo.Count == 0)
                {
                    Share.WriteLine("No COMTRADE record configured for PQDIF writing.", false, true);
                    return -1;
                }

                int nValidCount = 0;

                // The .pqd extension is appended here. A failure to create the writer is caught
                // below and returns -1.
                using (LogicalWriter fileWriter = new LogicalWriter(PqdifOutputFilePathNoExt + ".pqd"))
                {
                    ContainerRecord container  = ContainerRecord.CreateContainerRecord();

                    // --- PQDIF compression (optional) ---
                    // CompressionStyle: record-level Zlib compression.
                    if (doCompress)
                    {
                        // These are set before the container record is written, because that
                        // record, written first, is where the file's compression choice is
                        // recorded.
                        container.CompressionStyle    = GSF.PQDIF.Physical.CompressionStyle.RecordLevel;
                        container.CompressionAlgorithm = GSF.PQDIF.Physical.CompressionAlgorithm.Zlib;
                    }

                    fileWriter.Write(container);

                    for (int rec = 0; rec < m_comtradeInfo.Count; rec++)
                    {
                        ComtradeInfo info = m_comtradeInfo[rec];
                        // Tells the writer which observation is the final one. It is true for the
                        // last list entry even when that entry fails to load and becomes a
                        // placeholder.
                        bool lastObservation = (rec == m_comtradeInfo.Count - 1);

                        // Construction loads both files, and failures show up only through
                        // IsLoadSuccessful.
                        ComtradeRecordContainer container2 =
                            new ComtradeRecordContainer(info.ComtradeFilePathNoExt, info.ChannelMap, info.IsTrend);

                        // IsLoadSuccessful also caches the sample rate that WritePqdifObservation
                        // needs, so this call must come first.
                        if (!container2.IsLoadSuccessful())
                        {
                            // Write an empty observation so COMTRADE record count stays aligned with PQDIF records
                            if (!WriteEmptyPqdifObservation(fileWriter, info, lastObservation))
                                return -1;
                        }
                        else
                        {
                            // A false return means a write threw. The whole conversion then stops
                            // with -1, and later captures are not written.
                            if (!WritePqdifObservation(fileWriter, info, container2, lastObservation))
                                return -1;

                            // Counts captures that loaded, including ones that
                            // WritePqdifObservation turns into placeholders over metadata size or
                            // start-time problems.
                            nValidCount++;
                        }
                    }

                    // Missing tags are only reported; the result still counts as a success.
                    if (fileWriter.MissingTags != null && fileWriter.MissingTags.Count > 0)
                    {
                        Share.WriteLine($"PQDIF write completed with {fileWriter.MissingTags.Count} missing-tag warning(s): " +
                                            PqdifOutputFilePathNoExt, false, true);
                    }
                }

                // The number of captures that loaded, from 0 up to the list size.
                return nValidCount;
            }
            catch (Exception ex)
            {
                // Exceptions outside the per-capture writes, such as failing to create the file,
                // end here with -1.
                Share.WriteLine("Write PQDIF exception: " + PqdifOutputFilePathNoExt + " | " + ex.Message, true, true);
                return -1;
            }
        }

        #endregion

        #region [ Static Methods ]

        /// <summary>
        /// Translates a phase name string (e.g. "VA", "IC") into a PQDIF Phase enum value.
        /// Sets isVolt to true for voltage channels.
        /// </summary>
        public static Phase GetGsfPqdifPhase(string phase, out bool isVolt)
        {
            // isVolt is set to false first, so every return path leaves it assigned, including
            // unknown names.
            isVolt = false;

            if (string.IsNullOrEmpty(phase))
                return GSF.PQDIF.Logical.Phase.None;

            // Matching ignores case, so "va" and "VA" both give AN with isVolt true.
            switch (phase.ToUpperInvariant())
            {
                case "VA":  isVolt = true;  return Phase.AN;
                case "IA":                  return Phase.AN;
                case "VB":  isVolt = true;  return Phase.BN;
                case "IB":                  return Phase.BN;
                case "VC":  isVolt = true;  return Phase.CN;
                case "IC":                  return Phase.CN;
                case "VN":  isVolt = true;  return Phase.NG;
                // Current and voltage on the same letter share a phase. Neutral voltage maps to
                // NG, but neutral current maps to Residual.
                case "IN":                  return Phase.Residual;
                // Line-to-line names are accepted in either order, so VAB and VBA both give AB.
                // Only voltage forms exist; names such as IAB fall to the default.
                case "VAB": isVolt = true;  return Phase.AB;
                case "VBA": isVolt = true;  return Phase.AB;
                case "VBC": isVolt = true;  return Phase.BC;
                case "VCB": isVolt = true;  return Phase.BC;
                case "VCA": isVolt = true;  return Phase.CA;
                case "VAC": isVolt = true;  return Phase.CA;

                // Unknown names give Phase.None with isVolt false.
                default:
                    return GSF.PQDIF.Logical.Phase.None;
            }
        }

        /// <summary>
        /// Maps a harmonic type character (I, R, D) to the corresponding PQDIF QuantityCharacteristic GUID.
        /// </summary>
        public static Guid GetGsfPqdifHarmonicQuantityCharacteristicID(char harType)
        {
            // Matching is case-sensitive on a single character. R and D give the same ID, and any
            // other character gives QuantityCharacteristic.None.
            switch (harType)
            {
                case 'I': return QuantityCharacteristic.TotalTHD;
                case 'R': return QuantityCharacteristic.TDD;
                case 'D': return QuantityCharacteristic.TDD;
            }
            return QuantityCharacteristic.None;
        }

        #endregion

        #region [ Privates ]

        /// <summary>
        /// Creates and writes a PQDIF observation from the loaded COMTRADE data.
        /// </summary>
        private bool WritePqdifObservation(LogicalWriter writer, ComtradeInfo info,
                                           ComtradeRecordContainer record, bool isLastObservation)
        {
            try
            {
                // Set by IsLoadSuccessful, which StartConvert calls first, so the rate is positive
                // here.
                double sampleRate = record.GetSampleRate();

                // PQDIF stores per-channel increment rate (seconds between samples)
                double pqdifIncrementRate = 1.0 / sampleRate;

                // Output channel count after mapping; every per-channel array in info must match
                // it.
                int nAn = record.NAnInPqdif;

                // A length mismatch writes a placeholder and returns its result, so the caller
                // still counts this capture as loaded.
                if (!ValidatePqdifChannelMetadata(info, nAn))
                    return WriteEmptyPqdifObservation(writer, info, isLastObservation);

                DateTime observationStartTime;

                try
                {
                    // Schema.StartTime.Value is taken as DateTime ticks. A value outside
                    // DateTime's range throws and is turned into a placeholder observation.
                    observationStartTime = new DateTime(record.Schema.StartTime.Value);
                }
                catch (Exception ex)
                {
                    Share.WriteLine("Invalid COMTRADE start time: " + info.ComtradeFilePathNoExt + " | " + ex.Message, true, true);
                    return WriteEmptyPqdifObservation(writer, info, isLastObservation);
                }

                // Definitions are added in output-channel order. The later loops read
                // ChannelDefinitions[i] by the same index, so this order fixes the pairing.
                DataSourceRecord dataSourceRecord =
                    DataSourceRecord.CreateDataSourceRecord(info.DataSourceName);

                for (int i = 0; i < nAn; i++)
                {
                    var definition = dataSourceRecord.AddNewChannelDefinition();

                    // Both lookups go through the channel map. An unresolvable index gives an
                    // empty string, which the name default below covers.
                    string channelName = record.GetAnalogChannelName(i);
                    string circuitComponent = record.GetCircuitComponent(i);

                    if (info.IsTrend)
                    {
                        // Trend channel names carry a 4-character prefix; strip it to keep the original name
                        channelName = channelName.Length > 4 ? channelName.Substring(4) : string.Empty;
                    }

                    // Example: an empty name, or a trend name of four or fewer characters, on
                    // output channel 2 becomes "CH3".
                    if (string.IsNullOrWhiteSpace(channelName))
                        channelName = $"CH{i + 1}";

                    // The component is appended after a space even when empty, so "VA" with no
                    // component becomes "VA ".
                    definition.ChannelName = channelName + " " + circuitComponent;
                    // The info arrays were length-checked above, so index i is in range whenever
                    // an array is present.
                    definition.Phase = (info.Phase != null) ? info.Phase[i] : info.Phase_Single;
                    definition.QuantityMeasured = (info.QuantityMeasured != null) ? info.QuantityMeasured[i] : info.QuantityMeasured_Single;
                    definition.QuantityTypeID = QuantityType.ValueLog;

                    // Series 0: always Time
                    var timeSeriesDef = definition.AddNewSeriesDefinition();
                    // Series definitions go time first, then Max/Avg/Min or Val. The instances
                    // added later follow the same order and are paired with these definitions by
                    // position.
                    timeSeriesDef.QuantityUnits = QuantityUnits.Seconds;
                    timeSeriesDef.QuantityCharacteristicID = QuantityCharacteristic.None;
                    timeSeriesDef.ValueTypeID = SeriesValueType.Time;
                    // Increment storage keeps the time series as a start, a count and a step
                    // instead of one value per sample.
                    timeSeriesDef.StorageMethodID = StorageMethods.Increment;

                    if (info.IsTrend)
                    {
                        // Trend requires Max/Avg/Min series
                        var maxSeriesDef = definition.AddNewSeriesDefinition();
                        // All three trend series share the channel's units and characteristic;
                        // only the value type and name differ.
                        maxSeriesDef.QuantityUnits = (info.QuantityUnits != null) ? info.QuantityUnits[i] : info.QuantityUnits_Single;
                        maxSeriesDef.QuantityCharacteristicID = (info.QuantityCharacteristicID != null) ? info.QuantityCharacteristicID[i] : info.QuantityCharacteristicID_Single;
                        maxSeriesDef.ValueTypeID = SeriesValueType.Max;
                        maxSeriesDef.StorageMethodID = StorageMethods.Values;
                        maxSeriesDef.ValueTypeName = "Max";

                        var avgSeriesDef = definition.AddNewSeriesDefinition();
                        avgSeriesDef.QuantityUnits = (info.QuantityUnits != null) ? info.QuantityUnits[i] : info.QuantityUnits_Single;
                        avgSeriesDef.QuantityCharacteristicID = (info.QuantityCharacteristicID != null) ? info.QuantityCharacteristicID[i] : info.QuantityCharacteristicID_Single;
                        avgSeriesDef.ValueTypeID = SeriesValueType.Avg;
                        avgSeriesDef.StorageMethodID = StorageMethods.Values;
                        avgSeriesDef.ValueTypeName = "Avg";

                        var minSeriesDef = definition.AddNewSeriesDefinition();
                        minSeriesDef.QuantityUnits = (info.QuantityUnits != null) ? info.QuantityUnits[i] : info.QuantityUnits_Single;
                        minSeriesDef.QuantityCharacteristicID = (info.QuantityCharacteristicID != null) ? info.QuantityCharacteristicID[i] : info.QuantityCharacteristicID_Single;
                        minSeriesDef.ValueTypeID = SeriesValueType.Min;
                        minSeriesDef.StorageMethodID = StorageMethods.Values;
                        minSeriesDef.ValueTypeName = "Min";
                    }
                    else
                    {
                        // Regular data
                        var valSeriesDef = definition.AddNewSeriesDefinition();
                        valSeriesDef.QuantityUnits = (info.QuantityUnits != null) ? info.QuantityUnits[i] : info.QuantityUnits_Single;
                        valSeriesDef.QuantityCharacteristicID = (info.QuantityCharacteristicID != null) ? info.QuantityCharacteristicID[i] : info.QuantityCharacteristicID_Single;
                        valSeriesDef.ValueTypeID = SeriesValueType.Val;
                        valSeriesDef.StorageMethodID = StorageMethods.Values;
                    }
                }

                // Monitor settings carry a transducer ratio per channel, with calibration off.
                MonitorSettingsRecord monitorSettingsRecord =
                    MonitorSettingsRecord.CreateMonitorSettingsRecord();

                monitorSettingsRecord.UseTransducer = true;
                monitorSettingsRecord.UseCalibration = false;
                // Nominal frequency comes from the cfg here, while placeholders use a fixed 60.0.
                monitorSettingsRecord.NominalFrequency = record.Schema.NominalFrequency;

                for (int i = 0; i < nAn; i++)
                {
                    ChannelDefinition chanDef = dataSourceRecord.ChannelDefinitions[i];

                    ChannelSetting chanSetting = monitorSettingsRecord.AddNewChannelSetting(chanDef);

                    chanSetting.XDMonitorSideRatio = 1.0;
                    // The system-side ratio is the cfg Primary/Secondary ratio over a monitor side
                    // of 1, so a 1000/5 channel records 200:1.
                    chanSetting.XDSystemSideRatio = record.GetAnalogChannelCtptRatio(i);
                }

                ObservationRecord observationRecord =
                    ObservationRecord.CreateObservationRecord(dataSourceRecord, monitorSettingsRecord);
                // The fallback name keeps only the file part. A path ending in "rec01" gives
                // "rec01", while one ending in "cap.001" gives "cap", because the last dot is read
                // as an extension.
                observationRecord.Name = string.IsNullOrWhiteSpace(info.ObservationName) ?
                                                    Path.GetFileNameWithoutExtension(info.ComtradeFilePathNoExt) : info.ObservationName;
                // Start time and trigger time are both the cfg start time.
                observationRecord.StartTime = observationStartTime;
                observationRecord.TimeTriggered = observationStartTime;
                observationRecord.TriggerMethod = TriggerMethod.Periodic;

                for (int i = 0; i < nAn; i++)
                {
                    // Column offset of this output channel inside each loaded row: i for regular
                    // data, 3i for trend data. For trend data, offsets +0, +1 and +2 are read as
                    // Max, Avg and Min.
                    int originalAnalogIndex = info.IsTrend ? i * 3 : i;
                    ChannelDefinition chanDef = dataSourceRecord.ChannelDefinitions[i];
                    ChannelInstance chanInstance = observationRecord.AddNewChannelInstance(chanDef);

                    // Series 0: Time — increment storage (start 1.0, SampleCount values, pqdifIncrementRate step)
                    SeriesInstance seriesInstance = chanInstance.AddNewSeriesInstance();
                    // Example: 3600 rows at 1 Hz give times 1.0, 2.0 … 3600.0 s.
                    seriesInstance.SetValues(1.0, record.SampleCount, pqdifIncrementRate);

                    if (info.IsTrend)
                    {
                        // Build three separate instances for Max/Avg/Min from the interleaved 3N data
                        var maxValues = new List<object>(record.SampleCount);
                        var avgValues = new List<object>(record.SampleCount);
                        var minValues = new List<object>(record.SampleCount);

                        // Values are narrowed to float. A per-channel flag array, when present,
                        // overrides the single flag.
                        for (int j = 0; j < record.SampleCount; j++)
                        {
                            if (info.NeedMultipleForPercent != null)
                            {
                                // The percent flag is read by output index i and applies to all
                                // three columns of the group, so 0.031 becomes 3.1.
                                if (info.NeedMultipleForPercent[i])
                                {
                                    // Convert percentage from 0–1 range to 0–100
                                    maxValues.Add((float)(record.AnalogSamples[j][originalAnalogIndex] * 100.0));
                                    avgValues.Add((float)(record.AnalogSamples[j][originalAnalogIndex + 1] * 100.0));
                                    minValues.Add((float)(record.AnalogSamples[j][originalAnalogIndex + 2] * 100.0));
                                }
                                else
                                {
                                    maxValues.Add((float)record.AnalogSamples[j][originalAnalogIndex]);
                                    avgValues.Add((float)record.AnalogSamples[j][originalAnalogIndex + 1]);
                                    minValues.Add((float)record.AnalogSamples[j][originalAnalogIndex + 2]);
                                }
                            }
                            else
                            {
                                if (info.NeedMultipleForPercent_Single)
                                {
                                    // Convert percentage from 0–1 range to 0–100
                                    maxValues.Add((float)(record.AnalogSamples[j][originalAnalogIndex] * 100.0));
                                    avgValues.Add((float)(record.AnalogSamples[j][originalAnalogIndex + 1] * 100.0));
                                    minValues.Add((float)(record.AnalogSamples[j][originalAnalogIndex + 2] * 100.0));
                                }
                                else
                                {
                                    maxValues.Add((float)record.AnalogSamples[j][originalAnalogIndex]);
                                    avgValues.Add((float)record.AnalogSamples[j][originalAnalogIndex + 1]);
                                    minValues.Add((float)record.AnalogSamples[j][originalAnalogIndex + 2]);
                                }
                            }
                        }

                        // Series 1: Max
                        SeriesInstance maxInstance = chanInstance.AddNewSeriesInstance();
                        maxInstance.SetValues(maxValues);

                        // Series 2: Avg
                        SeriesInstance avgInstance = chanInstance.AddNewSeriesInstance();
                        avgInstance.SetValues(avgValues);

                        // Series 3: Min
                        SeriesInstance minInstance = chanInstance.AddNewSeriesInstance();
                        minInstance.SetValues(minValues);
                    }
                    else
                    {
                        // Series 1: Val
                        var values = new List<object>(record.SampleCount);

                        for (int j = 0; j < record.SampleCount; j++)
                        {
                            if (info.NeedMultipleForPercent != null)
                            {
                                // For regular data originalAnalogIndex equals i, so this is the
                                // output channel's own flag.
                                if (info.NeedMultipleForPercent[originalAnalogIndex])
                                    values.Add((float)(record.AnalogSamples[j][originalAnalogIndex] * 100.0));
                                else
                                    values.Add((float)record.AnalogSamples[j][originalAnalogIndex]);
                            }
                            else
                            {
                                if (info.NeedMultipleForPercent_Single)
                                    values.Add((float)(record.AnalogSamples[j][originalAnalogIndex] * 100.0));
                                else
                                    values.Add((float)record.AnalogSamples[j][originalAnalogIndex]);
                            }
                        }

                        // Added after the time instance, so it pairs with the Val definition in
                        // position 1.
                        SeriesInstance instance = chanInstance.AddNewSeriesInstance();
                        instance.SetValues(values);
                    }
                }

                // Any exception up to and including this write returns false, which aborts the
                // whole conversion.
                writer.Write(observationRecord, isLastObservation);
                return true;
            }
            catch (Exception ex)
            {
                Share.WriteLine("Write observation exception: " + info.ComtradeFilePathNoExt + " | " + ex.Message, true, true);
                return false;
            }
        }

        /// <summary>
        /// Writes a placeholder observation when COMTRADE data could not be loaded.
        /// Keeps the PQDIF record count aligned with the COMTRADE input list.
        /// </summary>
        private bool WriteEmptyPqdifObservation(LogicalWriter writer, ComtradeInfo info, bool isLastObservation)
        {
            try
            {
                // Uses the same data source name as a normal observation but defines no channels,
                // so the observation carries no series.
                DataSourceRecord dataSourceRecord =
                    DataSourceRecord.CreateDataSourceRecord(info.DataSourceName);

                MonitorSettingsRecord monitorSettingsRecord =
                    MonitorSettingsRecord.CreateMonitorSettingsRecord();

                monitorSettingsRecord.UseTransducer = true;
                monitorSettingsRecord.UseCalibration = false;
                // A fixed value, since there is no cfg nominal frequency to use for a failed
                // capture.
                monitorSettingsRecord.NominalFrequency = 60.0;

                ObservationRecord observationRecord =
                    ObservationRecord.CreateObservationRecord(dataSourceRecord, monitorSettingsRecord);

                string baseName = string.IsNullOrWhiteSpace(info.ObservationName) ?
                    Path.GetFileNameWithoutExtension(info.ComtradeFilePathNoExt) : info.ObservationName;

                // The suffix marks the placeholder, so "rec01" becomes "rec01 [LOAD FAILED]".
                observationRecord.Name = baseName + " [LOAD FAILED]";
                // No capture time is known, so the current UTC time is used, unlike loaded
                // observations, which use the cfg start time.
                observationRecord.StartTime = DateTime.UtcNow;
                observationRecord.TimeTriggered = observationRecord.StartTime;
                observationRecord.TriggerMethod = TriggerMethod.Periodic;

                // A false result from this method stops StartConvert with -1.
                writer.Write(observationRecord, isLastObservation);
                return true;
            }
            catch (Exception ex)
            {
                Share.WriteLine("Write empty observation exception: " + info.ComtradeFilePathNoExt + " | " + ex.Message, true, true);
                return false;
            }
        }

        /// <summary>
        /// Validates that all per-channel metadata array lengths match the number of PQDIF channels.
        /// </summary>
        private bool ValidatePqdifChannelMetadata(ComtradeInfo info, int nPqdifChannels)
        {
            // A null array passes, because the _Single fallback then applies to every channel.
            // Example: 3 output channels with a 4-entry Phase array fail here.
            if (info.Phase != null && info.Phase.Length != nPqdifChannels)
            {
                Share.WriteLine($"Size mismatch Phase({info.Phase.Length}, {nPqdifChannels}) for {info.ComtradeFilePathNoExt}", false, true);
                return false;
            }

            if (info.QuantityMeasured != null && info.QuantityMeasured.Length != nPqdifChannels)
            {
                Share.WriteLine($"Size mismatch QuantityMeasured({info.QuantityMeasured.Length}, {nPqdifChannels}" +
                               $") for {info.ComtradeFilePathNoExt}", false, true);
                return false;
            }

            if (info.QuantityUnits != null && info.QuantityUnits.Length != nPqdifChannels)
            {
                Share.WriteLine($"Size mismatch QuantityUnits({info.QuantityUnits.Length}, {nPqdifChannels}" +
                               $") for {info.ComtradeFilePathNoExt}", false, true);
                return false;
            }

            if (info.QuantityCharacteristicID != null && info.QuantityCharacteristicID.Length != nPqdifChannels)
            {
                Share.WriteLine($"Size mismatch QuantityCharacteristicID({info.QuantityCharacteristicID.Length}, {nPqdifChannels}" +
                               $") for {info.ComtradeFilePathNoExt}", false, true);
                return false;
            }

            if (info.NeedMultipleForPercent != null && info.NeedMultipleForPercent.Length != nPqdifChannels)
            {
                Share.WriteLine($"Size mismatch NeedMultipleForPercent({info.NeedMultipleForPercent.Length}, {nPqdifChannels}" +
                               $") for {info.ComtradeFilePathNoExt}", false, true);
                return false;
            }

            // Reached only when every present array matches the output channel count.
            return true;
        }

        #endregion
    }
}
