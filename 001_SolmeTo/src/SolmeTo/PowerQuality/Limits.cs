/*
 * Turns a chosen standard, a bus voltage at PCC and, for IEEE519 current limits, a short-circuit
 * to load current ratio into harmonic distortion limits: 49 per-entry values plus one total (THD,
 * TDD or TRD). The static Limits class holds the lookup logic. Each of its methods fills out
 * parameters, returns 0 or -1, and leaves the reason for a failure in a static Err string.
 * HarmonicLimits calls those methods from its constructor, once per data type, and stores the
 * results in HarmonicLimits_IndividualValue objects, one field per standard and data type. Any
 * failure resets the instance to NoStandard, with every limit object null and a prefixed message
 * in its own Err.
 */
namespace SolmeTo.PowerQuality
{
    /// <summary>
    /// Groups the static lookup methods and the enums shared with HarmonicLimits; it holds no
    /// instance state, and the only mutable data is the Err string in each nested class.
    /// </summary>
    public static class Limits
    {
        /// <summary>
        /// The numeric values line up with the positions in StandardTypeStr and StdTypeStr, so
        /// reordering members or array entries breaks the text lookups; NoStandard is the fallback
        /// both for unknown codes in GetStandardType and for failed initialization in
        /// HarmonicLimits.
        /// </summary>
        public enum StandardType
        {
            IEEE519 = 0,
            IEEE2800 = 1,
            CustomerDefined = 2,
            NoStandard = 3 
        }

        /// <summary>
        /// Display names indexed by (int)StandardType; the last entry is empty to line up with
        /// NoStandard.
        /// </summary>
        public static readonly string[] StandardTypeStr = new string[] {
            "IEEE519-2022", "IEEE2800-2022", "Customer Defined Limits",""};
        /// <summary>
        /// Short codes indexed the same way; GetStandardType is the reverse mapping, so a code
        /// taken from this array maps back to the same enum value.
        /// </summary>
        public static readonly string[] StdTypeStr = new string[] { "519", "2800", "CD", "" };

        /// <summary>
        /// Matches the whole string exactly and case-sensitively, so "519" gives IEEE519 but
        /// "IEEE519" or " 519" falls to NoStandard; a null string also reaches the default branch.
        /// </summary>
        public static StandardType GetStandardType(string stdStr)
        {
         
            switch (stdStr)
            {
                case "519":
                    return StandardType.IEEE519;
                case "2800":
                    return StandardType.IEEE2800;
                case "CD":
                    return StandardType.CustomerDefined;
                default:
                    return StandardType.NoStandard;
            }
        }
        

      /// <summary>
      /// Source : 
      /// IEEE519 andd IEEE2800 limits
      /// </summary>
        public static class IEEE519
        {

            /// <summary>
            /// Reason for the last failure of a method in this class, reset to empty at the start
            /// of each call; it is static and shared, so a caller must read it right after the
            /// failing call, before another IEEE519 call clears it.
            /// </summary>
            public static string Err { get; private set; } = "";

            /// <summary>
            /// Picks one per-harmonic voltage limit and a THD limit from four bus voltage bands,
            /// then scales both by 1.5 for P99Daily; returns 0 on success and -1 with Err set on
            /// bad input. Example: 480 V with P99Daily gives 0.05*1.5 = 0.075 and 0.08*1.5 = 0.12,
            /// while P95Weekly leaves 0.05 and 0.08.
            /// </summary>
            public static int VoltageDistortion(DataType dataType, double busVoltageAtPCC, out float individualHarmonic, out float THD)
            {
                Err = "";
                // Checked before the data type, so a bad voltage is reported even when the data
                // type is also wrong; both outs are zeroed because C# requires out parameters to
                // be assigned on every return path.
                if (busVoltageAtPCC <= 0)
                {
                    individualHarmonic = 0.0f;
                    THD = 0.0f;
                    Err = string.Format("busVoltageAtPCC ({0:F1}) <= 0", busVoltageAtPCC);
                    return -1;
                }

                // Only P99Daily and P95Weekly are accepted here; P99Weekly, P95Daily and
                // CustomerDefined are rejected, whereas the current method below also takes
                // P99Weekly.
                if (dataType != DataType.P99Daily && dataType != DataType.P95Weekly)
                {
                    individualHarmonic = 0.0f;
                    THD = 0.0f;
                    Err = "Voltage Distortion - Parameter Error.";
                    return -1;
                }


                // Band edges are inclusive at the top: exactly 1000 V uses the first band, 1000.1
                // V the second, and anything above 161000 V the last band.
                if (busVoltageAtPCC <= 1000)
                {
                    individualHarmonic = 5.0e-2f;
                    THD = 8.0e-2f;
                }
                else if (busVoltageAtPCC <= 69000)
                {
                    individualHarmonic = 3.0e-2f;
                    THD = 5.0e-2f;
                }
                else if (busVoltageAtPCC <= 161000)
                {
                    individualHarmonic = 1.5e-2f;
                    THD = 2.5e-2f;
                }
                else
                {
                    individualHarmonic = 1.0e-2f;
                    THD = 1.5e-2f;
                }
                // Scaling runs after the band lookup, so the same band values serve both accepted
                // data types; P95Weekly keeps the base values.
                switch (dataType)
                {
                    case DataType.P99Daily:
                        individualHarmonic *= 1.5f;
                        THD *= 1.5f;
                        break;
                    case DataType.P95Weekly:
                        break;
                    default:
                        return -1;

                }
                return 0;
            }

            /// <summary>
            /// CurrentDistortion_NoneGeneration 
            /// </summary>
            /// <param name="dataType"></param>
            /// <param name="busVoltageAtPCC"></param>
            /// <param name="Isc"></param>
            /// <param name="IL"></param>
            /// <param name="individualHarmonic"></param>
            /// <param name="TDD"></param>
            /// <returns></returns>
            public static int CurrentDistortion_NoneGeneration(DataType dataType, double busVoltageAtPCC, double Isc, double IL, out float[] individualHarmonic, out float TDD)
            {
                // Builds a 49-entry per-harmonic current limit array and a TDD from the voltage
                // band and the Isc/IL ratio band, then scales for the data type. Each band fills
                // the index ranges 0-8, 9-14, 15-20, 21-32 and 33-48 and then halves entries 0, 2
                // and 4. Example: 13800 V, Isc 20000 and IL 500 give ratio 40, the <50 band:
                // entries 0-8 are 0.07, with 0, 2 and 4 halved to 0.035, and TDD is 0.08; P99Daily
                // then doubles everything, giving TDD 0.16.
                Err = "";
                // The outs are assigned up front, so every early error return hands back a
                // zero-filled array and a zero TDD.
                individualHarmonic = new float[49];
                TDD = 0.0f;
                // Voltage is checked first, then Isc, then IL, so only the first bad value is
                // reported in Err; the 120 V floor is stricter than the voltage method's > 0
                // check.
                if (busVoltageAtPCC < 120)
                {
                    Err = string.Format("Bus Voltage At PCC ({0:F1}) < 120.0", busVoltageAtPCC);
                    return -1;
                }

                // With a NaN Isc or IL these tests are false, so the ratio becomes NaN, every <
                // test below fails and the highest ratio band of the voltage range is used;
                // HarmonicLimits routes NaN to the generation path instead.
                if (Isc <= 0)
                {
                    Err = string.Format("Max short-circuit current Isc ({0:F2}) <= 0.0", Isc);
                    return -1;
                }

                if (IL <= 0)
                {
                    Err = string.Format("Max demand load current IL ({0:F2}) <= 0.0", IL);
                    return -1;
                }

                // P95Daily and CustomerDefined are rejected after the numeric checks, so a bad
                // data type is only reported once voltage, Isc and IL have passed.
                switch (dataType)
                {
                    case DataType.P99Daily:
                    case DataType.P99Weekly:
                    case DataType.P95Weekly:
                        break;
                    default:
                        Err = "Current Distortion - Parameter Error.";
                        return -1;
                }


                // Ratio bands are lower-inclusive: a ratio of exactly 20 goes to the <50 band, and
                // exactly 1000 goes to the top band.
                var IscDividedByIL = Isc / IL;

                // At or below 69000 V there are five ratio bands. Up to 161000 V the same band
                // edges apply with every value, TDD included, exactly halved. Above that only
                // three bands exist, with the first edge at 25.
                if (busVoltageAtPCC <= 69000)
                {
                    // The index ii carries on from one loop to the next, so each loop fills the
                    // range after the previous one, and together the loops cover all 49 entries
                    // exactly once.
                    if (IscDividedByIL < 20)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 4.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 2.0e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 1.5e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 6.0e-3f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 3.0e-3f;
                        }
                        TDD = 5.0e-2f;
                    }
                    else if (IscDividedByIL < 50)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 7.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 3.5e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 2.5e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 1.0e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 5.0e-3f;
                        }
                        TDD = 8.0e-2f;
                    }
                    else if (IscDividedByIL < 100)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 10.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 4.5e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 4.0e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 1.5e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 7.0e-3f;
                        }
                        TDD = 12.0e-2f;
                    }
                    else if (IscDividedByIL < 1000)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 12.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 5.5e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 5.0e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 2.0e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 1.0e-2f;
                        }
                        TDD = 15.0e-2f;
                    }
                    else
                    {
                        int iii = 0;
                        for (; iii < 9; iii++)
                        {
                            individualHarmonic[iii] = 15.0e-2f;
                        }
                        for (; iii < 15; iii++)
                        {
                            individualHarmonic[iii] = 7.0e-2f;
                        }
                        for (; iii < 21; iii++)
                        {
                            individualHarmonic[iii] = 6.0e-2f;
                        }
                        for (; iii < 33; iii++)
                        {
                            individualHarmonic[iii] = 2.5e-2f;
                        }
                        for (; iii < 49; iii++)
                        {
                            individualHarmonic[iii] = 1.4e-2f;
                        }
                        TDD = 20.0e-2f;
                    }
                    // Applied after the band fill, so it covers every ratio band; entries 0, 2 and
                    // 4 end at half the first group's value, for example 0.04 becomes 0.02 in the
                    // <20 band.
                    individualHarmonic[0] *= 0.5f;
                    individualHarmonic[2] *= 0.5f;
                    individualHarmonic[4] *= 0.5f;

                }
                else if (busVoltageAtPCC <= 161000)
                {

                    // Each value here is half the matching value in the band at or below 69000 V;
                    // for example, ratios under 20 get 0.02 for entries 0-8 and TDD 0.025 instead
                    // of 0.04 and 0.05.
                    if (IscDividedByIL < 20)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 2.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 1.0e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 0.75e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 3.0e-3f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 1.5e-3f;
                        }
                        TDD = 2.5e-2f;
                    }
                    else if (IscDividedByIL < 50)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 3.5e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 1.75e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 1.25e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 0.5e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 0.25e-2f;
                        }
                        TDD = 4.0e-2f;
                    }
                    else if (IscDividedByIL < 100)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 5.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 2.25e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 2.0e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 0.75e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 0.35e-2f;
                        }
                        TDD = 6.0e-2f;
                    }
                    else if (IscDividedByIL < 1000)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 6.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 2.75e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 2.5e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 1.0e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 0.50e-2f;
                        }
                        TDD = 7.5e-2f;
                    }
                    else
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 7.5e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 3.5e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 3.0e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 1.25e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 0.70e-2f;
                        }
                        TDD = 10.0e-2f;
                    }
                    // Same halving of entries 0, 2 and 4 as in the lower voltage band, giving 0.01
                    // for ratios under 20.
                    individualHarmonic[0] *= 0.5f;
                    individualHarmonic[2] *= 0.5f;
                    individualHarmonic[4] *= 0.5f;

                }
                else // (busVoltageAtPCC > 161000)
                {
                    // Above 161000 V the first ratio edge is 25, not 20, and every ratio of 50 or
                    // more shares one band, so ratios of 60 and 5000 get the same limits.
                    if (IscDividedByIL < 25)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 1.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 0.5e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 0.38e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 0.15e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 0.10e-2f;
                        }
                        TDD = 1.5e-2f;
                    }
                    else if (IscDividedByIL < 50)
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 2.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 1.0e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 0.75e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 0.3e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 0.15e-2f;
                        }
                        TDD = 2.5e-2f;
                    }
                    else
                    {
                        int ii = 0;
                        for (; ii < 9; ii++)
                        {
                            individualHarmonic[ii] = 3.0e-2f;
                        }
                        for (; ii < 15; ii++)
                        {
                            individualHarmonic[ii] = 1.5e-2f;
                        }
                        for (; ii < 21; ii++)
                        {
                            individualHarmonic[ii] = 1.15e-2f;
                        }
                        for (; ii < 33; ii++)
                        {
                            individualHarmonic[ii] = 0.45e-2f;
                        }
                        for (; ii < 49; ii++)
                        {
                            individualHarmonic[ii] = 0.22e-2f;
                        }
                        TDD = 3.75e-2f;
                    }
                    // Halving also applies here, so for ratios under 25 entries 0, 2 and 4 become
                    // 0.005.
                    individualHarmonic[0] *= 0.5f;
                    individualHarmonic[2] *= 0.5f;
                    individualHarmonic[4] *= 0.5f;
                }






                // Data type scaling is applied to the finished array, including the halved
                // entries: P99Daily doubles every value and TDD, P99Weekly multiplies them by 1.5,
                // and P95Weekly keeps the base table. Example: a base TDD of 0.05 becomes 0.10 for
                // daily 99% and 0.075 for weekly 99%.
                switch (dataType)
                {
                    case DataType.P99Daily:
                        for (int i = 0; i < individualHarmonic.Length; i++)
                        {
                            individualHarmonic[i] *= 2.0f;
                        }
                        TDD *= 2.0f;
                        break;
                    case DataType.P99Weekly:
                        for (int i = 0; i < individualHarmonic.Length; i++)
                        {
                            individualHarmonic[i] *= 1.5f;
                        }
                        TDD *= 1.5f;
                        break;
                    case DataType.P95Weekly:
                        break;
                    default:
                        individualHarmonic = new float[49];
                        TDD = 0.0f;
                        return -1;

                }
                
                return 0;
            }

            // Current Distortion - Used when ANSI table 6 provided with generation less than 5% of SC
            /// <summary>
            /// CurrentDistortion_Generation 
            /// </summary>
            /// <param name="dataType"></param>
            /// <param name="busVoltageAtPCC"></param>
            /// <param name="individualHarmonic"></param>
            /// <param name="TDD"></param>
            /// <returns></returns>
            public static int CurrentDistortion_Generation(DataType dataType, double busVoltageAtPCC, out float[] individualHarmonic, out float TDD)
            {
                // Passes Isc = IL = 1.0, so the ratio is 1 and the lowest ratio band is always
                // chosen (the <20 band, or the <25 band above 161000 V); the voltage checks and
                // data type scaling are those of the other method. Example: 13800 V with P95Weekly
                // gives 0.04 for entries 0-8, 0.02 for entries 0, 2 and 4, and TDD 0.05.
                return CurrentDistortion_NoneGeneration(dataType, busVoltageAtPCC, 1.0, 1.0, out individualHarmonic, out TDD);
            }

        }

        /// <summary>
        /// From IEEE2800-2022, the electrical equipment standards refer to the functions integrated into the system by IEEE1547, the transformers and other transmission devices refer to the relevant provisions in the IEEE519-2014
        /// </summary>
        public static class IEEE2800
        {

            /// <summary>
            /// Reset at the start of each CurrentDistortion call and set only on failure; like the
            /// IEEE519 Err it is static, so it must be read right after the call.
            /// </summary>
            public static string Err { get; private set; } = "";


            /// <summary>
            /// Fills 49 per-harmonic current limits and a TRD from three bus voltage bands, with no
            /// data type, no current ratio and no scaling; returns -1 with Err set when the voltage
            /// is not positive, otherwise 0.
            /// </summary>
            public static int CurrentDistortion(double busVoltage, out float[] individualHarmonic, out float TRD)
            {
                Err = "";
                individualHarmonic = new float[49];
                TRD = 0.0f;
                if (busVoltage <= 0)
                {
                    Err = string.Format("Bus Voltage ({0:F1}) <= 0.0", busVoltage);
                    return -1;
                }

                // Only three index ranges are used here: 0-8, 9-14 and 15-48; in the middle and
                // top voltage bands the last two ranges hold the same value.
                if (busVoltage <= 69000)
                {
                    int ii = 0;
                    for (; ii < 9; ii++)
                    {
                        individualHarmonic[ii] = 4.0e-2f;
                    }
                    for (; ii < 15; ii++)
                    {
                        individualHarmonic[ii] = 2.0e-2f;
                    }
                    for (; ii < 49; ii++)
                    {
                        individualHarmonic[ii] = 1.5e-2f;
                    }
                    TRD = 5.0e-2f;
                }
                else if (busVoltage <= 161000)
                {
                    int ii = 0;
                    for (; ii < 9; ii++)
                    {
                        individualHarmonic[ii] = 2.0e-2f;
                    }
                    for (; ii < 15; ii++)
                    {
                        individualHarmonic[ii] = 1.0e-2f;
                    }
                    for (; ii < 49; ii++)
                    {
                        individualHarmonic[ii] = 1.0e-2f;
                    }
                    TRD = 2.5e-2f;
                }
                else
                {
                    int ii = 0;
                    for (; ii < 9; ii++)
                    {
                        individualHarmonic[ii] = 1.5e-2f;
                    }
                    for (; ii < 15; ii++)
                    {
                        individualHarmonic[ii] = 1.0e-2f;
                    }
                    for (; ii < 49; ii++)
                    {
                        individualHarmonic[ii] = 1.0e-2f;
                    }
                    TRD = 2.0e-2f;
                }
                // Caps entries 0, 2 and 4 rather than scaling them, so only values above each cap
                // change. Example: at or below 69000 V all three are 0.04 and become 0.01, 0.02
                // and 0.03; above 161000 V they are 0.015, so entry 0 drops to 0.01 while entries
                // 2 and 4 stay at 0.015.
                if (individualHarmonic[0] > 0.01f) individualHarmonic[0] = 0.01f;
                if (individualHarmonic[2] > 0.02f) individualHarmonic[2] = 0.02f;
                if (individualHarmonic[4] > 0.03f) individualHarmonic[4] = 0.03f;




                return 0;
            }
        }
        /// <summary>
        /// Selects how the IEEE519 methods scale their base tables; the voltage method accepts
        /// P99Daily and P95Weekly, the current method also accepts P99Weekly, and neither accepts
        /// P95Daily or CustomerDefined.
        /// </summary>
        public enum DataType
        {
            // IEEE + Table 8
            P99Daily = 0,
            P95Daily = 1,       // Un-used
            P99Weekly = 2,      // Table 13. "99% probability in any one week " -> Weekly 99%
            P95Weekly = 3,      // Table 12. "95% probability of one week"      -> Weekly 95%
            CustomerDefined = 4 //  Customer Defined Limits Code.Factor_Harmonic
        }


    }
    /// <summary>
    /// One set of limits, holding per-entry values and a single total, filled by HarmonicLimits
    /// from the Limits methods.
    /// </summary>
    public class HarmonicLimits_IndividualValue
    {
        public float[] IndividualHarmonic;
        public float Distortion;
        public HarmonicLimits_IndividualValue()
        {
            // Starts zero-filled with 49 entries, the length every Limits method produces. The
            // current initializers pass this field as an out argument, so the array is replaced by
            // the one the callee allocates, while the voltage path writes into this array in
            // place.
            IndividualHarmonic = new float[49];
            Distortion = 0.0f;
        }
    }
    /// <summary>
    /// Holds the limits for one channel (voltage or current) and one standard, computed once in the
    /// constructor. IEEE519 fills the Ieee519 fields it computes (the voltage channel leaves
    /// Ieee519P99Weekly null). IEEE2800 fills only Ieee2800Limits. CustomerDefined and failed
    /// setups leave all five fields null.
    /// </summary>
    public class HarmonicLimits
    {
        /// <summary>
        /// Stays null unless the chosen standard and channel compute this data type.
        /// </summary>
        public HarmonicLimits_IndividualValue Ieee519P99Daily = null;
        public HarmonicLimits_IndividualValue Ieee519P99Weekly = null;
        public HarmonicLimits_IndividualValue Ieee519P95Weekly = null;
        public HarmonicLimits_IndividualValue Ieee2800Limits = null;
        public HarmonicLimits_IndividualValue CustomerDefined = null;


        /// <summary>
        /// do not call this function, 
        /// first, to initial(define) the class, please call HarmonicLimits(true,...) or HarmonicLimits(true,...,Isc,IL)
        /// Second, to retrieve the definition, please read
        ///     (1) Voltage THD calculated as THD[]
        ///     (2) Voltage Individual Harmonic calculated per given order THD[ith]
        ///     (3) Current TRD Total[] or TDD calculated
        ///     (4) Current Individual Harmonic calculated per given order TRD[ith] / TDD[ith]
        /// </summary>
        public string Err { get; private set; } = "";

        /// <summary>
        /// Becomes NoStandard after any failed initialization, so callers can check it, or a
        /// non-empty Err, before reading the limit fields.
        /// </summary>
        public Limits.StandardType Standard = Limits.StandardType.NoStandard;
        /// <summary>
        /// Set before any lookup, so it keeps the requested channel even when initialization fails.
        /// </summary>
        public bool IsVoltage = false;

        /// <summary>
        /// Without Isc and IL both are passed as NaN, which Init treats as a request for the
        /// fixed-ratio generation limits in the IEEE519 current case.
        /// </summary>
        public HarmonicLimits(bool isVoltage, Limits.StandardType standard, double busVoltageAtPCC)
        {
            Init(isVoltage, standard, busVoltageAtPCC, double.NaN, double.NaN);
        }
        /// <summary>
        /// With Isc and IL, the IEEE519 current limits use their ratio; the voltage channel and
        /// IEEE2800 ignore both values.
        /// </summary>
        public HarmonicLimits(bool isVoltage, Limits.StandardType standard, double busVoltageAtPCC, double Isc, double IL)
        {
            Init(isVoltage, standard, busVoltageAtPCC, Isc, IL);
        }

        /// <summary>
        /// Dispatches on channel first, then on standard; every failure path ends in
        /// InitializeFailed with Err set, so a failed instance is recognisable by Standard ==
        /// NoStandard.
        /// </summary>
        private void Init(bool isVoltage, Limits.StandardType standard, double busVoltageAtPCC, double Isc, double IL)
        {
            Err = "";
            IsVoltage = isVoltage;
            if (IsVoltage)
            {
                InitializeVoltageChannel(standard, busVoltageAtPCC);
            }
            else
            {
                if (standard == Limits.StandardType.IEEE519)
                {
                    // If either value is NaN, both are dropped and a fixed ratio of 1 is used, so
                    // passing only Isc as a number still yields the lowest ratio band.
                    if (double.IsNaN(Isc)||double.IsNaN(IL)) InitializeIeee519Current(true, busVoltageAtPCC);
                    else InitializeIeee519Current(false, busVoltageAtPCC, Isc, IL);

                }
                else if (standard == Limits.StandardType.IEEE2800)
                {
                    InitializeIeee2800Current(busVoltageAtPCC);
                }
                else if (standard == Limits.StandardType.CustomerDefined)
                {
                    InitializeCustomerDefined();
                }
                else
                {
                    // Reached for NoStandard or for any value outside the enum; the cast to int
                    // puts the raw value in the message.
                    Err = string.Format("Unsupported standard type. Code({0})", (int)standard);
                    InitializeFailed();
                }
            }
        }

        /// <summary>
        /// Only IEEE519 yields voltage limits: its single per-harmonic value is copied into all 49
        /// entries for P99Daily and for P95Weekly, and Ieee519P99Weekly and Ieee2800Limits are not
        /// assigned here.
        /// </summary>
        private void InitializeVoltageChannel(Limits.StandardType standard, double busVoltageAtPCC)
        {
            if (standard == Limits.StandardType.IEEE519)
            {
                Standard = Limits.StandardType.IEEE519;
                Ieee519P99Daily = new HarmonicLimits_IndividualValue();
                Ieee519P95Weekly = new HarmonicLimits_IndividualValue();
                CustomerDefined = null;


                // Receives the single per-harmonic limit; it is reused for both calls, and each
                // value is copied into the array before the next call overwrites it.
                float individualHarmonic;
                // Voltage 99%
                if (Limits.IEEE519.VoltageDistortion(Limits.DataType.P99Daily, busVoltageAtPCC, out individualHarmonic, out Ieee519P99Daily.Distortion) != 0)
                {
                    // InitializeFailed does not touch Err, and Limits.IEEE519.Err still holds this
                    // call's reason because no other IEEE519 call has run since.
                    InitializeFailed();
                    Err = "IEEE519 (Daily 99%, Voltage): " + Limits.IEEE519.Err;
                }
                else
                {
                    // Broadcasts one value to every entry. Example: 13800 V falls in the
                    // 1000-69000 band, so all 49 entries become 0.03*1.5 = 0.045 and Distortion
                    // becomes 0.05*1.5 = 0.075.
                    for (int i = 0; i < Ieee519P99Daily.IndividualHarmonic.Length; i++)
                    {
                        Ieee519P99Daily.IndividualHarmonic[i] = individualHarmonic;
                    }

                    // Voltage 95%
                    if (Limits.IEEE519.VoltageDistortion(Limits.DataType.P95Weekly, busVoltageAtPCC, out individualHarmonic, out Ieee519P95Weekly.Distortion) != 0)
                    {
                        InitializeFailed();
                        Err = "IEEE519 (Daily 95%, Voltage): " + Limits.IEEE519.Err;
                    }
                    else
                    {
                        // P95Weekly is unscaled, so at 13800 V every entry is 0.03 and Distortion
                        // is 0.05.
                        for (int i = 0; i < Ieee519P95Weekly.IndividualHarmonic.Length; i++)
                        {
                            Ieee519P95Weekly.IndividualHarmonic[i] = individualHarmonic;
                        }
                    }
                }
            }
            else if (standard == Limits.StandardType.IEEE2800)
            {
                // Voltage limits are refused for IEEE2800, and the instance is reset to
                // NoStandard.
                Err = "IEEE2800 does not define voltage distortion limits.";
                InitializeFailed();
            }
            else if (standard == Limits.StandardType.CustomerDefined)
            {
                // CustomerDefined on the voltage channel goes to the same initializer as on the
                // current channel.
                InitializeCustomerDefined();
            }
            else
            {
                Err = string.Format("Unsupported standard type. Code({0})", (int)standard);
                InitializeFailed();
            }

        }

        /// <summary>
        /// Computes the three data types in the order P99Daily, P99Weekly, P95Weekly and stops at
        /// the first failure, whose message names that data type. The generation branch ignores Isc
        /// and IL, so the 1.0 defaults only matter for the other branch.
        /// </summary>
        private void InitializeIeee519Current(bool isGeneration, double busVoltageAtPCC, double Isc = 1.0, double IL = 1.0)
        {
            Standard = Limits.StandardType.IEEE519;
            Ieee519P99Daily = new HarmonicLimits_IndividualValue();
            Ieee519P99Weekly = new HarmonicLimits_IndividualValue();
            Ieee519P95Weekly = new HarmonicLimits_IndividualValue();
            Ieee2800Limits = null;
            CustomerDefined = null;


            // The generation variant takes no currents, so every ratio-dependent band collapses to
            // the lowest one.
            if (isGeneration)
            {
                // The out arguments write straight into the new objects' fields, replacing their
                // arrays; on failure the callee's zeroed outputs are discarded when
                // InitializeFailed nulls the objects.
                if (Limits.IEEE519.CurrentDistortion_Generation(Limits.DataType.P99Daily, busVoltageAtPCC,
                        out Ieee519P99Daily.IndividualHarmonic, out Ieee519P99Daily.Distortion) != 0)
                {
                    Err = "IEEE519 (Daily 99%, Current): " + Limits.IEEE519.Err;
                    InitializeFailed();
                }
                else if (Limits.IEEE519.CurrentDistortion_Generation(Limits.DataType.P99Weekly, busVoltageAtPCC,
                           out Ieee519P99Weekly.IndividualHarmonic, out Ieee519P99Weekly.Distortion) != 0)
                {
                    Err = "IEEE519 (Weekly 99%, Current): " + Limits.IEEE519.Err;
                    InitializeFailed();
                }
                else if (Limits.IEEE519.CurrentDistortion_Generation(Limits.DataType.P95Weekly, busVoltageAtPCC,
                           out Ieee519P95Weekly.IndividualHarmonic, out Ieee519P95Weekly.Distortion) != 0)
                {
                    Err = "IEEE519 (Weekly 95%, Current): " + Limits.IEEE519.Err;
                    InitializeFailed();
                }
                else { }
            }
            else
            {
                // Same three lookups using the real Isc/IL ratio; with Isc 20000 and IL 500 at
                // 13800 V, TDD is 0.16 for daily 99%, 0.12 for weekly 99% and 0.08 for weekly 95%.
                if (Limits.IEEE519.CurrentDistortion_NoneGeneration(Limits.DataType.P99Daily, busVoltageAtPCC, Isc, IL,
                        out Ieee519P99Daily.IndividualHarmonic, out Ieee519P99Daily.Distortion) != 0)
                {
                    Err = "IEEE519 (Daily 99%, Current): " + Limits.IEEE519.Err;
                    InitializeFailed();
                }
                else if (Limits.IEEE519.CurrentDistortion_NoneGeneration(Limits.DataType.P99Weekly, busVoltageAtPCC, Isc, IL,
                        out Ieee519P99Weekly.IndividualHarmonic, out Ieee519P99Weekly.Distortion) != 0)
                {
                    Err = "IEEE519 (Weekly 99%, Current): " + Limits.IEEE519.Err;
                    InitializeFailed();
                }
                else if (Limits.IEEE519.CurrentDistortion_NoneGeneration(Limits.DataType.P95Weekly, busVoltageAtPCC, Isc, IL,
                        out Ieee519P95Weekly.IndividualHarmonic, out Ieee519P95Weekly.Distortion) != 0)
                {
                    Err = "IEEE519 (Weekly 95%, Current): " + Limits.IEEE519.Err;
                    InitializeFailed();
                }
                else { }
            }

        }

        /// <summary>
        /// IEEE2800 has one set of limits and no data type, so only Ieee2800Limits is created, and
        /// the three IEEE519 fields are set to null.
        /// </summary>
        private void InitializeIeee2800Current(double busVoltageAtPCC)
        {
            Standard = Limits.StandardType.IEEE2800;
            Ieee519P99Daily = null;
            Ieee519P99Weekly = null;
            Ieee519P95Weekly = null;
            Ieee2800Limits = new HarmonicLimits_IndividualValue();
            CustomerDefined = null;

            // A non-positive bus voltage is the only failure case; then the instance is reset and
            // Err carries the prefixed reason.
            if (Limits.IEEE2800.CurrentDistortion(busVoltageAtPCC,
                        out Ieee2800Limits.IndividualHarmonic, out Ieee2800Limits.Distortion) != 0)
            {
                Err = "IEEE2800: " + Limits.IEEE2800.Err;
                InitializeFailed();
            }
        }


        // This is the placeholder    
        private void InitializeCustomerDefined()
        {
            // Sets Standard to CustomerDefined while leaving every limit field null and Err empty,
            // so the instance reports success but exposes no limit values.
            Standard = Limits.StandardType.CustomerDefined;
            Ieee519P99Daily = null;
            Ieee519P99Weekly = null;
            Ieee519P95Weekly = null;
            Ieee2800Limits = null;
            CustomerDefined = null;
        }
        /// <summary>
        /// Common reset for every failure: Standard becomes NoStandard and all five limit fields
        /// become null, so no partly filled limits from earlier successful lookups remain visible;
        /// setting Err is left to the caller.
        /// </summary>
        private void InitializeFailed()
        {
            Standard = Limits.StandardType.NoStandard;
            Ieee519P99Daily = null;
            Ieee519P99Weekly = null;
            Ieee519P95Weekly = null;
            Ieee2800Limits = null;
            CustomerDefined = null;
        }
    }
}
