/*
 * A plain data model filled by the SCD reader. An IED holds access points, and each access point
 * holds logical devices. Each logical device holds its data sets with their FCDA members, the
 * GOOSE and sampled value control blocks it keeps, and its ExtRef inputs. The hasOurName,
 * hasGoose, hasSV and subscribing flags start false. The reader sets them when a control block
 * lists one of the own IED names, so a true flag on an IED or access point means at least one
 * block below it matched. Every string starts empty and every list starts as an empty list.
 */
using System.Collections.Generic;

namespace AppSCD
{
    public class IED
    {
        public bool hasOurName = false;
        public string name { get; set; } = "";
        public string desc { get; set; } = "";
        /// <summary>
        /// Filled only when the reader runs with isSelGooseTransMethod true, from
        /// SEL_GooseSubscription Private elements. It can hold a subscription that
        /// SCD.SelGseDevices stores only once because of deduplication.
        /// </summary>
        public List<esel_GooseSubscription> esel_GooseSubscription = new List<esel_GooseSubscription>();
        public List<AccessPoint> AP = new List<AccessPoint>();
    }
    public class AccessPoint
    {
        public bool hasOurName = false;
        public string name { get; set; } = "";
        public string desc { get; set; } = "";
        public List<LDevice> LD = new List<LDevice>();
    }
    public class LDevice
    {
        public bool hasGoose = false;
        public bool hasSV = false;
        public string desc { get; set; } = "";
        public string inst { get; set; } = "";
        public string lnClass_LN0 { get; set; } = "";
        public List<DataSet> DS = new List<DataSet>();
        public List<GSEControl> GSEC = new List<GSEControl>();
        public List<SampledValueControl> SVC = new List<SampledValueControl>();
        public List<ExtRef> ExtRef = new List<ExtRef>();
    }
    public class GSEControl
    {
        public bool subscribing = false;
        public string name { get; set; } = "";
        public string desc { get; set; } = "";
        public string appID { get; set; } = "";
        public string datSet { get; set; } = "";
    }
    public class SampledValueControl
    {
        public bool subscribing = false;
        public string smvID { get; set; } = "";
        public string desc { get; set; } = "";
        public string name { get; set; } = "";
        public string datSet { get; set; } = "";
    }
    public class DataSet
    {
        public string name { get; set; } = "";
        public string desc { get; set; } = "";
        public List<FCDA> FCDA = new List<FCDA>();
    }
    public class FCDA
    {
        public string ldInst { get; set; } = "";
        public string prefix { get; set; } = "";
        public string lnClass { get; set; } = "";
        public string lnInst { get; set; } = "";
        public string doName { get; set; } = "";
        public string daName { get; set; } = "";
        public string fc { get; set; } = "";
    }
    public class ExtRef
    {
        public string iedName { get; set; } = "";
        public string ldInst { get; set; } = "";
        public string prefix { get; set; } = "";
        public string lnClass { get; set; } = "";
        public string lnInst { get; set; } = "";
        public string doName { get; set; } = "";
        public string daName { get; set; } = "";
        public string intAddr { get; set; } = "";
        public string serviceType { get; set; } = "";
        public string srcLDInst { get; set; } = "";
        public string srcLNClass { get; set; } = "";
        public string srcCBName { get; set; } = "";
    }
}
