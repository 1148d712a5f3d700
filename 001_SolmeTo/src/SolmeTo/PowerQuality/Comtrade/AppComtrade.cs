using System;
using System.Globalization;
using System.IO;
using SolmeTo.Shared;

namespace SolmeTo.PowerQuality.Comtrade
{
    /// <summary>
    /// Reads and lays out the harmonic COMTRADE files (IEEE C37.111) the recorder writes. A .dat row
    /// is a 4-byte sample number, a 4-byte timestamp and 50 float32 values (orders 2 to 50, then the
    /// total distortion): 208 bytes.
    /// </summary>
    public static class AppComtrade
    {
        private const int NColumns = 50;
        private const int RowHeaderBytes = 8;

        /// <summary>
        /// The layouts a harmonic cfg is converted between: daily 3 s (VSTHD) to weekly 10 min
        /// (STHW), daily 3 s to yearly daily 99th percentile (P99VSTHY), weekly 10 min to yearly
        /// weekly 99th and 95th percentiles (P99STHY, P95STHY).
        /// </summary>
        public enum HarCfgConvertType
        {
            VSTHD2STHW,
            VSTHD2P99VSTHY,
            STHW2P99STHY,
            STHW2P95STHY
        }

        /// <summary>
        /// Returns 50 columns of nRows values. Rows missing at the end of a short file stay 0.
        /// </summary>
        public static float[][] ReadHarmonicComtrade(string datPath, int nRows)
        {
            float[][] data = new float[NColumns][];
            for (int i = 0; i < NColumns; i++) data[i] = new float[nRows];

            using (FileStream fs = Share.OpenFileWithRetry(datPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BinaryReader reader = new BinaryReader(fs))
            {
                long rowBytes = RowHeaderBytes + NColumns * 4;
                int nRowsInFile = (int)Math.Min(nRows, fs.Length / rowBytes);
                for (int r = 0; r < nRowsInFile; r++)
                {
                    reader.ReadBytes(RowHeaderBytes); // sample number and timestamp
                    for (int c = 0; c < NColumns; c++)
                        data[c][r] = reader.ReadSingle();
                }
            }
            return data;
        }

        /// <summary>
        /// Writes dstCfg from srcCfg for the layout of type: the recording device id becomes name,
        /// the sample rate and last sample number those of the layout (10 min x 1008, 1 day x 366,
        /// 1 week x 54), and both start and trigger times startDate ("dd/MM/yyyy") at midnight.
        /// Channels, frequency, file type and time factor are kept. Returns 0 on success.
        /// </summary>
        public static int ConvertHarCfg(HarCfgConvertType type, string srcCfg, string name, string dstCfg, string startDate)
        {
            try
            {
                double periodSeconds;
                int nRows;
                switch (type)
                {
                    case HarCfgConvertType.VSTHD2STHW: periodSeconds = 600; nRows = 1008; break;
                    case HarCfgConvertType.VSTHD2P99VSTHY: periodSeconds = 86400; nRows = 366; break;
                    default: periodSeconds = 7 * 86400; nRows = 54; break;
                }

                string[] lines = Share.ReadAllLinesWithRetry(srcCfg);
                // Line 2 is "TT,##A,##D"; the rate count, rate, start and trigger lines follow the
                // channel lines and the line frequency.
                int nCh = Share.ExtractFirstPositiveInteger(lines[1].Split(',')[0]);
                int iRates = 3 + nCh;
                if (nCh < 0 || lines.Length < iRates + 4 || lines[iRates].Trim() != "1")
                {
                    Share.WriteLine("ConvertHarCfg - Unexpected cfg layout: " + srcCfg);
                    return 1;
                }

                string[] station = lines[0].Split(',');
                if (station.Length > 1) station[1] = name;
                lines[0] = string.Join(",", station);
                lines[iRates + 1] = (1.0 / periodSeconds).ToString("0.#########", CultureInfo.InvariantCulture) + "," + nRows;
                DateTime start = DateTime.ParseExact(startDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                lines[iRates + 2] = start.ToString("dd/MM/yyyy,HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
                lines[iRates + 3] = lines[iRates + 2];

                Share.WriteAllLinesWithRetry(dstCfg, lines);
                return 0;
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex, "ConvertHarCfg " + srcCfg);
                return -1;
            }
        }

        /// <summary>
        /// Writes nRows rows numbered from 1, each with a zero timestamp and nDataBytes zero bytes.
        /// </summary>
        public static void MakeEmptyDatFile(string path, int nRows, int nDataBytes)
        {
            using (FileStream fs = Share.OpenFileWithRetry(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (BinaryWriter writer = new BinaryWriter(fs))
            {
                byte[] data = new byte[nDataBytes];
                for (int r = 0; r < nRows; r++)
                {
                    writer.Write(r + 1);
                    writer.Write(0);
                    writer.Write(data);
                }
            }
        }
    }
}
